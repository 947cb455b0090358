using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// the lobby managet on the server side
/// to controll the state and color of connected clients
/// </summary>
public class ServerLobbyManager : MonoBehaviour
{
    // the current instance of the manager
    public static ServerLobbyManager instance; //! NOT THE LOCAL PLAYER!

    // the panel with all connected players
    public Transform PlayerList;

    // the tile for a connected player
    public GameObject PlayerLobbyItemPrefab;

    // the lobby scene ready button
    public GameObject ReadyButton;


    //the color of the ready button when unclicked
    [HideInInspector]
    public Color UnreadyColor;
    // the color of the ready button when clicked
    [Space]
    public Color ReadyColor = Color.cyan;

    // the storage for all connected and lobby players
    // identified by its id and its pannel
    public Dictionary<int, PlayerLobbyManager> players = new Dictionary<int, PlayerLobbyManager>();

    [Space(2)]
    // the map setup
    public MapController MapPrefab; // not needet anymore, but central lobby preperations
    public int[,,] tiles; // the map save for a loaded map


    /// <summary>
    /// preperes the instance of this manager
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Debug.Log("Instance already exists, destroying object!");
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    // gets the unready color from the button
    void Start()
    {
        UnreadyColor = ReadyButton.GetComponent<Image>().color;
    }

    /// <summary>
    /// method to join a new player to the players dict and to create one iteam in the PlayerList panel
    /// </summary>
    /// <param name="_id">the ID of the new player</param>
    /// <param name="_username">the display name</param>
    public void JoinPlayer(int _id, string _username)
    {
        GameObject player = Instantiate(PlayerLobbyItemPrefab, PlayerList);
        player.GetComponent<PlayerLobbyManager>().ID = _id;
        player.GetComponent<PlayerLobbyManager>().Username = _username;

        players.Add(_id, player.GetComponent<PlayerLobbyManager>());
    }

    /// <summary>
    /// disconnects a player from the lobby
    /// </summary>
    /// <param name="_id">player id</param>
    public void DisconnectPlayer(int _id)
    {
        GameObject playerItem = players[_id].gameObject;
        Destroy(playerItem);
        players.Remove(_id);
    }

    /// <summary>
    /// change color for the local player, random selected
    /// functions called from main-menu-annd-color-map / LobbyUI / Color button
    /// </summary>
    public void NewRandomColor()
    {
        // first get the player
        PlayerLobbyManager me = players[Client.instance.myId];
        // then change the color
        me.Color = (new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)));
        //and finaly update it on server
        ClientSend.SendNewColor(me.Color);
    }

    /// <summary>
    /// ready button click handler for local players
    /// called from LobbyUI / ready button clicked
    /// </summary>
    public void ReadyButtonClicked()
    {
        PlayerLobbyManager me = players[Client.instance.myId];
        me.Ready = !me.Ready;
        ClientSend.SendReadyState(me.Ready);
    }
}
