/*
 * Builds and sends every client-to-server message. Each public method opens a packet tagged with a
 * ClientPackets id, writes the local client's myId first and then its own fields in a fixed order,
 * and passes the packet to SendTCPData, which adds the length and hands it to the client's TCP
 * connection. The using blocks dispose each packet after it is sent. GenerateMap also places the
 * map in the local scene before flattening its tiles into arrays for the server.
 */
using UnityEngine;

public class ClientSend : MonoBehaviour
{
    /// <summary>Sends a packet to the server via TCP.</summary>
    /// <param name="_packet">The packet to send to the sever.</param>
    private static void SendTCPData(Packet _packet)
    {
        // The length is written last, once the payload is complete, so it counts every field the
        // caller wrote.
        _packet.WriteLength();
        Client.instance.tcp.SendData(_packet);
    }

    /// <summary>Lets the server know that the welcome message was received.</summary>
    public static void WelcomeReceived()
    {
        using (Packet _packet = new Packet((int)ClientPackets.welcomeReceived))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(Client.instance.username);

            SendTCPData(_packet);
        }
    }

    public static void SendNewColor(Color _color)
    {
        using (Packet _packet = new Packet((int)ClientPackets.SendColor))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(_color);

            SendTCPData(_packet);
        }
    }
    public static void SendReadyState(bool _ready)
    {
        using (Packet _packet = new Packet((int)ClientPackets.ReadyState))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(_ready);

            SendTCPData(_packet);
        }
    }

    public static void GenerateMap()
    {
        using (Packet _packet = new Packet((int)ClientPackets.GenerateMap))
        {
            _packet.Write(Client.instance.myId);

            // Puts a copy of the map prefab into the scene before the tile data is generated and
            // packed.
            Instantiate(ServerLobbyManager.instance.MapPrefab);
            Tile[,] map = ServerLobbyManager.instance.MapPrefab.GenerateMap();

            int xMax = map.GetLength(0);
            int yMax = map.GetLength(1);

            // Layer 0 of the third dimension holds the biome id and layer 1 the tile id. A 10 by 8
            // map becomes int[10, 8, 2] plus a bool[10, 8] of standable flags.
            int[,,] basicMap = new int[xMax, yMax, 2];
            bool[,] standableMap = new bool[xMax, yMax];

            for (int x = 0; x < xMax; x++)
            {
                for (int y = 0; y < yMax; y++)
                {
                    basicMap[x, y, 0] = map[x, y].biom.id;
                    basicMap[x, y, 1] = map[x, y].id;
                    standableMap[x, y] = map[x, y].standable;
                }
            }
            _packet.WriteMap(basicMap, standableMap);

            SendTCPData(_packet);
        }


    }

    public static void DespawnUnit(LocalUnit unit)
    {
        using (Packet _packet = new Packet((int)ClientPackets.DespawnUnit))
        {
            _packet.Write(Client.instance.myId);
            // The server is told which unit is meant by its _key, not by its position.
            _packet.Write(unit._key);

            SendTCPData(_packet);
        }
    }

    public static void MoveUnit(LocalUnit unit, Vector2Int targetPos)
    {
        using (Packet _packet = new Packet((int)ClientPackets.MoveUnit))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(unit._key);
            // Coordinates go out as two separate ints, x then y, as they do in SpawnUnit,
            // SwitchTile and SpawnVillage.
            _packet.Write(targetPos.x);
            _packet.Write(targetPos.y);

            SendTCPData(_packet);
        }
    }

    public static void SpawnUnit(int _typeId, Vector2Int pos)
    {
        using (Packet _packet = new Packet((int)ClientPackets.SpawnUnit))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(_typeId);
            _packet.Write(pos.x);
            _packet.Write(pos.y);

            SendTCPData(_packet);
        }
    }

    public static void SwitchTile(Vector2Int pos, Tile newTile)
    {
        using (Packet _packet = new Packet((int)ClientPackets.SwitchTile))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(pos.x);
            _packet.Write(pos.y);
            // Sends the same three values per tile that GenerateMap packs for the whole map: biome
            // id, tile id and standable flag.
            _packet.Write(newTile.biom.id);
            _packet.Write(newTile.id);
            _packet.Write(newTile.standable);

            SendTCPData(_packet);
        }
    }


    public static void SpawnVillage(Vector2Int pos)
    {
        using (Packet _packet = new Packet((int)ClientPackets.SpawnVillage))
        {
            _packet.Write(Client.instance.myId);
            _packet.Write(pos.x);
            _packet.Write(pos.y);

            SendTCPData(_packet);
        }
    }
}
