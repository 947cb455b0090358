// Stand-in for the game's server, which is not part of the project (design.md section 5): one lobby,
// then one game. It passes the players' messages on, starts the game and its turns, and prints one
// line per packet. One thread accepts, one reads per player; a lock guards state and sends.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Color = UnityEngine.Color;

namespace GameServer
{
    public class Server
    {
        /// <summary>One connected player.</summary>
        private class Peer
        {
            public int id;
            public string name; // null until its welcomeReceived
            public Color color = Color.white;
            public bool ready;
            public int nextKey;
            public TcpClient socket;
            public NetworkStream stream;

            public override string ToString()
            {
                return "[" + id + " " + name + "]";
            }
        }

        private readonly object gate = new object();
        private readonly SortedDictionary<int, Peer> players = new SortedDictionary<int, Peer>();
        private readonly Random random = new Random();
        private TcpListener listener;
        private int port;
        private int nextId = 1;
        private bool inGame;
        private bool stopped;

        public Server(int port)
        {
            this.port = port;
        }

        /// <summary>Listens on the loopback address; returns the port (0 takes a free one).</summary>
        public int Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.WriteLine("Server stand-in (not the game's server) listening on 127.0.0.1:" + port);
            new Thread(Accept) { IsBackground = true }.Start();
            return port;
        }

        public void Stop()
        {
            lock (gate)
            {
                stopped = true;
                listener.Stop();
                foreach (Peer peer in players.Values)
                    peer.socket.Close();
                players.Clear();
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient socket;
                try
                {
                    socket = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (gate)
                {
                    if (stopped || inGame)
                    {
                        Console.WriteLine("connection refused: " + (stopped ? "stopped" : "a game runs"));
                        socket.Close();
                        continue;
                    }
                    Peer peer = new Peer { id = nextId++, socket = socket, stream = socket.GetStream() };
                    players.Add(peer.id, peer);
                    Send(new[] { peer }, ServerPackets.welcome, peer.id);
                    Console.WriteLine(peer + " connected -> welcome");
                    new Thread(() => Receive(peer)) { IsBackground = true }.Start();
                }
            }
        }

        /// <summary>Reads one player's packets until the connection closes, then removes the player.</summary>
        private void Receive(Peer peer)
        {
            byte[] header = new byte[4];
            try
            {
                while (true)
                {
                    peer.stream.ReadExactly(header);
                    byte[] data = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
                    peer.stream.ReadExactly(data);
                    using (Packet packet = new Packet(data))
                    {
                        lock (gate)
                        {
                            string line = Handle(peer, packet); // may set the name
                            Console.WriteLine(peer + " " + line);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    Console.WriteLine(peer + " error: " + e.Message);
            }
            lock (gate)
            {
                if (!players.Remove(peer.id))
                    return;
                peer.socket.Close();
                if (players.Count == 0)
                    inGame = false;
                if (peer.name == null)
                {
                    Console.WriteLine(peer + " left before it was welcomed");
                    return;
                }
                Send(Named(), ServerPackets.playerLeft, peer.id);
                Console.WriteLine(peer + " left -> playerLeft" + CheckReady());
            }
        }

        /// <summary>Handles one packet of a player; returns what it was and what was done.</summary>
        private string Handle(Peer peer, Packet packet)
        {
            ClientPackets type = (ClientPackets)packet.ReadInt();
            int sender = packet.ReadInt(); // the connection's id is used instead
            switch (type)
            {
                case ClientPackets.welcomeReceived:
                    peer.name = packet.ReadString();
                    foreach (Peer other in Others(peer))
                        Send(new[] { peer }, ServerPackets.playerJoined, other.id, other.name, other.color, other.ready);
                    Send(Named(), ServerPackets.playerJoined, peer.id, peer.name, peer.color, peer.ready);
                    return "welcomeReceived " + sender + " " + peer.name + " -> welcome answered";
                case ClientPackets.SendColor:
                    peer.color = packet.ReadColor();
                    return Relay(type, peer, ServerPackets.playerColor, peer.color);
                case ClientPackets.ReadyState:
                    peer.ready = packet.ReadBool();
                    return Relay(type, peer, ServerPackets.readyState, peer.ready) + CheckReady();
                case ClientPackets.GenerateMap:
                    packet.ReadMap(out int[,,] map, out bool[,] standable);
                    return StartGame(map, standable);
                case ClientPackets.SpawnUnit:
                    int unit = packet.ReadInt(), x = packet.ReadInt(), y = packet.ReadInt();
                    Send(Named(), ServerPackets.spawnUnit, peer.id, unit, peer.nextKey, x, y);
                    return $"SpawnUnit {unit} {x} {y} -> spawnUnit key {peer.nextKey++} to all";
                case ClientPackets.MoveUnit:
                    return Relay(type, peer, ServerPackets.moveUnit, packet.ReadInt(), packet.ReadInt(), packet.ReadInt());
                case ClientPackets.DespawnUnit:
                    return Relay(type, peer, ServerPackets.despawnUnit, packet.ReadInt());
                case ClientPackets.SwitchTile:
                    return Relay(type, peer, ServerPackets.switchTile, packet.ReadInt(), packet.ReadInt(), packet.ReadInt(), packet.ReadInt(), packet.ReadBool());
                case ClientPackets.SpawnVillage:
                    return Relay(type, peer, ServerPackets.spawnVillage, packet.ReadInt(), packet.ReadInt());
                default:
                    return "unknown packet " + (int)type + " -> ignored";
            }
        }

        /// <summary>Passes the fields on to the other players, with the sender's id in front.</summary>
        private string Relay(ClientPackets type, Peer peer, ServerPackets to, params object[] fields)
        {
            Send(Others(peer), to, new object[] { peer.id }.Concat(fields).ToArray());
            return type + " " + string.Join(" ", fields) + " -> " + to + " to others";
        }

        /// <summary>Sends the map to all, then one settler per player on a different random standable tile.</summary>
        private string StartGame(int[,,] map, bool[,] standable)
        {
            if (inGame)
                return "GenerateMap -> ignored, a game runs";
            inGame = true;
            List<Peer> named = Named();
            Send(named, ServerPackets.startGame, (map, standable));

            List<(int, int)> free = new List<(int, int)>();
            for (int x = 0; x < map.GetLength(0); x++)
            {
                for (int y = 0; y < map.GetLength(1); y++)
                {
                    if (standable[x, y])
                        free.Add((x, y));
                }
            }
            string line = $"GenerateMap {map.GetLength(0)}x{map.GetLength(1)} -> startGame, settlers";
            foreach (Peer player in named)
            {
                player.ready = false;
                player.nextKey = 1;
                if (free.Count == 0)
                    continue;
                (int x, int y) = free[random.Next(free.Count)];
                free.Remove((x, y));
                Send(named, ServerPackets.spawnUnit, player.id, 0, 0, x, y);
                line += $" {player.id} at {x},{y}";
            }
            return line;
        }

        /// <summary>When every player is ready: in the lobby the first is asked for the map, in a game the next turn starts.</summary>
        private string CheckReady()
        {
            if (players.Count == 0 || players.Values.Any(p => !p.ready))
                return "";
            if (!inGame)
            {
                Peer first = players.Values.First();
                Send(new[] { first }, ServerPackets.generateMap);
                return ", all ready -> generateMap to " + first;
            }
            foreach (Peer player in players.Values)
                player.ready = false;
            Send(Named(), ServerPackets.nextTurn);
            return ", all ready -> nextTurn to all";
        }

        /// <summary>The players that told their name.</summary>
        private List<Peer> Named()
        {
            return players.Values.Where(p => p.name != null).ToList();
        }

        private List<Peer> Others(Peer peer)
        {
            return Named().Where(p => p != peer).ToList();
        }

        /// <summary>Writes one packet with the given fields and sends it to each of the players.</summary>
        private void Send(IEnumerable<Peer> to, ServerPackets type, params object[] fields)
        {
            using (Packet packet = new Packet((int)type))
            {
                foreach (object field in fields)
                {
                    if (field is int i)
                        packet.Write(i);
                    else if (field is bool b)
                        packet.Write(b);
                    else if (field is string s)
                        packet.Write(s);
                    else if (field is Color c)
                        packet.Write(c);
                    else if (field is ValueTuple<int[,,], bool[,]> map)
                        packet.WriteMap(map.Item1, map.Item2);
                }
                packet.WriteLength();
                byte[] data = packet.ToArray();
                foreach (Peer peer in to)
                {
                    try
                    {
                        peer.stream.Write(data);
                    }
                    catch (Exception)
                    {
                        // the player's reader notices the closed connection and removes it
                    }
                }
            }
        }
    }
}
