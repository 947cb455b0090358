extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test's world: the server stand-in on a free loopback port and the layout's scenes, driven
/// through the console player with simulated time. The main menu is loaded at the start.
/// </summary>
public class Game : IDisposable
{
    private readonly server::GameServer.Server server;
    public readonly int port;

    public Game(int seed = 1)
    {
        Player.Reset();
        UnityEngine.Random.InitState(seed);
        Layout.Register();
        server = new server::GameServer.Server(0);
        port = Layout.port = server.Start();
        SceneManager.LoadScene(0);
    }

    public void Dispose()
    {
        Player.Reset();
        server.Stop();
    }

    public static string Do(string command)
    {
        return Player.Command(command);
    }

    public static void Until(Func<bool> condition)
    {
        Assert.True(Player.RunUntil(condition, 2000), "the awaited state did not come");
    }

    /// <summary>The first object of that name under the root, depth first.</summary>
    public static GameObject Under(Transform root, string name)
    {
        if (root.name == name)
            return root.gameObject;
        foreach (Transform child in root)
        {
            GameObject found = Under(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static ServerLobbyManager Lobby { get { return ServerLobbyManager.instance; } }
    public static GameManager Manager { get { return GameManager.instance; } }
    public static PlayerController Me { get { return GameManager.instance.player; } }

    /// <summary>Joins the server from the main menu and waits for the own lobby row.</summary>
    public void Join(string name)
    {
        Do("click Join Server");
        Do("type ipAdress 127.0.0.1");
        Do("type username " + name);
        Do("click Join");
        Until(() => Lobby != null && Lobby.players.ContainsKey(Client.instance.myId));
    }

    /// <summary>This game joins as Alice, a peer as Bob; both get ready; returns once both settlers stand.</summary>
    public Peer Start()
    {
        Join("Alice");
        Peer bob = new Peer(port, "Bob");
        Until(() => Lobby.players.Count == 2);
        bob.Send(ClientPackets.ReadyState, true);
        Do("click Ready");
        Until(() => Manager != null && Manager.players != null && Me.manager != null
            && Manager.players.Values.All(p => p.Units.Count == 1));
        bob.Receive(ServerPackets.spawnUnit);
        bob.Receive(ServerPackets.spawnUnit);
        Player.RunUntil(() => false, 3);
        return bob;
    }

    /// <summary>The objects whose methods one of GameManager's events calls.</summary>
    public static IEnumerable<object> Handlers(string name)
    {
        FieldInfo field = typeof(GameManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        return ((Delegate)field.GetValue(Manager)).GetInvocationList().Select(d => d.Target);
    }

    public static Settler MySettler { get { return (Settler)Me.manager.Units.Values.First(); } }
    public static Vector2Int Pos(Component c)
    {
        return Manager.ToVector2Int(c.transform.position);
    }

    public static string Tap(Vector2Int tile)
    {
        return Do($"tap {tile.x + 0.5f} {tile.y + 0.5f}");
    }
}

/// <summary>
/// A second player that talks the protocol directly, so a test sees what the server passes on.
/// </summary>
public class Peer : IDisposable
{
    private readonly TcpClient socket;
    private readonly List<byte> received = new List<byte>();
    private readonly List<(ServerPackets, Packet)> packets = new List<(ServerPackets, Packet)>();
    public readonly int id;

    public Peer(int port, string name)
    {
        socket = new TcpClient("127.0.0.1", port);
        id = Receive(ServerPackets.welcome).ReadInt();
        Send(ClientPackets.welcomeReceived, name);
    }

    public void Dispose()
    {
        socket.Close();
    }

    public void Send(ClientPackets type, params object[] fields)
    {
        using (Packet packet = new Packet((int)type))
        {
            packet.Write(id);
            foreach (object field in fields)
            {
                if (field is int i) packet.Write(i);
                else if (field is bool b) packet.Write(b);
                else if (field is string s) packet.Write(s);
                else if (field is Color c) packet.Write(c);
            }
            packet.WriteLength();
            socket.GetStream().Write(packet.ToArray());
        }
    }

    /// <summary>Runs frames until a packet of that type arrives; returns it, read past its id.</summary>
    public Packet Receive(ServerPackets type)
    {
        Packet found = null;
        Game.Until(() => (found = Take(type)) != null);
        return found;
    }

    private Packet Take(ServerPackets type)
    {
        while (socket.Available > 0)
        {
            byte[] chunk = new byte[socket.Available];
            int count = socket.GetStream().Read(chunk, 0, chunk.Length);
            received.AddRange(chunk.Take(count));
        }
        while (received.Count >= 4)
        {
            int length = BitConverter.ToInt32(received.Take(4).ToArray());
            if (received.Count < 4 + length)
                break;
            Packet packet = new Packet(received.Skip(4).Take(length).ToArray());
            received.RemoveRange(0, 4 + length);
            packets.Add(((ServerPackets)packet.ReadInt(), packet));
        }
        int index = packets.FindIndex(p => p.Item1 == type);
        if (index < 0)
            return null;
        Packet result = packets[index].Item2;
        packets.RemoveAt(index);
        return result;
    }
}
