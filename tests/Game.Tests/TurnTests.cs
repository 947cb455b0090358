/*
 * Drives the turn cycle through the client's UI and a second peer, then checks both the local
 * state and the packets the peer receives. The three tests cover toggling the ready flag with the
 * turn button, starting the next turn once every player is ready, and paying a village's
 * production when a turn starts. Each test opens a Game and starts it to get the remote peer, and
 * the using blocks dispose both. The map, settler and turn helpers come from VillageTests.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static VillageTests;

public class TurnTests
{
    /// <summary>
    /// The tests compare this Image colour with Lobby.ReadyColor and Lobby.UnreadyColor to read the
    /// ready state the button shows.
    /// </summary>
    static Color TurnColor { get { return Manager.GlobalUI.TurnButton.GetComponent<Image>().color; } }

    /// <summary>
    /// Counts direct children of the world canvas named as instantiated copies of the highlight
    /// prefab. VillageTests also uses this count.
    /// </summary>
    internal static int Highlights { get { return Manager.map.worldCanvas.transform.Cast<Transform>().Count(t => t.name == "Highlight(Clone)"); } }

    [Fact]
    public void TheTurnButtonTogglesTheReadyFlag()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            // A readyState packet is already queued before the first click, so it is consumed here
            // and the next Receive gets the packet the click sends.
            bob.Receive(ServerPackets.readyState); // Alice's from the lobby
            Do("click TurnButton");
            Assert.True(Me.manager.ready);
            Assert.Equal(Lobby.ReadyColor, TurnColor);
            Packet ready = bob.Receive(ServerPackets.readyState);
            // The packet carries the sender's id first and then the flag, so the fields are read
            // in that order.
            Assert.Equal((Client.instance.myId, true), (ready.ReadInt(), ready.ReadBool()));
            Do("click TurnButton");
            Assert.False(Me.manager.ready);
            Assert.Equal(Lobby.UnreadyColor, TurnColor);
            ready = bob.Receive(ServerPackets.readyState);
            Assert.Equal((Client.instance.myId, false), (ready.ReadInt(), ready.ReadBool()));
            bob.Send(ClientPackets.ReadyState, true);
            // Waits until the peer's ready flag has reached the local players table.
            Until(() => Manager.players[bob.id].ready);
        }
    }

    [Fact]
    public void WhenAllAreReadyTheNextTurnStarts()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            Settler settler = MySettler;
            // The move is made before the turn ends, and at that point the map shows no
            // highlights.
            MoveTwo(settler);
            Assert.Equal(0, Highlights);
            NextTurn(bob);
            Assert.Equal("Turn 1 / 30", Text(Manager.GlobalUI.transform, "TurnInfo"));
            Assert.Equal(0, settler.moves);
            Assert.True(Highlights > 0);
            // Starting a turn clears every player's ready flag, and the button returns to the
            // unready colour.
            Assert.All(Manager.players.Values, p => Assert.False(p.ready));
            Assert.Equal(Lobby.UnreadyColor, TurnColor);
        }
    }

    [Fact]
    public void ANewTurnAddsTheVillagesProduction()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            // The forest beside the village gives it 3 production coins after the one turn that
            // ForestVillage plays.
            VillageController village = ForestVillage(bob, out TileHandler forest);
            Assert.Equal(3, village.productionCoins);
            Assert.Equal("3 Production Coins", village.General.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>().text);
            CoinHandler coin = forest.GetComponentInChildren<CoinHandler>();
            // The coin starts on the forest tile and flies to the village's main tile.
            Assert.Equal(Pos(village.mainTile), Manager.ToVector2Int(coin.targetPos));
            Do("wait 0.2");
            // Partway through its flight the coin is raised above the ground and turned.
            Assert.True(coin.transform.position.y > 0.1f && coin.transform.eulerAngles.y != 0);
            Do("wait 0.25");
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this checks that the coin destroyed itself on arrival.
            Assert.True(coin == null);
            Assert.Null(forest.GetComponentInChildren<CoinHandler>());
        }
    }
}
