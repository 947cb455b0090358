using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    //Singleton
    public static GameManager instance;
    
    // References
    public MapController map;
    public GameObject LocalPlayerPrefab;
    public GameObject NetworkPlayerPrefab;
    public PlayerController player { get; private set; }        //Read only acces for player controller
    public Pathfinder pathfinder;

    [Header("Unit Prefabs")]
    [SerializeField] private GameObject networkUnit = null;
    [SerializeField] private List<LocalUnit> prefabs = new List<LocalUnit>();
    public List<LocalUnit> unitPrefabs { get { return prefabs; } }       //Read only

    [Header("Technologies")]
    [SerializeField] private List<Technology> _technologies = new List<Technology>();
    public List<Technology> technologies
    {
        get { return _technologies; }
    }

    // Private Fields
    private int currentTurn;

    // Public Fields
    public readonly int maxTurn = 30;
    public Dictionary<int, PlayerManager> players;

    [Header("UI/UX")]
    public GlobalUIHandler GlobalUI;
    public GameObject InfoSign;
    public GameObject TileFrame;
    public GameObject ButtonPrefab;
    public GameObject CoinPrefab;

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of GameManager found!");
            return;
        }
        instance = this;
    }

    private void Start()
    {
        // Start Values
        currentTurn = 0;
        GlobalUI.SetTurnInfo(currentTurn, maxTurn);

        // Build game field
        map.Build(ServerLobbyManager.instance.tiles);
        pathfinder = new Pathfinder(map);

        //Warns if more than one technology shares the same name
        foreach (var tech1 in technologies)
        {
            foreach (var tech2 in technologies)
            {
                if (tech1 == tech2)
                    continue;
                if (tech1.name == tech2.name)
                    Debug.LogWarning("There are more than one technology with the name " + tech1.name + " assigned");
            }
        }

        // Spawn the players
        SpawnPlayers();
    }

    /// <summary>
    /// Spawns the local player controller and creates an network player controller for all enemies
    /// </summary>
    private void SpawnPlayers()
    {
        players = new Dictionary<int, PlayerManager>();
        foreach (var item in ServerLobbyManager.instance.players.Values)
        {
            GameObject go;
            if (item.ID == Client.instance.myId)
            {
                go = Instantiate(LocalPlayerPrefab, this.transform);
                player = go.GetComponent<PlayerController>();
                go.name = $"{item.Username} (Local)";
            }
            else
            {
                go = Instantiate(NetworkPlayerPrefab, transform);
                go.name = $"{item.Username}(Network)";
            }

            PlayerManager pc = go.AddComponent<PlayerManager>();
            pc.ID = item.ID;
            pc.username = item.Username;
            pc.ready = false;

            players.Add(item.ID, pc);
        }
    }

    public LocalUnit GetUnitPrefab(string name)
    {
        foreach (LocalUnit item in unitPrefabs)
        {
            if (item.name == name)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Spawns a unit based on the player and unit given.
    /// If the player's isLocal field is set to true, a local unit will be spawned., and vice versa for network players
    /// </summary>
    /// <param name="player"></param>
    /// <param name="unitPrefab"></param>
    /// <param name="key"></param>
    /// <param name="pos"></param>
    /// <param name="spawnWithMoves"></param>
    public void SpawnUnit(PlayerManager player, LocalUnit unitPrefab, int key, Vector2Int pos, bool spawnWithMoves = true)
    {
        if (player.isLocal)      //If the player is local, we have to spawn a local unit in order to have access to the local unit script.
        {
            //Instantiates and sets the position
            LocalUnit unit = Instantiate(unitPrefab, player.transform);
            unit.transform.position = ToVector3(pos);

            //If the unit should spawn without moves, its moves for this turn are used up
            if (!spawnWithMoves)
                unit.moves = unit.stats.movesPerTurn;

            //Sets the color of the unit's material to the color of the player
            unit.GetComponentInChildren<MeshRenderer>().materials[1].color = player.color;

            unit._key = key;

            player.AddInteractable(unit);
        }
        else                    //If the player is a network player, it will spawn a simple network unit
        {
            NetworkUnit unit = Instantiate(networkUnit, player.transform).GetComponent<NetworkUnit>();
            unit.transform.position = ToVector3(pos);
            unit.model = unitPrefab.GetComponentInChildren<MeshRenderer>().gameObject;
            unit.GetComponentInChildren<MeshRenderer>().materials[1].color = player.color;     //Sets the color
            unit._key = key;
            player.AddInteractable(unit);
        }
    }

    /// <summary>
    /// Used to spawn a unit with the id given
    /// </summary>
    /// <param name="_playerId"></param>
    /// <param name="_unitId"></param>
    /// <param name="spawnWithMoves"></param>
    public void SpawnUnit(int _playerId, int _unitId, int key, Vector2Int pos, bool spawnWithMoves = true)
    {
        PlayerManager player = players[_playerId];
        LocalUnit unitPrefab = unitPrefabs[_unitId];

        SpawnUnit(player, unitPrefab, key, pos, spawnWithMoves);
    }

    /// <summary>
    /// Spawn an interactable on a tile for a particular player.
    /// </summary>
    /// <param name="player"></param>
    /// <param name="interactable"></param>
    /// <param name="tile"></param>
    public void SpawnInteractable(PlayerManager player, Interacable interactablePrefab, TileHandler tile)
    {
        Vector2 offset = instance.ToVector2Int(tile.transform.position) + Vector2.one * 0.5f;
        Interacable interactable = Instantiate(interactablePrefab.gameObject, tile.transform).GetComponent<Interacable>();
        interactable.transform.position = new Vector3(offset.x, 0, offset.y);
        player.AddInteractable(interactable);

        //If the player is not local and the interactable is a village, we disable the ui so that we can't interact with it
        if (!player.isLocal && interactable.GetType() == typeof(VillageController))
        {
            interactable.transform.GetChild(1).gameObject.SetActive(false);
        }
    }

    // OnStartTurn Event method
    public delegate void StartTurn();
    public event StartTurn OnStartTurn;

    /// <summary>
    /// Registers the interactable on the start turn event. Villages are placed first in the invocation list.
    /// </summary>
    /// <param name="i"></param>
    public void AddNextTurnCallback(Interacable i)
    {
        if (i is VillageController)
        {
            OnStartTurn = new StartTurn(i.StartTurn) + OnStartTurn;
        }
        else
        {
            OnStartTurn += i.StartTurn;
        }
    }

    /// <summary>
    /// Changes the current Turn when clicked.
    /// </summary>
    [HideInInspector]
    public void NextTurn()
    {
        currentTurn++;

        GlobalUI.SetTurnInfo(currentTurn, maxTurn);

        //Player Logic
        player.StartTurn();
        OnStartTurn();  //Invokes all callbacks that has been registered

        //Tells all the players that they are not ready
        foreach (PlayerManager item in players.Values)
        {
            item.ready = false;
        }

        SetTurnButtonColor(false);
    }

    public void NextTurnButtonClicked()
    {
        player.manager.ready = !player.manager.ready;
        ClientSend.SendReadyState(player.manager.ready);
        SetTurnButtonColor(player.manager.ready);
    }

    public void SetTurnButtonColor(bool ready)
    {
        Color color;
        if (ready)
            color = ServerLobbyManager.instance.ReadyColor;
        else
            color = ServerLobbyManager.instance.UnreadyColor;

        GlobalUI.TurnButton.GetComponent<Image>().color = color;
        GlobalUI.TurnButton.GetComponentInChildren<Image>().color = color;
    }

    public List<T> GetAllInteractables<T>() where T : Interacable
    {
        List<T> list = new List<T>();

        foreach (PlayerManager pm in players.Values)     //All player
        {
            foreach (Interacable child in pm.Interactables)   //All interactables for every player
            {
                Interacable interactable = child.GetComponent<Interacable>();
                if (interactable != null && interactable is T)
                    list.Add((T)interactable);                  //Casts interactable to the interactable type name
            }
        }

        return list;
    }

    public Interacable GetInteractable(Vector2Int pos)
    {
        foreach (PlayerManager player in players.Values)
        {
            foreach (Transform child in player.transform)
            {
                Interacable interactable = child.GetComponent<Interacable>();   //Ensures that the child has access to the Interactable component
                if (interactable != null)
                {
                    if (interactable.transform.position == new Vector3(pos.x, 0, pos.y))
                        return interactable;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Searches the local interactables for a unit that is placed on the position "pos"
    /// </summary>
    /// <param name="pos"></param>
    /// <returns>A Local unit</returns>
    public LocalUnit GetUnit(Vector2Int pos)
    {
        foreach (Transform child in player.transform)
        {
            LocalUnit unit = child.GetComponent<LocalUnit>();
            if (unit != null)
            {
                if (unit.transform.position == new Vector3(pos.x, 0, pos.y))
                    return unit;
            }
        }
        return null;
    }
    public delegate void Research();
    public event Research OnResearch;
    public void ResearchCallback()
    {
        OnResearch();
    }

    //Conversions
    public Vector2Int ToVector2Int(Vector3 pos)
    {
        return new Vector2Int((int)pos.x, (int)pos.z);
    }
    public Vector3 ToVector3(Vector2Int pos)
    {
        return new Vector3(pos.x, 0, pos.y);
    }
}
