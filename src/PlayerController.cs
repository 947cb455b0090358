using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// controller for the local player: fog of war clouds, focus, research and permission menus
/// </summary>
public class PlayerController : MonoBehaviour
{
    // the ui root of the player
    public GameObject UI;
    // the cloud prefab for the fog of war
    public GameObject CloudPrefab;

    // the parent of all spawned clouds
    private Transform CloudParent;

    private Interacable _focus;
    private PlayerManager _manager;

    // all technologies this player already has
    private List<Technology> researchedTech = new List<Technology>();

    // the fog of war clouds, one per tile of the map
    public CloudController[,] clouds { get; private set; }

    public PlayerManager manager
    {
        get { return _manager; }
    }

    /// <summary>
    /// the currently focused interactable, calls the focus handlers on change
    /// </summary>
    public Interacable focus
    {
        get { return _focus; }
        set
        {
            if (_focus != value)
            {
                if (_focus != null)
                    _focus.OnUnfocus();

                _focus = value;

                if (_focus != null)
                    _focus.OnFocus();
            }
        }
    }

    /// <summary>
    /// covers the whole map with clouds
    /// </summary>
    private void Awake()
    {
        Vector2Int mapSize = GameManager.instance.map.size;
        CloudParent = transform.Find("CloudParent");

        clouds = new CloudController[mapSize.x, mapSize.y];
        for (int x = 0; x < mapSize.x; x++)
        {
            for (int y = 0; y < mapSize.y; y++)
            {
                CloudController cloud = Instantiate(CloudPrefab, CloudParent).GetComponent<CloudController>();
                cloud.transform.localPosition = new Vector3(x, 0, y);
                clouds[x, y] = cloud;
            }
        }
    }

    private void Start()
    {
        _manager = transform.GetComponent<PlayerManager>();
    }

    /// <summary>
    /// called when the turn of this player starts
    /// </summary>
    public void StartTurn()
    {
        ResetMoves();
    }

    /// <summary>
    /// resets the moves of all own units
    /// </summary>
    public void ResetMoves()
    {
        if (_manager == null)
            return;

        for (int i = 0; i < _manager.Interactables.Count; i++)
        {
            LocalUnit unit = _manager.Interactables[i].GetComponent<LocalUnit>();
            if (unit != null)
            {
                unit.moves = 0;
                unit.UpdateMoveablePos();
            }
        }
    }

    /// <summary>
    /// checks if the research menu or the permission menu is open
    /// </summary>
    public bool IsReasearchMenuActive()
    {
        foreach (Transform child in UI.transform)
        {
            if (child.name == "ResearchUI" && child.gameObject.activeSelf)
                return true;

            if (child.name == "AskPermissionUI" && child.GetChild(0).gameObject.activeSelf)
                return true;
        }

        return false;
    }

    public override string ToString()
    {
        return base.ToString() + " [name: " + name + "]";
    }

    /// <summary>
    /// researches a technology, paid by the given village
    /// </summary>
    public void Research(Technology technology, VillageController village)
    {
        if (IsResearched(technology))
            return;

        village.SubtractCost(technology.cost);
        researchedTech.Add(technology);
        GameManager.instance.ResearchCallback();
    }

    /// <summary>
    /// opens the permission menu with the given text and the function to call after approval
    /// </summary>
    public void OpenPermissionMenu(string text, UnityAction call)
    {
        PermissionMenuHandler menu = UI.GetComponentInChildren<PermissionMenuHandler>();
        menu.Open();
        menu.SetContent(text);
        menu.OnGranted(call);
    }

    /// <summary>
    /// respawns the highlights of all own units
    /// </summary>
    public void UpdateHighlights()
    {
        GameManager.instance.map.DeleteHighlights();

        foreach (LocalUnit unit in manager.Units.Values)
        {
            GameManager.instance.map.SpawnHighlights(unit);
            unit.OnMovesChange();
        }
    }

    /// <summary>
    /// checks if the technology is already researched
    /// </summary>
    public bool IsResearched(Technology technology)
    {
        return researchedTech.Contains(technology);
    }
}
