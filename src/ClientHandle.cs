/*
 * Handles every server-to-client message: reads its fields in the order the server writes them and
 * passes them to the lobby or the game.
 */
using UnityEngine;

public class ClientHandle : MonoBehaviour
{
    public static void Welcome(Packet _packet)
    {
        Client.instance.myId = _packet.ReadInt();
        Debug.Log("Welcome, my id is " + Client.instance.myId);
        ClientSend.WelcomeReceived();
    }

    /// <summary>A player, this one included, joined the lobby.</summary>
    public static void PlayerJoined(Packet _packet)
    {
        int _id = _packet.ReadInt();
        string _username = _packet.ReadString();
        Color _color = _packet.ReadColor();
        bool _ready = _packet.ReadBool();

        ServerLobbyManager.instance.JoinPlayer(_id, _username);
        PlayerLobbyManager player = ServerLobbyManager.instance.players[_id];
        player.Color = _color;
        player.Ready = _ready;
    }

    /// <summary>A player left; only the lobby shows it.</summary>
    public static void PlayerLeft(Packet _packet)
    {
        int _id = _packet.ReadInt();

        if (ServerLobbyManager.instance != null)
            ServerLobbyManager.instance.DisconnectPlayer(_id);
    }

    public static void PlayerColor(Packet _packet)
    {
        int _id = _packet.ReadInt();
        Color _color = _packet.ReadColor();

        ServerLobbyManager.instance.players[_id].Color = _color;
    }

    /// <summary>A player is ready: for the game's next turn while a game runs, else in the lobby.</summary>
    public static void ReadyState(Packet _packet)
    {
        int _id = _packet.ReadInt();
        bool _ready = _packet.ReadBool();

        if (GameManager.instance != null)
            GameManager.instance.players[_id].ready = _ready;
        else
            ServerLobbyManager.instance.players[_id].Ready = _ready;
    }

    /// <summary>This client makes the map for everyone.</summary>
    public static void GenerateMap(Packet _packet)
    {
        ClientSend.GenerateMap();
    }

    /// <summary>Stores the map and opens the game scene, which builds it.</summary>
    public static void StartGame(Packet _packet)
    {
        _packet.ReadMap(out int[,,] _map, out bool[,] _standable);

        ServerLobbyManager.instance.tiles = _map;
        MainMenuManager.instance.NewGame();
    }

    public static void SpawnUnit(Packet _packet)
    {
        int _player = _packet.ReadInt();
        int _unit = _packet.ReadInt();
        int _key = _packet.ReadInt();
        Vector2Int _pos = new Vector2Int(_packet.ReadInt(), _packet.ReadInt());

        GameManager.instance.SpawnUnit(_player, _unit, _key, _pos);
    }

    public static void MoveUnit(Packet _packet)
    {
        int _player = _packet.ReadInt();
        int _key = _packet.ReadInt();
        Vector2Int _pos = new Vector2Int(_packet.ReadInt(), _packet.ReadInt());

        GameManager.instance.players[_player].Units[_key].MoveTo(GameManager.instance.ToVector3(_pos));
    }

    public static void DespawnUnit(Packet _packet)
    {
        int _player = _packet.ReadInt();
        int _key = _packet.ReadInt();

        PlayerManager player = GameManager.instance.players[_player];
        Unit unit = player.Units[_key];
        player.RemoveInteractable(unit);
        Destroy(unit.gameObject);
    }

    public static void SwitchTile(Packet _packet)
    {
        int _player = _packet.ReadInt();
        Vector2Int _pos = new Vector2Int(_packet.ReadInt(), _packet.ReadInt());
        int _biom = _packet.ReadInt();
        int _tile = _packet.ReadInt();
        bool _standable = _packet.ReadBool(); // the tile knows it

        MapController map = GameManager.instance.map;
        map.SwitchTile(map.Bioms[_biom].tiles[_tile], _pos);
    }

    public static void SpawnVillage(Packet _packet)
    {
        int _player = _packet.ReadInt();
        Vector2Int _pos = new Vector2Int(_packet.ReadInt(), _packet.ReadInt());

        MapController map = GameManager.instance.map;
        map.SpawnVillage(GameManager.instance.players[_player], map.getBiom(_pos).village, _pos);
    }

    public static void NextTurn(Packet _packet)
    {
        GameManager.instance.NextTurn();
    }
}
