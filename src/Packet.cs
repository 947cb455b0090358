/*
 * A message between client and server: int32 length of what follows, int32 packet id, then the
 * fields, little endian. A string is an int32 byte count and UTF-8, a Color four floats (r, g, b, a).
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>Sent from server to client.</summary>
public enum ServerPackets
{
    welcome = 1,
    playerJoined,
    playerLeft,
    playerColor,
    readyState,
    generateMap,
    startGame,
    spawnUnit,
    moveUnit,
    despawnUnit,
    switchTile,
    spawnVillage,
    nextTurn
}

/// <summary>Sent from client to server.</summary>
public enum ClientPackets
{
    welcomeReceived = 1,
    SendColor,
    ReadyState,
    GenerateMap,
    DespawnUnit,
    MoveUnit,
    SpawnUnit,
    SwitchTile,
    SpawnVillage
}

public class Packet : IDisposable
{
    private readonly MemoryStream stream;
    private readonly BinaryWriter writer;
    private readonly BinaryReader reader;

    /// <summary>Creates a packet to send, tagged with a ServerPackets or ClientPackets id.</summary>
    public Packet(int _id) : this(new MemoryStream())
    {
        writer.Write(0); // room for the length, filled in by WriteLength
        writer.Write(_id);
    }

    /// <summary>Creates a packet to read from what followed its length on the wire.</summary>
    public Packet(byte[] _data) : this(new MemoryStream(_data))
    {
    }

    private Packet(MemoryStream _stream)
    {
        stream = _stream;
        writer = new BinaryWriter(stream);
        reader = new BinaryReader(stream);
    }

    /// <summary>Puts the length of what follows it in front of the packet.</summary>
    public void WriteLength()
    {
        long end = stream.Position;
        stream.Position = 0;
        writer.Write((int)stream.Length - 4);
        stream.Position = end;
    }

    /// <summary>The bytes to send.</summary>
    public byte[] ToArray()
    {
        return stream.ToArray();
    }

    public void Write(int _value)
    {
        writer.Write(_value);
    }

    public void Write(float _value)
    {
        writer.Write(_value);
    }

    public void Write(bool _value)
    {
        writer.Write(_value);
    }

    public void Write(string _value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(_value);
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }

    public void Write(Color _value)
    {
        Write(_value.r);
        Write(_value.g);
        Write(_value.b);
        Write(_value.a);
    }

    /// <summary>Writes x size, y size, then for x, for y: biome id (layer 0), tile id (layer 1), standable.</summary>
    public void WriteMap(int[,,] _map, bool[,] _standable)
    {
        int xMax = _map.GetLength(0);
        int yMax = _map.GetLength(1);
        Write(xMax);
        Write(yMax);
        for (int x = 0; x < xMax; x++)
        {
            for (int y = 0; y < yMax; y++)
            {
                Write(_map[x, y, 0]);
                Write(_map[x, y, 1]);
                Write(_standable[x, y]);
            }
        }
    }

    public int ReadInt()
    {
        return reader.ReadInt32();
    }

    public float ReadFloat()
    {
        return reader.ReadSingle();
    }

    public bool ReadBool()
    {
        return reader.ReadBoolean();
    }

    public string ReadString()
    {
        int length = ReadInt();
        return Encoding.UTF8.GetString(reader.ReadBytes(length));
    }

    public Color ReadColor()
    {
        return new Color(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat());
    }

    /// <summary>Reads a map written by WriteMap.</summary>
    public void ReadMap(out int[,,] _map, out bool[,] _standable)
    {
        int xMax = ReadInt();
        int yMax = ReadInt();
        _map = new int[xMax, yMax, 2];
        _standable = new bool[xMax, yMax];
        for (int x = 0; x < xMax; x++)
        {
            for (int y = 0; y < yMax; y++)
            {
                _map[x, y, 0] = ReadInt();
                _map[x, y, 1] = ReadInt();
                _standable[x, y] = ReadBool();
            }
        }
    }

    public void Dispose()
    {
        stream.Dispose();
    }
}
