using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class LocalUnit : Unit
{
    [HideInInspector]
    private int _moves = 0;
    public int moves
    {
        get
        {
            return _moves;
        }
        set
        {
            _moves = value;
            OnMovesChange();
        }
    }
    public Transform UI;
    public Sprite icon;
    public UnitStats stats;
    public abstract void OnAction(Button button);
    private bool isMoving;
    private List<Vector2Int> moveablePos;


    // Start is called before the first frame update
    void Start()
    {
        //Start Values
        targetPos = transform.position;
        OnMovesChange();

        //Browse moveable spaces, which will be done every time something is changed positions/moves
        moveablePos = new List<Vector2Int>();
        UpdateMoveablePos();

        //Open Clouds
        OpenClouds();
    }

    private void OnDestroy()
    {
        GameManager.instance.map.DeleteHighlights();
        player.RemoveInteractable(this);
        GameManager.instance.OnStartTurn -= StartTurn;
    }

    public override void StartTurn()
    {
        //Only for local
        if (player.controller != null && player.controller.focus == this)
        {
            GameManager.instance.map.SpawnHighlights(this);
        }
    }

    public void Despawn()
    {
        ClientSend.DespawnUnit(this);
        Destroy(gameObject);
    }
    protected override void StartMoving()
    {
        base.StartMoving();

        float distance = Vector2Int.Distance(GameManager.instance.ToVector2Int(targetPos), GameManager.instance.ToVector2Int(transform.position));
        moves += Mathf.CeilToInt(distance);
        GameManager.instance.map.DeleteHighlights();
        moveablePos.Clear();
        OpenClouds();
    }
    protected override void StopMoving()
    {
        base.StopMoving();

        //Update moveablePos again
        UpdateMoveablePos();
        GameManager.instance.map.SpawnHighlights(this);
    }
    public virtual void OnMovesChange() { }
    public void SetColor(Color color)
    {
        GetComponentInChildren<Renderer>().materials[1].color = color;
    }
    public override void OnFocus()
    {
        base.OnFocus();
        //Only shows the highlights if the unit has moves left
        if (MovesLeft(1))
        {
            GameManager.instance.map.SpawnHighlights(this);
        }
    }
    public override void OnUnfocus()
    {
        base.OnUnfocus();

        GameManager.instance.map.DeleteHighlights();
    }

    /// <summary>
    /// Checks if a certain amount of moves are possible at the time.
    /// Very usefull when performing actions that require full moves and the like.
    /// </summary>
    /// <param name="requiredMoves"></param>
    /// <returns></returns>
    protected bool MovesLeft(float requiredMoves = 1)
    {
        return stats.movesPerTurn - moves >= requiredMoves;
    }

    /// <summary>
    /// Opens all clouds within viewDistance
    /// </summary>
    private void OpenClouds()
    {
        int viewDist_ = stats.viewDistance;
        Vector2Int pos = GameManager.instance.ToVector2Int(targetPos);

        for (int i = -viewDist_; i <= viewDist_; i++)           // x - value
        {
            for (int j = -viewDist_; j <= viewDist_; j++)       // y - value
            {
                Vector2Int aPos = pos + new Vector2Int(i, j);
                Vector2Int size = GameManager.instance.map.size;
                if (aPos.x < 0 || aPos.x > size.x - 1 || aPos.y < 0 || aPos.y > size.y - 1)    //Ensures the position is within the map bounds
                    continue;

                if (!player.controller.clouds[aPos.x, aPos.y].gameObject.activeSelf)        //Just checks if the cloud isn't already open
                    continue;

                float dist = Mathf.Sqrt(Mathf.Pow(aPos.x - pos.x, 2) + Mathf.Pow(aPos.y - pos.y, 2));     //Distance equation
                if (dist <= viewDist_)
                {
                    player.controller.clouds[aPos.x, aPos.y].Open();
                }
            }
        }

        //Code to update opponents unit visibility
        List<NetworkUnit> units = GameManager.instance.GetAllInteractables<NetworkUnit>();
        Debug.Log(units.Count);
        foreach (NetworkUnit item in units)
            item.UpdateVisibility(0);
    }
    public void UpdateMoveablePos()
    {
        int steps = stats.fpt;
        MapController map = GameManager.instance.map;
        for (int i = -steps; i <= steps; i++)
        {
            for (int j = -steps; j <= steps; j++)
            {
                int xValue = (int)(transform.localPosition.x + i);
                int yValue = (int)(transform.localPosition.z + j);
                if ((i == 0 && j == 0) || xValue < 0 || xValue >= map.size.x || yValue < 0 || yValue >= map.size.y)
                    continue;

                TileHandler handler = map.tiles[xValue, yValue];
                if (handler != null)
                {
                    if (map.TileStandable(new Vector2Int(xValue, yValue)))
                    {                                                  //Available Tile
                        Vector2Int startPath = GameManager.instance.ToVector2Int(targetPos);
                        Vector2Int endPath = new Vector2Int(xValue, yValue);
                        Stack<Vector2Int> path = GameManager.instance.pathfinder.FindPath(startPath, endPath);
                        if (path != null)
                        {
                            if (MovesLeft(GameManager.instance.pathfinder.totalCost(path)))
                            {
                                moveablePos.Add(new Vector2Int(xValue, yValue));
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Checks if the given position is within or at all an available position for the local unit
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public bool CanMoveTo(Vector3 pos)
    {
        if (MovesLeft(1))
        {
            for (int i = 0; i < moveablePos.Count; i++)
            {
                if (pos.x == moveablePos[i].x && pos.z == moveablePos[i].y)
                    return true;
            }
        }
        return false;
    }
    public List<Vector2Int> GetMoveablePos() { return moveablePos; }
}
