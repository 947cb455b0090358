/*
 * Drives the game camera. Keys move it in FixedUpdate, while Update sends mouse or touch input to
 * drag panning, pinch or wheel zooming, and short taps. A tap casts a ray into the scene and
 * either orders the focused own unit to the clicked tile or village, or makes the clicked object
 * the player's focus and may have the camera follow it. The follow target is dropped by any manual
 * pan, key move or zoom. Panning and zooming keep the camera's x and z inside bounds taken from
 * the map size in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraHandler : MonoBehaviour
{
    public float PanSpeed = 20f;
    public float KeySpeed = 0.35f;

    public float ZoomSpeedTouch = 0.1f;
    public float ZoomSpeedMouse = 0.5f;
    public float minZoom = 35;
    public float maxZoom = 100;

    [HideInInspector]
    public float[] BoundsX;
    [HideInInspector]
    public float[] BoundsZ;
    public float BoundsOffset = -3f;

    // Mouse/Touch
    private UnityEngine.Camera cam;
    private bool panActive;
    private Vector3 lastPanPosition;
    private int panFingerId; // Touch mode only

    private bool zoomActive;
    private Vector2[] lastZoomPositions; // Touch mode only

    /// <summary>
    /// Fixed time of the last press, used to tell a short tap from a drag.
    /// </summary>
    private float downTime;

    //Focus
    private Transform target;

    private Vector3 change;

    void Start()
    {
        cam = GetComponent<UnityEngine.Camera>();
        BoundsX = new float[2];
        BoundsZ = new float[2];

        Vector2Int mapSize = GameManager.instance.map.size;

        // The offset shifts both ends: with -3, a 20 by 15 map allows x from -3 to 17 and z from
        // -3 to 12.
        BoundsX[0] = 0 + BoundsOffset;
        BoundsX[1] = mapSize.x + BoundsOffset;
        BoundsZ[0] = 0 + BoundsOffset;
        BoundsZ[1] = mapSize.y + BoundsOffset;
    }

    void FixedUpdate()
    {
        if (target != null)
        {
            // Moves a tenth of the remaining distance each fixed step toward a point 5 units back
            // along the view from the target, so the camera eases in rather than jumping.
            transform.position = Vector3.Lerp(gameObject.transform.position, target.position + CameraOffset(5f), 0.1f);
        }

        change = Vector3.zero;

        change.x = Input.GetAxis("Horizontal");
        change.y = Input.GetAxis("Vertical");

        if (change != Vector3.zero)
        {
            target = null;
            // Keys move the camera in its own plane, and then the old height is restored so tilted
            // axes do not change altitude.
            float y = gameObject.transform.position.y;
            gameObject.transform.Translate(change * KeySpeed, Space.Self);
            gameObject.transform.position = new Vector3(transform.position.x, y, transform.position.z);
        }

    }
    void Update()
    {
        // While the pointer is over UI, no camera input is handled, so clicks on menus do not
        // reach the map.
        if (IsMouseOverUI())
        {
            
        }
        else if (Input.touchSupported)
            HandleTouch();
        else
            HandleMouse();
    }

    void HandleTouch()
    {
        switch (Input.touchCount)
        {

            case 1: // Panning
                zoomActive = false;

                var touch = Input.GetTouch(0);
                // A new touch drops any follow target and records the start time, position and
                // finger, so later phases of the same finger can be matched.
                if (touch.phase == TouchPhase.Began)
                {
                    target = null;
                    downTime = Time.fixedTime;
                    lastPanPosition = touch.position;
                    panFingerId = touch.fingerId;

                    panActive = true;
                }
                else if (touch.fingerId == panFingerId && touch.phase == TouchPhase.Moved)
                {
                    PanCamera(touch.position);
                }
                else if (touch.fingerId == panFingerId && touch.phase == TouchPhase.Ended)
                {
                    // A touch lifted within 0.25 seconds counts as a tap; longer touches were
                    // pans.
                    if (Time.fixedTime - downTime < 0.25f)
                    {
                        HandleClick(touch.position);
                    }
                }
                break;

            case 2: // Zooming
                target = null;
                panActive = false;

                var newPositions = new Vector2[] { Input.GetTouch(0).position, Input.GetTouch(1).position };
                // The first two-finger frame only stores positions, because zooming needs a
                // previous distance to compare against.
                if (!zoomActive)
                {
                    lastZoomPositions = newPositions;
                    zoomActive = true;
                }
                else
                {
                    var oldDistance = Vector2.Distance(lastZoomPositions[0], lastZoomPositions[1]);
                    var newDistance = Vector2.Distance(newPositions[0], newPositions[1]);

                    var offset = newDistance - oldDistance;

                    // Example: fingers spreading from 200 to 220 pixels apart give 20 × 0.1 = 2,
                    // which ZoomCamera then clamps to 0.1.
                    ZoomCamera(offset * ZoomSpeedTouch);

                    lastZoomPositions = newPositions;
                }
                break;

            default:
                panActive = false;
                zoomActive = false;
                break;
        }
    }

    void HandleMouse()
    {
        if (Input.GetMouseButtonDown(0))
        {
            target = null;
            downTime = Time.fixedTime;
            panActive = true;
            lastPanPosition = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Mouse clicks use a shorter 0.15 second threshold than taps; a longer press was a
            // drag.
            if (Time.fixedTime - downTime < 0.15f) HandleClick(Input.mousePosition);
            panActive = false;
        }
        else if (Input.GetMouseButton(0))
        {
            PanCamera(Input.mousePosition);
        }

        // Zoom
        var offset = Input.GetAxis("Mouse ScrollWheel");
        zoomActive = true;
        ZoomCamera(offset * ZoomSpeedMouse);
        zoomActive = false;
    }

    void PanCamera(Vector3 newPanPosition)
    {
        if (!panActive) return;

        // Determine how much to move the camera
        Vector3 offset = cam.ScreenToViewportPoint(lastPanPosition - newPanPosition);
        // Screen y maps to local z, so vertical drags move the camera forward or back in its own
        // frame.
        Vector3 move = new Vector3(offset.x * PanSpeed, 0, offset.y * PanSpeed);
        float _y = gameObject.transform.position.y;

        // Perform the movement
        gameObject.transform.Translate(move, Space.Self);
        // Restores the height so that panning a tilted camera never climbs or sinks.
        gameObject.transform.position = new Vector3(transform.position.x, _y, transform.position.z);

        //clamp position
        ClampToBounds();

        // Cache the position
        lastPanPosition = newPanPosition;
    }

    void ZoomCamera(float offset)
    {

        if (offset != 0) target = null;
        change = Vector3.zero;

        // Limits each call to 0.1 units along the view axis, however fast the wheel or pinch.
        offset = Mathf.Clamp(offset, -0.1f, 0.1f);

        // Positive offsets move forward only while the height is above minZoom; negative ones move
        // back only while it is below maxZoom.
        if (offset > 0)
        {
            if (gameObject.transform.position.y > minZoom)
            {
                change = Vector3.forward * offset;
            }
        }
        else if (offset < 0)
        {
            if (gameObject.transform.position.y < maxZoom)
            {
                change = Vector3.forward * offset;
            }
        }


        gameObject.transform.Translate(change, Space.Self);

        //clamp position
        ClampToBounds();
    }

    void ClampToBounds()
    {
        // Only x and z are clamped; height is left to the limits in ZoomCamera.
        Vector3 v3 = gameObject.transform.position;

        v3.x = Mathf.Clamp(gameObject.transform.position.x, BoundsX[0], BoundsX[1]);
        v3.z = Mathf.Clamp(gameObject.transform.position.z, BoundsZ[0], BoundsZ[1]);

        gameObject.transform.position = v3;
    }

    void HandleClick(Vector2 pos)
    {
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            Interacable interacable = hit.transform.GetComponent<Interacable>();
            if (interacable == null && hit.transform.parent != null) 
                interacable = hit.transform.parent.GetComponent<Interacable>(); // if the clickable object is a child of the object, e.g. a TileHandler

            if (interacable == null) return;

            // Only tile and village clicks can become move orders. The exact type comparison means
            // subclasses of these do not count.
            if (interacable.GetType() == typeof(TileHandler) || interacable.GetType() == typeof(VillageController))
            {
                PlayerController pc = GameManager.instance.player;
                if (pc.focus != null && pc.focus is LocalUnit)
                {
                    LocalUnit unit = pc.focus.GetComponent<LocalUnit>();

                    if (unit != null && unit.player.ID == pc.manager.ID)
                    {
                        // Subtracts half a unit on x and z, so a hit at (3.5, 0, 7.5) becomes (3,
                        // 0, 7) before ToVector2Int.
                        Vector3 newPos = hit.transform.position - new Vector3(0.5f, 0, 0.5f);
                        if (unit.CanMoveTo(newPos))
                        {
                            // The move is sent to the server before it is played locally, and the
                            // return keeps the unit focused instead of focusing the clicked tile.
                            ClientSend.MoveUnit(unit, GameManager.instance.ToVector2Int(newPos));
                            unit.MoveTo(newPos);
                            return;
                        }
                        else
                        {
                            pc.focus = null; // moved out of range
                        }
                    }
                    else
                    {
                        pc.focus = null; // focused unit is not mine
                    }
                }
                else
                {
                    // check if a village is hovering over a recource that should turn into a tile frame (e.g. station)
                    foreach (Interacable i in GameManager.instance.player.manager.Interactables)
                    {
                        // One village among the player's interactables is enough for the check,
                        // and the break means at most one frame is spawned.
                        if (i is VillageController)
                        {
                            TileHandler th = interacable.GetComponent<TileHandler>();
                            if (th != null)
                            {
                                if (th.village != null && th.tileInfo.IsRecource)
                                {
                                    th.SpawnTileFrame();
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // sets focus to clicked object
            GameManager.instance.player.focus = interacable;

            // This is reached after a refused move too, so the click replaces the cleared focus.
            // Objects marked cameraTarget are then followed by FixedUpdate.
            if (interacable.cameraTarget) target = hit.transform;
        }
    }

    bool IsMouseOverUI()
    {
        // A touch is its own pointer; the call without its finger id checks only the mouse.
        if (Input.touchCount > 0)
            return EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
        return EventSystem.current.IsPointerOverGameObject();
    }

    private Vector3 CameraOffset(float height)
    {
        // Points back along the camera's own z axis, giving the world offset height units behind
        // the view direction.
        Vector3 v3 = new Vector3(0, 0, -height);
        return transform.TransformDirection(v3);
    }
}
