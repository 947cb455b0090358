/*
 * One player's row in the lobby. Setting Color or Username writes straight into the row's image
 * and label, so both references must be assigned before use. Ready also recolours the shared ready
 * button and its text, but only on the row whose ID matches the local client's id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLobbyManager : MonoBehaviour
{
    private int _id;
    public int ID
    {
        get { return _id; }
        set { _id = value; }
    }

    private string _username;
    private Color _color;
    private bool _ready;

    public TextMeshProUGUI usernameLabel;
    public Image colorImage;

    public Color Color 
    { 
        get { return _color; } 
        set 
        { 
            _color = value;
            colorImage.color = _color;
        }
    }

    public string Username
    {
        get { return _username; }
        set
        {
            _username = value;
            usernameLabel.text = _username;
        }
    }

    public bool Ready
    {
        get { return _ready; }
        set 
        { 
            _ready = value;
            if (ID == Client.instance.myId)
            {
                Color _c = _ready ? ServerLobbyManager.instance.ReadyColor : ServerLobbyManager.instance.UnreadyColor;
                ServerLobbyManager.instance.ReadyButton.GetComponent<Image>().color = _c;
                ServerLobbyManager.instance.ReadyButton.GetComponentInChildren<TextMeshProUGUI>().color = _c;
            }
        }
    }

}
