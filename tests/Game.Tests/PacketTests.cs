/*
 * Round-trips every server and client packet kind through Packet. Each kind's sample fields are
 * written after its type id and framed with WriteLength. The total size is checked against Size,
 * then the fields are read back in the same order. Afterwards the packet must hold nothing more.
 * The map sample covers WriteMap and ReadMap, with a 3×2 grid of two id layers and matching
 * standable flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class PacketTests
{
    /// <summary>
    /// Indexed [x, y, layer]: three columns, two rows, two layers per tile; standable has one flag
    /// per tile.
    /// </summary>
    private static readonly int[,,] map = { { { 0, 1 }, { 1, 0 } }, { { 0, 4 }, { 1, 1 } }, { { 0, 2 }, { 0, 0 } } };
    private static readonly bool[,] standable = { { true, false }, { true, true }, { false, true } };

    /// <summary>
    /// Expected bytes per field: bool 1 and int 4. A string takes a 4-byte length plus its UTF-8
    /// bytes, so "Bö名" is 4 + 1 + 2 + 3 = 10. A Color takes four 4-byte floats. The map takes 8
    /// bytes of dimensions plus 9 per tile, so 8 + 54 = 62 for the sample.
    /// </summary>
    private static int Size(object field)
    {
        return field switch
        {
            bool _ => 1,
            string s => 4 + Encoding.UTF8.GetByteCount(s),
            Color _ => 16,
            int[,,] m => 8 + 9 * m.GetLength(0) * m.GetLength(1),
            _ => 4
        };
    }

    [Fact]
    public void EveryPacketKindReadsBackWhatWasWrittenAfterItsLength()
    {
        Color color = new Color(0.25f, 0.5f, 0.75f, 0.125f);
        // A non-ASCII name and an empty string cover multi-byte characters and a zero-length
        // payload.
        object[][] kinds =
        {
            new object[] { ServerPackets.welcome, 3 },
            new object[] { ServerPackets.playerJoined, 3, "Bö名", color, true },
            new object[] { ServerPackets.playerLeft, 3 },
            new object[] { ServerPackets.playerColor, 3, color },
            new object[] { ServerPackets.readyState, 3, true },
            new object[] { ServerPackets.generateMap },
            new object[] { ServerPackets.startGame, map },
            new object[] { ServerPackets.spawnUnit, 3, 0, 7, -1, 11 },
            new object[] { ServerPackets.moveUnit, 3, 7, 4, 5 },
            new object[] { ServerPackets.despawnUnit, 3, 7 },
            new object[] { ServerPackets.switchTile, 3, 4, 5, 1, 2, true },
            new object[] { ServerPackets.spawnVillage, 3, 4, 5 },
            new object[] { ServerPackets.nextTurn },
            new object[] { ClientPackets.welcomeReceived, 2, "" },
            new object[] { ClientPackets.SendColor, 2, color },
            new object[] { ClientPackets.ReadyState, 2, false },
            new object[] { ClientPackets.GenerateMap, 2, map },
            new object[] { ClientPackets.DespawnUnit, 2, 7 },
            new object[] { ClientPackets.MoveUnit, 2, 7, 4, 5 },
            new object[] { ClientPackets.SpawnUnit, 2, 0, 4, 5 },
            new object[] { ClientPackets.SwitchTile, 2, 4, 5, 1, 2, false },
            new object[] { ClientPackets.SpawnVillage, 2, 4, 5 }
        };
        foreach (object[] kind in kinds)
        {
            byte[] bytes;
            using (Packet packet = new Packet(Convert.ToInt32(kind[0])))
            {
                foreach (object field in kind.Skip(1))
                {
                    // Each field is written by its runtime type. Any other value is taken as the
                    // map, which is written from the static map and standable fields.
                    if (field is int i) packet.Write(i);
                    else if (field is bool b) packet.Write(b);
                    else if (field is string s) packet.Write(s);
                    else if (field is Color c) packet.Write(c);
                    else packet.WriteMap(map, standable);
                }
                packet.WriteLength();
                bytes = packet.ToArray();
            }
            // Eight bytes are the length prefix and the type id. For example, readyState with an
            // int and a bool comes to 8 + 4 + 1 = 13.
            Assert.Equal(8 + kind.Skip(1).Sum(Size), bytes.Length);
            // The prefix counts every byte after itself.
            Assert.Equal(bytes.Length - 4, BitConverter.ToInt32(bytes, 0));
            // The prefix is stripped, as Peer does when framing, so reading begins at the type id.
            using (Packet packet = new Packet(bytes.Skip(4).ToArray()))
            {
                Assert.Equal(Convert.ToInt32(kind[0]), packet.ReadInt());
                foreach (object field in kind.Skip(1))
                {
                    if (field is int i) Assert.Equal(i, packet.ReadInt());
                    else if (field is bool b) Assert.Equal(b, packet.ReadBool());
                    else if (field is string s) Assert.Equal(s, packet.ReadString());
                    else if (field is Color c) Assert.Equal(c, packet.ReadColor());
                    else
                    {
                        packet.ReadMap(out int[,,] m, out bool[,] f);
                        Assert.Equal((3, 2, 2), (m.GetLength(0), m.GetLength(1), m.GetLength(2)));
                        Assert.Equal(map, m);
                        Assert.Equal(standable, f);
                    }
                }
                // A further read must throw, proving that nothing trailed the last field.
                Assert.Throws<EndOfStreamException>(() => packet.ReadBool());
            }
        }
    }
}
