/*
 * The connection to the server, made in the lobby and kept across scene loads. Update reads the
 * socket and hands each whole packet to ClientHandle. A refused or lost connection is only logged.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

public class Client : MonoBehaviour
{
    public static Client instance;

    public int myId;
    public string username;
    public int port = 26950;
    public TCP tcp;

    private delegate void PacketHandler(Packet _packet);
    private static readonly Dictionary<int, PacketHandler> packetHandlers = new Dictionary<int, PacketHandler>()
    {
        { (int)ServerPackets.welcome, ClientHandle.Welcome },
        { (int)ServerPackets.playerJoined, ClientHandle.PlayerJoined },
        { (int)ServerPackets.playerLeft, ClientHandle.PlayerLeft },
        { (int)ServerPackets.playerColor, ClientHandle.PlayerColor },
        { (int)ServerPackets.readyState, ClientHandle.ReadyState },
        { (int)ServerPackets.generateMap, ClientHandle.GenerateMap },
        { (int)ServerPackets.startGame, ClientHandle.StartGame },
        { (int)ServerPackets.spawnUnit, ClientHandle.SpawnUnit },
        { (int)ServerPackets.moveUnit, ClientHandle.MoveUnit },
        { (int)ServerPackets.despawnUnit, ClientHandle.DespawnUnit },
        { (int)ServerPackets.switchTile, ClientHandle.SwitchTile },
        { (int)ServerPackets.spawnVillage, ClientHandle.SpawnVillage },
        { (int)ServerPackets.nextTurn, ClientHandle.NextTurn }
    };

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Debug.Log("Instance already exists, destroying object!");
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if (instance != this)
            return;

        // The main menu is unloaded by now, but the typed texts are still readable.
        username = MainMenuManager.instance.username.text;
        tcp = new TCP();
        tcp.Connect(MainMenuManager.instance.ipAdress.text, port);
    }

    private void Update()
    {
        if (tcp != null)
            tcp.Receive();
    }

    private void OnDestroy()
    {
        if (tcp != null)
            tcp.Disconnect();
    }

    public class TCP
    {
        private TcpClient socket;
        private NetworkStream stream;
        private Task connecting;
        private string address;
        private readonly byte[] chunk = new byte[4096];
        private readonly List<byte> received = new List<byte>();

        /// <summary>Starts connecting; Receive finishes it once the connection stands.</summary>
        public void Connect(string _address, int _port)
        {
            address = _address + ":" + _port;
            socket = new TcpClient();
            try
            {
                connecting = socket.ConnectAsync(_address, _port);
            }
            catch (Exception _e)
            {
                Fail("could not connect, " + _e.Message);
            }
        }

        /// <summary>Sends a packet whose length is written; without a connection it is dropped.</summary>
        public void SendData(Packet _packet)
        {
            if (stream == null)
            {
                Debug.LogWarning("Not connected, packet dropped");
                return;
            }
            try
            {
                byte[] data = _packet.ToArray();
                stream.Write(data, 0, data.Length);
            }
            catch (Exception _e)
            {
                Fail("lost, " + _e.Message);
            }
        }

        /// <summary>Reads what has arrived and handles every whole packet, on the main thread.</summary>
        public void Receive()
        {
            if (connecting != null)
            {
                if (!connecting.IsCompleted)
                    return;
                if (connecting.IsFaulted || !socket.Connected)
                {
                    Fail("could not connect, " + connecting.Exception?.GetBaseException().Message);
                    return;
                }
                connecting = null;
                stream = socket.GetStream();
                Debug.Log("Connected to the server at " + address);
            }
            try
            {
                while (stream != null && stream.DataAvailable)
                {
                    int count = stream.Read(chunk, 0, chunk.Length);
                    received.AddRange(new ArraySegment<byte>(chunk, 0, count));
                }
                // Readable with nothing to read means the server closed the connection.
                if (stream != null && socket.Client.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                    Fail("closed by the server");
            }
            catch (Exception _e)
            {
                Fail("lost, " + _e.Message);
            }

            // What arrived before a loss is still handled.
            while (received.Count >= 4)
            {
                int length = received[0] | received[1] << 8 | received[2] << 16 | received[3] << 24;
                if (received.Count < 4 + length)
                    break;

                byte[] data = received.GetRange(4, length).ToArray();
                received.RemoveRange(0, 4 + length);
                using (Packet _packet = new Packet(data))
                {
                    int id = _packet.ReadInt();
                    if (packetHandlers.TryGetValue(id, out PacketHandler handler))
                        handler(_packet);
                    else
                        Debug.LogWarning("Unknown packet id " + id);

                    // Unity loads a scene in the next frame, so the packets after startGame wait for the game.
                    if (id == (int)ServerPackets.startGame)
                        break;
                }
            }
        }

        public void Disconnect()
        {
            if (socket != null)
                socket.Close();
            socket = null;
            stream = null;
            connecting = null;
        }

        private void Fail(string _reason)
        {
            Debug.LogWarning("Connection to the server at " + address + ": " + _reason);
            Disconnect();
        }
    }
}
