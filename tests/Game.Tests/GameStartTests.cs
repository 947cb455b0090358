/*
 * Tests the start of a match end to end: a local player and a network peer join the lobby, and the
 * startGame and spawnUnit packets the peer receives are checked against the client's map, players,
 * settlers and fog clouds. Play drives that lobby and waits for one unit per player. Cells walks
 * Manager.map, so it only works once a game has started. The last test also generates maps itself
 * and rebuilds one from their ids.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Game;

public class GameStartTests
{
    private static readonly Color red = new Color(1, 0, 0);

    // Like Game.Start, with Bob in red and Alice in a random colour; the spawnUnit packets stay unread.
    private static Peer Play(Game game)
    {
        game.Join("Alice");
        Peer bob = new Peer(game.port, "Bob");
        Until(() => Lobby.players.Count == 2);
        Do("click Color");
        bob.Send(ClientPackets.SendColor, red);
        bob.Send(ClientPackets.ReadyState, true);
        Until(() => Lobby.players[bob.id].Ready);
        Do("click Ready");
        // Until polls this while the game is still being set up, so each object is checked for
        // null first and the && stops before a null is used.
        Until(() => Manager != null && Manager.players != null && Me.manager != null
            && Manager.players.Values.All(p => p.Units.Count == 1));
        return bob;
    }

    /// <summary>
    /// Every map coordinate, with x in the outer loop and y in the inner one.
    /// </summary>
    private static IEnumerable<Vector2Int> Cells()
    {
        for (int x = 0; x < Manager.map.size.x; x++)
            for (int y = 0; y < Manager.map.size.y; y++)
                yield return new Vector2Int(x, y);
    }

    [Fact]
    public void TheFirstGameSendsAMapOfTheBiomsTileIds()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            // ids[x, y, 0] picks a biom in map.Bioms and ids[x, y, 1] a tile in that biom, as the
            // last loop checks through standable.
            bob.Receive(ServerPackets.startGame).ReadMap(out int[,,] ids, out bool[,] standable);
            MapController map = Manager.map;
            Assert.Equal(map.size, new Vector2Int(ids.GetLength(0), ids.GetLength(1)));
            for (int b = 0; b < map.Bioms.Length; b++)
            {
                Biom biom = map.Bioms[b];
                // Biom and tile ids must equal their positions, because the sent ids are used
                // directly as indices.
                Assert.Equal(b, biom.id);
                Assert.Equal(Enumerable.Range(0, biom.tiles.Count), biom.tiles.Select(t => t.id));
                Assert.All(biom.tiles, t => Assert.Same(biom, t.biom));
                // xUnit's Subset takes the superset first, so every generation tile and every tile
                // named as a modification must belong to this biom.
                Assert.Subset(biom.tiles.ToHashSet(), biom.mapGenerationTiles.Concat(biom.tiles.SelectMany(t => t.modifications)).ToHashSet());
                Assert.True(biom.borderTile == null || biom.tiles.Contains(biom.borderTile));
            }
            foreach (Vector2Int c in Cells())
                Assert.Equal(map.Bioms[ids[c.x, c.y, 0]].tiles[ids[c.x, c.y, 1]].standable, standable[c.x, c.y]);
        }
    }

    [Fact]
    public void TheGameOpensWithBothPlayersTheirColoursTheSentMapAndClouds()
    {
        using (Game game = new Game())
        using (Peer bob = Play(game))
        {
            bob.Receive(ServerPackets.startGame).ReadMap(out int[,,] ids, out bool[,] _);
            Assert.Equal("Turn 0 / 30", Under(Manager.GlobalUI.transform, "TurnInfo").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(("Alice (Local)", "Bob(Network)"), (Me.name, Manager.players[bob.id].name));
            Assert.Equal(Lobby.players[Client.instance.myId].Color, Me.manager.color);
            Assert.Equal(red, Manager.players[bob.id].color);
            foreach (Vector2Int c in Cells())
            {
                TileHandler tile = Manager.map.tiles[c.x, c.y];
                Assert.Same(Manager.map.Bioms[ids[c.x, c.y, 0]].tiles[ids[c.x, c.y, 1]], tile.tileInfo);
                Assert.True(tile.transform.position == Me.clouds[c.x, c.y].transform.position);
            }
        }
    }

    [Fact]
    public void SettlersStandAtTheServersTilesAndBobsShowsOnlyUnderOpenClouds()
    {
        using (Game game = new Game())
        using (Peer bob = Play(game))
        {
            Dictionary<int, Vector2Int> at = new Dictionary<int, Vector2Int>();
            // The two spawn packets are stored by player id, so the test does not depend on which
            // one comes first; each holds the player id, two ints that must be 0, then the cell x
            // and y.
            for (int i = 0; i < 2; i++)
            {
                Packet spawn = bob.Receive(ServerPackets.spawnUnit);
                int player = spawn.ReadInt();
                Assert.Equal((0, 0), (spawn.ReadInt(), spawn.ReadInt()));
                at[player] = new Vector2Int(spawn.ReadInt(), spawn.ReadInt());
            }
            Vector2Int mine = at[Client.instance.myId], his = at[bob.id];
            Assert.True(MySettler.transform.position == Manager.ToVector3(mine));
            Until(() => !Me.clouds[mine.x, mine.y].gameObject.activeSelf);
            foreach (Vector2Int c in Cells())
            {
                // Vector2Int.Distance is Euclidean: with a view distance of 2, a cell 2 across and
                // 1 up lies about 2.24 away, so it stays clouded.
                bool near = Vector2Int.Distance(c, mine) <= MySettler.stats.viewDistance;
                Assert.Equal((near, !near), (Me.clouds[c.x, c.y].open, Me.clouds[c.x, c.y].gameObject.activeSelf));
            }
            NetworkUnit unit = Assert.IsType<NetworkUnit>(Manager.players[bob.id].Units[0]);
            MeshRenderer model = unit.GetComponentInChildren<MeshRenderer>();
            Assert.True(unit.transform.position == Manager.ToVector3(his));
            Assert.Equal(Manager.unitPrefabs[0].GetComponentInChildren<MeshRenderer>().transform.localScale, model.transform.localScale);
            // Reading materials gives the renderer's own copies; slot 1 must carry Bob's red.
            Assert.Equal(red, model.materials[1].color);
            Assert.Equal(Me.clouds[his.x, his.y].open, model.enabled);
            unit.model = Manager.unitPrefabs[0].GetComponentInChildren<MeshRenderer>().gameObject; // a new model
            // After the model is swapped, visibility recomputed and one frame run, the renderer
            // under the unit must still follow the cloud over Bob's cell.
            unit.UpdateVisibility();
            Player.Frame();
            Assert.Equal(Me.clouds[his.x, his.y].open, unit.GetComponentInChildren<MeshRenderer>().enabled);
        }
    }

    [Fact]
    public void GeneratedMapsKeepTheirRulesAndBuildRebuildsThemFromTheIds()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            MapController map = Manager.map;
            Tile[,] tiles = null;
            Tile advanced = map.Bioms.SelectMany(b => b.tiles).First(t => t.advanced);
            // Seeds 1 to 10 use the map's own rules; only seed 11 changes the advanced tile.
            for (int seed = 1; seed <= 11; seed++)
            {
                if (seed == 11) // more structures than their distance leaves room for
                    (advanced.countPerHoundred, advanced.distance) = (100, map.size.x);
                Random.InitState(seed);
                // Generation runs on a worker thread, so a hang fails the test after 10 seconds
                // instead of blocking it.
                System.Threading.Tasks.Task<Tile[,]> generating = System.Threading.Tasks.Task.Run(map.GenerateMap);
                Assert.True(generating.Wait(10000), "the generation hangs");
                tiles = generating.Result;
                foreach (Vector2Int c in Cells())
                {
                    Tile tile = tiles[c.x, c.y];
                    Assert.NotNull(tile);
                    Assert.Contains(tile, tile.biom.tiles);
                    // A cell is an edge when some cell one step away, diagonals included, has
                    // another biom; the cell itself never counts, since its biom matches.
                    bool edge = Cells().Any(o => System.Math.Abs(o.x - c.x) <= 1 && System.Math.Abs(o.y - c.y) <= 1 && tiles[o.x, o.y].biom != tile.biom);
                    if (tile.biom.borderTile != null)
                        Assert.Equal(edge, tile == tile.biom.borderTile);
                    if (tile.advanced)
                        Assert.DoesNotContain(Cells(), o => o != c && tiles[o.x, o.y] == tile && Vector2Int.Distance(o, c) < tile.distance);
                }
            }
            // The ids of the last map, from seed 11, are rebuilt with Build, and each handler must
            // then hold the very same Tile.
            int[,,] ids = new int[map.size.x, map.size.y, 2];
            foreach (Vector2Int c in Cells())
            {
                ids[c.x, c.y, 0] = tiles[c.x, c.y].biom.id;
                ids[c.x, c.y, 1] = tiles[c.x, c.y].id;
            }
            map.Build(ids);
            foreach (Vector2Int c in Cells())
            {
                Assert.Same(tiles[c.x, c.y], map.tiles[c.x, c.y].tileInfo);
                // Tiles sit at cell centres, so cell (2, 3) goes to (2.5, 0, 3.5).
                Assert.True(map.tiles[c.x, c.y].transform.position == new Vector3(c.x + 0.5f, 0, c.y + 0.5f));
            }
        }
    }
}
