/*
 * Tests unit focus, highlighting, movement, fog and camera in a started game, where Game.Start has
 * joined Alice and Bob with one settler each. Bob's moves go out as raw packets, so the tests
 * watch how the local client renders what the server relays. The local player acts through taps at
 * tile centres. Tiles and Highlights read the map directly: the first lists every coordinate, the
 * second maps each highlight overlay on the world canvas to its tile and colour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class MoveTests
{
    /// <summary>
    /// The highlight colour expected on a tile held by another player's unit.
    /// </summary>
    private static readonly Color red = new Color(1, 0, 0);

    /// <summary>
    /// Yields x in the outer loop, so First finds the lowest column before moving to the next.
    /// </summary>
    private static IEnumerable<Vector2Int> Tiles()
    {
        for (int x = 0; x < Manager.map.size.x; x++)
            for (int y = 0; y < Manager.map.size.y; y++)
                yield return new Vector2Int(x, y);
    }

    // highlighted tiles and their colours
    private static Dictionary<Vector2Int, Color> Highlights()
    {
        // Keys come from truncating world x and z to int, so an overlay at (3.5, _, 2.5) maps to
        // tile (3, 2). ToDictionary throws if two overlays land on the same tile.
        return Manager.map.worldCanvas.transform.Cast<Transform>().Where(t => t.name.StartsWith("Highlight"))
            .ToDictionary(t => new Vector2Int((int)t.position.x, (int)t.position.z), t => t.GetComponent<Image>().color);
    }

    [Fact]
    public void TapOnOwnSettlerFocusesItAndHighlightsWhereItCanGo()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Settler me = MySettler;
            Vector2Int at = Pos(me);
            Unit his = Manager.players[bob.id].Units[0];
            // Adjacent standable tiles including diagonals: straight neighbours are at distance 1
            // and diagonals at about 1.41, both below 1.5, while a tile two away is at 2. Bob's
            // tile is left out.
            Vector2Int[] near = Tiles().Where(t => t != at && t != Pos(his) && Vector2Int.Distance(t, at) < 1.5f
                && Manager.map.TileStandable(t)).ToArray();
            // Bob's unit on one neighbour, a second own settler on another
            bob.Send(ClientPackets.MoveUnit, 0, near[0].x, near[0].y);
            // Asks the server for another own unit on near[1]. The Until waits for both round
            // trips, Bob's move and this spawn.
            ClientSend.SpawnUnit(0, near[1]);
            Until(() => his.transform.position == Manager.ToVector3(near[0]) && Me.manager.Units.Count == 2);
            // Tapping the settler focuses it. Neighbours get a red highlight if Bob's unit stands
            // there, none if an own unit does, and blue otherwise. Every highlight must be
            // standable and within movesPerTurn.
            Tap(at);
            Assert.Same(me, Me.focus);
            Assert.True(me.UI.gameObject.activeSelf);
            Dictionary<Vector2Int, Color> lights = Highlights();
            Assert.Equal(red, lights[near[0]]);
            Assert.False(lights.ContainsKey(near[1]), "a highlight on the own unit's tile");
            Assert.All(near.Skip(2), t => Assert.Equal(Color.blue, lights[t]));
            Assert.All(lights.Keys, t => Assert.True(Manager.map.TileStandable(t) && Vector2Int.Distance(t, at) <= me.stats.movesPerTurn));
            Do("wait 3");
            // With the settler focused, tapping the tile that holds Bob's unit must move the focus
            // to his unit.
            Tap(near[0]);
            Assert.Same(his, Me.focus);
        }
    }

    [Fact]
    public void TapOnAHighlightedTileMovesTheSettlerAndTellsTheServerAnOutOfReachTapNothing()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Settler me = MySettler;
            Vector2Int at = Pos(me);
            Tap(at);
            Do("wait 3");
            // The tapped tile is on the same row at x 11 when the settler's x is below 6,
            // otherwise at x 0. At x 5 or x 6 that is 6 tiles away. The tap must drop focus, clear
            // the highlights and spend no moves.
            Tap(new Vector2Int(at.x < 6 ? 11 : 0, at.y));
            Assert.NotSame(me, Me.focus);
            Assert.Empty(Highlights());
            Assert.Equal(0, me.moves);
            Tap(at);
            Do("wait 3");
            // Picks the blue tile whose distance has the largest fraction, so a diagonal at about
            // 1.414 (fraction .414) beats a straight 1 or 2 (fraction 0). This makes the
            // rounding-up check on the moves spent meaningful.
            Vector2Int to = Highlights().Where(h => h.Value.Equals(Color.blue)).Select(h => h.Key)
                .OrderByDescending(t => Vector2Int.Distance(at, t) % 1).First();
            Tap(to);
            Packet move = bob.Receive(ServerPackets.moveUnit);
            // The relayed move carries the player id, the unit's key and the target x and y, in
            // that order.
            Assert.Equal((Client.instance.myId, me._key, to.x, to.y), (move.ReadInt(), move.ReadInt(), move.ReadInt(), move.ReadInt()));
            Until(() => me.transform.position == Manager.ToVector3(to));
            // Moves spent are the straight distance rounded up, so a diagonal step of about 1.414
            // costs 2.
            Assert.Equal(Mathf.CeilToInt(Vector2Int.Distance(at, to)), me.moves);
            Assert.All(Tiles().Where(t => Vector2Int.Distance(t, to) <= me.stats.viewDistance), t => Assert.True(Me.clouds[t.x, t.y].open));
            // Highlights left must fit within the remaining moves, movesPerTurn minus moves.
            Assert.All(Highlights().Keys, t => Assert.True(Vector2Int.Distance(t, to) <= me.stats.movesPerTurn - me.moves));
        }
    }

    [Fact]
    public void BobsMoveMakesHisUnitTravelShownOnlyUnderOpenClouds()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Unit his = Manager.players[bob.id].Units[0];
            MeshRenderer model = his.GetComponentInChildren<MeshRenderer>();
            // seen is the first tile with an open cloud that neither unit occupies; hidden is the
            // first tile still clouded. Bob's unit must be drawn only after its move to seen.
            Vector2Int seen = Tiles().First(t => Me.clouds[t.x, t.y].open && t != Pos(MySettler) && t != Pos(his));
            Vector2Int hidden = Tiles().First(t => !Me.clouds[t.x, t.y].open);
            foreach (Vector2Int to in new[] { seen, hidden })
            {
                bob.Send(ClientPackets.MoveUnit, 0, to.x, to.y);
                Until(() => his.transform.position == Manager.ToVector3(to));
                Assert.Equal(to == seen, model.enabled);
            }
        }
    }

    [Fact]
    public void CameraPansZoomsAndMovesWithinItsLimitsAndFollowsATappedSettler()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            CameraHandler cam = Camera.main.GetComponent<CameraHandler>();
            Transform eye = cam.transform;
            float height = eye.position.y;
            // A drag far past the map must leave the camera at the lowest x and z bounds with its
            // height unchanged.
            Do("drag 6 5 66 65");
            Assert.Equal((cam.BoundsX[0], height, cam.BoundsZ[0]), (eye.position.x, eye.position.y, eye.position.z));
            // 150 steps each way push the height against the clamps: scrolling down ends within
            // 0.1 above maxZoom, and scrolling up ends within 0.1 below minZoom.
            for (int i = 0; i < 150; i++)
                Do("scroll -1");
            Assert.InRange(eye.position.y, cam.maxZoom, cam.maxZoom + 0.1f);
            for (int i = 0; i < 150; i++)
                Do("scroll 1");
            Assert.InRange(eye.position.y, cam.minZoom - 0.1f, cam.minZoom);
            Vector3 before = eye.position;
            // Vertical input moves the camera forward along z without changing its height.
            Do("key Vertical 1");
            Assert.True(eye.position.z > before.z && eye.position.y == before.y);
            // Each input here must end following a tapped settler. The turn-button click in
            // between must not end it.
            foreach (string drop in new[] { "drag 1 1 2 2", "key Vertical 1", "scroll -1" })
            {
                Tap(Pos(MySettler));
                Do("click TurnButton"); // a UI click does not reach the map
                Do("wait 3");
                // The followed position is 5 units back along the camera's own forward axis from
                // the settler, with x capped at the upper x bound.
                Vector3 want = MySettler.transform.position + eye.TransformDirection(new Vector3(0, 0, -5));
                want.x = System.Math.Min(want.x, cam.BoundsX[1]);
                Assert.True(Vector3.Distance(want, eye.position) < 0.01f, "the camera does not follow the settler");
                Do(drop);
                before = eye.position;
                // After the dropping input, another second of frames must leave the camera where
                // it is.
                Do("wait 1");
                Assert.True(before == eye.position, "the follow goes on after " + drop);
            }
        }
    }

    [Fact]
    public void PathfinderRoutesAroundBlockedTilesRefusesThemAndCostsTheSteps()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            MapController map = Manager.map;
            // A zeroed grid of tile ids in two layers. Layer 1 gets the index of biome 0's first
            // non-standable tile wherever a blocked tile is wanted.
            int[,,] ids = new int[map.size.x, map.size.y, 2];
            int mountain = map.Bioms[0].tiles.FindIndex(t => !t.standable);
            for (int y = 0; y < 4; y++)
                ids[5, y, 1] = mountain; // a wall from (5, 0) to (5, 3)
            ids[0, 1, 1] = ids[1, 0, 1] = ids[1, 1, 1] = mountain; // (0, 0) boxed in
            map.Build(ids);
            Pathfinder finder = Manager.pathfinder;
            // The boxed corner has no way out, and a blocked target also yields null.
            Assert.Null(finder.FindPath(new Vector2Int(0, 0), new Vector2Int(3, 3)));
            Vector2Int start = new Vector2Int(4, 0), end = new Vector2Int(6, 0);
            Assert.Null(finder.FindPath(start, new Vector2Int(5, 0)));
            // The stack's top is (0, 0). Steps are (0, 0) to (1, 1), costing √2, then (1, 1) to
            // (1, 2), costing 1, for a total of 1 + √2 ≈ 2.4142, compared to 4 decimals.
            Stack<Vector2Int> path = new Stack<Vector2Int>(new[] { new Vector2Int(1, 2), new Vector2Int(1, 1), new Vector2Int(0, 0) });
            Assert.Equal(1 + Mathf.Sqrt(2), finder.totalCost(path), 4);
            // The route must start and end at the given tiles, and every step must go to a
            // standable tile at most one away on each axis.
            Vector2Int[] route = finder.FindPath(start, end)?.ToArray();
            Assert.True(route != null, "no route around the wall");
            Assert.Equal((start, end), (route.First(), route.Last()));
            for (int i = 1; i < route.Length; i++)
                Assert.True(map.TileStandable(route[i]) && System.Math.Abs(route[i].x - route[i - 1].x) <= 1
                    && System.Math.Abs(route[i].y - route[i - 1].y) <= 1, "no step from " + route[i - 1] + " to " + route[i]);
        }
    }
}
