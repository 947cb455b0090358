using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// a manager for connected players to controll them an their ressources
/// </summary>
public class PlayerManager : MonoBehaviour
{
    // always a unique id representing a player on the server
    public int ID;
    // the unique username to show and control it
    public string username;
    // the player color
    public Color color;
    // a flag representing the setup state of the player
    public bool ready;

    public List<Interacable> Interactables
    {
        get { return _interactables; }
    }
    public Dictionary<int, Unit> Units
    {
        get { return _units; }
    }

    public PlayerController controller
    {
        get { return _controller; }
    }

    public bool isLocal
    {
        get { return _controller != null; }
    }

    [HideInInspector]
    public int lastKey = -1;

    private List<Interacable> _interactables = new List<Interacable>();
    private Dictionary<int, Unit> _units = new Dictionary<int, Unit>();

    private PlayerController _controller;

    private void Start()
    {
        _controller = GetComponent<PlayerController>();

        // set the color, potetal disabled in future releases
        color = ServerLobbyManager.instance.players[ID].Color;
    }

    /// <summary>
    /// Add an interactable to the players field
    /// </summary>
    /// <param name="i">the interactable to add</param>
    public void AddInteractable(Interacable i)
    {
        i.player = this;
        _interactables.Add(i);

        if(i is Unit)
        {
            Unit u = (Unit) i;
            int key = u._key;
            _units.Add(key, u);
        }
    }

    /// <summary>
    /// removes an Interactable from the player
    /// </summary>
    /// <param name="i">the item to remove</param>
    public void RemoveInteractable(Interacable i)
    {
        _interactables.Remove(i);

        if (i is LocalUnit)
            _units.Remove(((LocalUnit)i)._key);

        if (i is NetworkUnit)
            _units.Remove(((NetworkUnit)i)._key);
    }
}
