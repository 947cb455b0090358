/*
 * Provides helpers for these tests and for TurnTests, and tests settling, the resource prompt,
 * settle-button visibility, the village panel and buying units. Flat rebuilds the map and must run
 * before any step that reads tiles or paths. Off and Free choose target tiles around the own
 * settler, avoiding the other player's settler. MoveTwo, Found and NextTurn drive the UI and then
 * wait with Until for the result. ForestVillage chains Free, Flat, Found and NextTurn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;
using static Game;

public class VillageTests
{
    // rebuilds the map as grass with the named tiles at the given places
    internal static void Flat(params (Vector2Int at, string name)[] special)
    {
        MapController map = Manager.map;
        // Layer 0 holds the biome id and layer 1 the tile id. Cells that are not listed keep 0 in
        // both layers.
        int[,,] ids = new int[map.size.x, map.size.y, 2];
        foreach (var (at, name) in special)
        {
            // First throws if no biome has a tile with this name. A later entry for the same place
            // overwrites an earlier one.
            Tile tile = map.Bioms.SelectMany(b => b.tiles).First(t => t.name == name);
            ids[at.x, at.y, 0] = tile.biom.id;
            ids[at.x, at.y, 1] = tile.id;
        }
        map.Build(ids);
        // A new Pathfinder is built from the rebuilt map before the settler's reachable tiles are
        // refreshed.
        Manager.pathfinder = new Pathfinder(map);
        Player.Frame();
        MySettler.UpdateMoveablePos();
    }

    // a village beside a forest tile, after one turn (tiles learn their village at a turn start)
    internal static VillageController ForestVillage(Peer bob, out TileHandler forest)
    {
        // Free gives the neighbouring tile, or a rotated one if the other settler stands there.
        Vector2Int f = Free(1, 0);
        Flat((f, "Forest"));
        VillageController village = Found();
        forest = Manager.map.tiles[f.x, f.y];
        NextTurn(bob);
        return village;
    }

    // moves the own settler two tiles away by taps; returns where it stands
    internal static Vector2Int MoveTwo(Settler settler)
    {
        Vector2Int d = Free(2, 0);
        // The first tap selects the settler and the second tap orders the move.
        Tap(Pos(settler));
        Do("wait 1"); // the camera eases to the settler
        Tap(d);
        // Unity's Vector3 equality is approximate, so this waits until the settler has all but
        // reached the tile's world position.
        Until(() => settler.transform.position == Manager.ToVector3(d));
        return d;
    }

    // the tile (dx, dy) away from the tile, mirrored to stay on the map
    internal static Vector2Int Off(Vector2Int from, int dx, int dy)
    {
        Vector2Int size = Manager.map.size;
        // Keeps v + d if it lies within [0, max), otherwise mirrors to v - d. Example: with size.x
        // of 10, from.x of 9 and dx of 2, 11 is off the map, so the result is 7.
        System.Func<int, int, int, int> step = (v, d, max) => v + d >= 0 && v + d < max ? v + d : v - d;
        return new Vector2Int(step(from.x, dx, size.x), step(from.y, dy, size.y));
    }

    // the tile (dx, dy) from the own settler, turned by quarter turns until the other settler does not stand there
    internal static Vector2Int Free(int dx, int dy)
    {
        Vector2Int p = Pos(MySettler), other = Pos(Manager.players.Values.First(m => !m.isLocal).Units.Values.First());
        // The four offsets rotate (dx, dy) by quarter turns. Example: (2, 0) gives (2, 0), (0, 2),
        // (-2, 0) and (0, -2). The first one not held by the other player's first unit is chosen.
        return new[] { Off(p, dx, dy), Off(p, -dy, dx), Off(p, -dx, -dy), Off(p, dy, -dx) }.First(at => at != other);
    }

    // settles the own settler where it stands and waits for its village
    internal static VillageController Found()
    {
        // Tapping the own settler shows its Settle button.
        Tap(Pos(MySettler));
        Do("click Settle");
        // Waiting for mainTile as well as the controller ensures the village is fully set up
        // before it is returned.
        Until(() => Village != null && Village.mainTile != null);
        return Village;
    }

    /// <summary>
    /// Returns the first village among the local player's interactables, or null before any village
    /// is founded.
    /// </summary>
    internal static VillageController Village { get { return Me.manager.Interactables.OfType<VillageController>().FirstOrDefault(); } }

    // both players get ready, so the next turn starts
    internal static void NextTurn(Peer bob)
    {
        // The peer is ready first, so the click makes all players ready. The turn start then
        // clears the local flag, which ends the wait.
        bob.Send(ClientPackets.ReadyState, true);
        Do("click TurnButton");
        Until(() => !Me.manager.ready);
    }

    internal static string Text(Transform t, string name)
    {
        // Reads the TextMeshPro text on the transform that Under returns for this name.
        return Under(t, name).GetComponent<TextMeshProUGUI>().text;
    }

    internal static T Find<T>() where T : Component
    {
        // Reads the static non-public field behaviours of UnityEngine.Engine by reflection from
        // the assembly that holds Player.
        FieldInfo field = typeof(Player).Assembly.GetType("UnityEngine.Engine").GetField("behaviours", BindingFlags.Static | BindingFlags.NonPublic);
        // The predicate uses Unity's bool conversion, so destroyed behaviours are skipped and the
        // first live T is returned, or null if none.
        return ((IEnumerable<MonoBehaviour>)field.GetValue(null)).OfType<T>().FirstOrDefault(b => b);
    }

    [Fact]
    public void SettleFoundsAVillageInThePlayersColours()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            // The colour is set before settling, so the new village's borders should take it.
            Me.manager.color = new Color(1, 0, 0, 1);
            Settler settler = MySettler;
            Vector2Int p = Pos(settler);
            Tap(p);
            Assert.True(settler.SettleBtn.activeInHierarchy);
            Do("click Settle");
            TileHandler tile = Manager.map.tiles[p.x, p.y];
            Until(() => tile.tileInfo.name == "Village Ground");
            Assert.Equal(p, Pos(Village));
            // The settler object is destroyed by settling, so Unity equality reports it as null.
            Assert.True(settler == null);
            Assert.Empty(Me.manager.Units);
            Assert.Same(tile, Me.focus);
            List<UnityEngine.UI.Image> borders = Manager.map.worldCanvas.transform.Cast<Transform>()
                .Where(t => t.name.StartsWith("Village Border")).Select(t => t.GetComponent<UnityEngine.UI.Image>()).ToList();
            // Twelve border images are expected on the world canvas, each in the player's red.
            Assert.Equal(12, borders.Count);
            Assert.All(borders, b => Assert.Equal(new Color(1, 0, 0, 1), b.color));
            Packet gone = bob.Receive(ServerPackets.despawnUnit);
            // despawnUnit carries the owner's id and the unit id, which is 0 for the starting
            // settler.
            Assert.Equal((Client.instance.myId, 0), (gone.ReadInt(), gone.ReadInt()));
            Packet village = bob.Receive(ServerPackets.spawnVillage);
            // spawnVillage carries the owner's id and the tile coordinates.
            Assert.Equal((Client.instance.myId, p.x, p.y), (village.ReadInt(), village.ReadInt(), village.ReadInt()));
            Do("rightclick");
            NextTurn(bob);
            Assert.Equal(0, TurnTests.Highlights); // the settled settler is gone from the turn event
        }
    }

    [Fact]
    public void SettleOnAResourceAsksFirst()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Vector2Int p = Pos(MySettler);
            // A forest under the settler makes Settle ask for permission first.
            Flat((p, "Forest"));
            Tap(p);
            Do("click Settle");
            GameObject window = Me.UI.GetComponentInChildren<PermissionMenuHandler>().transform.GetChild(0).gameObject;
            Assert.True(window.activeSelf);
            Assert.Equal("This action will remove Forest from this tile", Text(window.transform, "Label"));
            Do("click Cancel");
            // The wait gives the window time to close before the test checks that nothing has
            // changed.
            Do("wait 0.5");
            Assert.False(window.activeSelf);
            Assert.Null(Village);
            Assert.Equal("Forest", Manager.map.tiles[p.x, p.y].tileInfo.name);
            Assert.True(MySettler != null);
            Do("click Settle");
            // Confirming with OK goes ahead, and the tile becomes Village Ground.
            Do("click OK");
            Until(() => Manager.map.tiles[p.x, p.y].tileInfo.name == "Village Ground");
            Assert.False(window.activeSelf);
            Assert.Equal(p, Pos(Village));
        }
    }

    [Fact]
    public void SettleIsHiddenWithoutMovesOrNearAVillage()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            Settler settler = MySettler;
            Vector2Int d = MoveTwo(settler);
            // The two-tile move has used the settler's moves, so Settle is hidden until the next
            // turn.
            Assert.False(settler.SettleBtn.activeSelf);
            NextTurn(bob);
            Assert.True(settler.SettleBtn.activeSelf);
            Vector2Int q = Off(d, 2, 0);
            // The peer founds a village two tiles beyond the settler.
            bob.Send(ClientPackets.SpawnVillage, q.x, q.y);
            // Waits for two interactables, which are the peer's settler and the new village.
            Until(() => Manager.players[bob.id].Interactables.Count == 2);
            Assert.False(Manager.players[bob.id].Interactables.OfType<VillageController>().Single().transform.GetChild(1).gameObject.activeSelf);
            NextTurn(bob);
            // Once a turn has passed with the peer's village nearby, Settle stays hidden.
            Assert.False(settler.SettleBtn.activeSelf);
        }
    }

    [Fact]
    public void TheVillagePanelShowsItsCountsAndBuildMenu()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            VillageController village = Found();
            Tap(Pos(village));
            Assert.Same(village, Me.focus);
            Assert.Equal(new[] { "1 Citizen", "1 Production Coin", "1 Coin per Turn" },
                village.General.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>().text));
            Assert.False(village.BuildMenu.gameObject.activeSelf);
            Do("click BuildBtn");
            Assert.True(village.BuildMenu.gameObject.activeSelf);
            // The build menu opens scaled below 1 and grows to full size within 0.2 s.
            Assert.True(village.BuildMenu.localScale.x < 1);
            Do("wait 0.2");
            Assert.Equal(Vector3.one, village.BuildMenu.localScale);
            UnitMenuItemHandler[] items = village.BuildMenu.GetChild(0).GetChild(0).Cast<Transform>()
                .Select(t => t.GetComponent<UnitMenuItemHandler>()).ToArray();
            // There is one menu item per unit prefab. The Settler item costs 2, so with only 1
            // production coin the item is disabled.
            Assert.Equal(Manager.unitPrefabs.Count, items.Length);
            UnitMenuItemHandler item = items[0];
            Assert.Equal(("Settler", "2", Manager.unitPrefabs[0].icon), (item.label.text, item.coinLabel.text, item.icon.sprite));
            Assert.False(item.GetComponent<UnityEngine.UI.Button>().interactable);
        }
    }

    [Fact]
    public void BuyingASettlerSpendsItsCostAndSpawnsItOnTheVillage()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            VillageController village = Found();
            Vector2Int p = Pos(village);
            // One turn brings the village to 2 coins, and buying the 2-coin settler leaves 0.
            NextTurn(bob);
            Tap(p);
            Do("click BuildBtn");
            Assert.Equal("", Do("click UnitMenuItem(Clone)"));
            Assert.Equal(0, village.productionCoins);
            Assert.False(village.BuildMenu.gameObject.activeSelf);
            // The starting settler had unit id 0, so the bought settler is expected under id 1.
            Until(() => Me.manager.Units.ContainsKey(1));
            Do("wait 0.1");
            Settler bought = Assert.IsType<Settler>(Me.manager.Units[1]);
            Assert.Equal(p, Pos(bought));
            Assert.False(bought.SettleBtn.activeSelf); // too near its village
            Packet spawn = bob.Receive(ServerPackets.spawnUnit);
            // spawnUnit carries the owner's id, the prefab index (0), the unit id (1) and the tile
            // coordinates.
            Assert.Equal((Client.instance.myId, 0, 1, p.x, p.y), (spawn.ReadInt(), spawn.ReadInt(), spawn.ReadInt(), spawn.ReadInt(), spawn.ReadInt()));
            LocalUnit second = Object.Instantiate(Manager.unitPrefabs[0], Manager.unitPrefabs[0].transform.parent);
            // The cloned prefab is appended at index 1, and BuyUnit is called directly without the
            // menu.
            Manager.unitPrefabs.Add(second);
            village.BuyUnit(second);
            spawn = bob.Receive(ServerPackets.spawnUnit);
            // The second int is now 1, which shows that the packet sends the bought prefab's
            // index.
            Assert.Equal((Client.instance.myId, 1), (spawn.ReadInt(), spawn.ReadInt())); // its own unit type
        }
    }
}
