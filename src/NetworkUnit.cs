using UnityEngine;
using System.Linq;

/// <summary>
/// Unit class for network enemys, updating position in fog of war
/// </summary>
public class NetworkUnit : Unit
{
    private GameObject _model;

    // link to the model renderer to hide in fow
    private MeshRenderer meshRenderer;

    void Start()
    {
        targetPos = transform.position;
        UpdateVisibility();
    }

    /// <summary>
    /// updates the hiding if this unit is on a hided tile (in fog of war)
    /// </summary>
    public void UpdateVisibility(float delay = 0)
    {
        Invoke("_update", delay);
    }

    void _update()
    {
        // position
        // gets the current tile from the map
        Vector2Int pos = GameManager.instance.ToVector2Int(targetPos);
        // checks if the cloud is still on
        CloudController cloud = GameManager.instance.player.clouds[pos.x, pos.y];
        // hide if important
        if (cloud.gameObject.activeSelf && !cloud.open)
            meshRenderer.enabled = false;
        else
            meshRenderer.enabled = true;
    }

    /// <summary>
    /// Changes the actual model gameobject
    /// called from server (bevore destroying this object)
    /// </summary>
    public GameObject model
    {
        set
        {
            _model = value;

            // destroy current model, but don't touch special things like health bars etc.
            foreach (Transform child in transform)
            {
                if (child.GetComponent<MeshFilter>() != null)
                    Destroy(child.gameObject);
            }

            // the old model goes only at the end of the frame, so the renderer comes from the new one
            meshRenderer = Instantiate(_model, transform).GetComponentInChildren<MeshRenderer>();
        }
    }

    protected override void StartMoving()
    {
        base.StartMoving();

        UpdateVisibility(moveDuration * 0.5f);
    }
}
