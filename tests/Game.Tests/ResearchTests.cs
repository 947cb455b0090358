/*
 * Tests spending a village's production coins on research and on resource buildings, through the
 * village's research menu and the permission dialog that confirms each cost. The static import of
 * VillageTests supplies the setup steps used here: a flat map, a founded village and the next
 * turn. Window is the first child of the player's PermissionMenuHandler, and its activeSelf tells
 * whether the dialog is open.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static VillageTests;

public class ResearchTests
{
    static GameObject Window { get { return Me.UI.GetComponentInChildren<PermissionMenuHandler>().transform.GetChild(0).gameObject; } }

    static Technology Forestry { get { return Technology.ByName("Forestry"); } }

    [Fact]
    public void ResearchSpendsTheVillagesCoins()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            VillageController village = Found();
            // Only after a turn does the village have coins. Start must then be disabled while the
            // Forestry node is open, marked with an arrow and priced at 2.
            NextTurn(bob);
            Tap(Pos(village));
            Do("click Research");
            Transform menu = Under(village.transform, "ResearchUI").transform;
            Assert.True(menu.gameObject.activeSelf);
            Button start = Under(menu, "Start").GetComponent<Button>(), node = Under(menu, "Forestry").GetComponent<Button>();
            Assert.False(start.interactable);
            Assert.True(node.interactable);
            Assert.NotNull(Under(node.transform, "Arrow(Clone)"));
            Assert.Equal("2", Text(node.transform, "Cost"));
            Do("click Forestry");
            Assert.Equal("Research Forestry for 2 Production Coins?", Text(Window.transform, "Label"));
            // Confirming researches Forestry, leaves the village at 0 coins and recolours the
            // node.
            Do("click OK");
            Assert.True(Me.IsResearched(Forestry));
            Assert.Equal(0, village.productionCoins);
            Assert.Equal(new Color(68 / 255f, 198 / 255f, 176 / 255f), node.colors.normalColor);
            Do("key Cancel");
            Assert.False(menu.gameObject.activeSelf);
            // Destroying the menu and running a frame must take every node off GameManager's
            // private OnResearch event. The cast to Object uses Unity's overloaded ==, under which
            // a destroyed object equals null.
            Object.Destroy(menu.gameObject);
            Player.Frame();
            Assert.DoesNotContain(Handlers("OnResearch"), t => (Object)t == null); // the nodes left the event
        }
    }

    [Fact]
    public void BuildingOnAResourceSwitchesTheTileOnceTheCoinsArrive()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            VillageController village = ForestVillage(bob, out TileHandler forest);
            Vector2Int f = Pos(forest);
            // Research is started directly, not through the menu; NextTurn then allows the build.
            Me.Research(Forestry, village);
            NextTurn(bob);
            Assert.NotNull(forest.InfoSign);
            Tap(f);
            Assert.NotNull(Under(forest.transform, "TileFrame(Clone)"));
            Do("click ResourceButton(Clone)");
            Assert.Equal("Build Sawmill for 2 Production Coins?", Text(Window.transform, "Label"));
            Do("click OK");
            // The 2-coin Sawmill leaves 1 coin.
            Assert.Equal(1, village.productionCoins);
            // The switch is delayed: after 0.3 s the tile is still Forest with a coin animation
            // child, and it turns into Sawmill only later.
            Do("wait 0.3");
            Assert.Equal("Forest", forest.tileInfo.name);
            Assert.NotNull(forest.GetComponentInChildren<CoinHandler>());
            Until(() => forest.tileInfo.name == "Sawmill");
            Packet tile = bob.Receive(ServerPackets.switchTile);
            // Bob receives switchTile with Alice's id, the tile, 0 and the new tile id.
            Assert.Equal((Client.instance.myId, f.x, f.y, 0, forest.tileInfo.id), (tile.ReadInt(), tile.ReadInt(), tile.ReadInt(), tile.ReadInt(), tile.ReadInt()));
        }
    }

    [Fact]
    public void AResourceIsAffordableOnlyResearchedAndWithTheCoins()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            VillageController village = ForestVillage(bob, out TileHandler forest);
            Vector2Int f = Pos(forest);
            Tap(f);
            Assert.Equal(3, village.productionCoins);
            // Having coins alone is not enough. Researching alone leaves it unaffordable with no
            // info sign. After NextTurn it becomes affordable, and the sign and resource UI
            // appear.
            Assert.False(forest.IsAffordable());
            Assert.False(Manager.GlobalUI.RecourceUI.activeSelf);
            Me.Research(Forestry, village);
            Assert.False(forest.IsAffordable());
            Assert.Null(forest.InfoSign);
            Assert.False(Manager.GlobalUI.RecourceUI.activeSelf);
            NextTurn(bob);
            Assert.True(forest.IsAffordable());
            Assert.NotNull(forest.InfoSign);
            Assert.True(Manager.GlobalUI.RecourceUI.activeSelf);
        }
    }

    [Fact]
    public void ThePermissionDialogRunsItsActionOnlyOnOk()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            int runs = 0;
            // The action passed in runs only on OK. Cancel closes the dialog without calling it,
            // so runs goes from 0 to 1 only on the second opening.
            Me.OpenPermissionMenu("Sure?", () => runs++);
            Assert.True(Window.activeSelf);
            Assert.Equal("Sure?", Text(Window.transform, "Label"));
            Do("click Cancel");
            Assert.False(Window.activeSelf);
            Assert.Equal(0, runs);
            Me.OpenPermissionMenu("Sure?", () => runs++);
            Do("click OK");
            Assert.False(Window.activeSelf);
            Assert.Equal(1, runs);
        }
    }
}
