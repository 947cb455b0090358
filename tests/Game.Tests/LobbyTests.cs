/*
 * Exercises the main menu and the lobby through the console-driven Game harness. Each test builds
 * a fresh Game, with the server on a free port and the main menu loaded, acts with Do commands,
 * and waits with Until for state that arrives over the network. A Peer acts as a second client
 * speaking the protocol directly. Through it a test checks both how Bob shows up in the local
 * lobby rows and which packets the server passes on to him about this client.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class LobbyTests
{
    /// <summary>
    /// The local client's id as the server assigned it; it is only meaningful once the client has
    /// connected.
    /// </summary>
    private static int MyId { get { return Client.instance.myId; } }

    [Fact]
    public void JoinServerOpensItsMenuAndBackOrCancelReturns()
    {
        using (new Game())
        {
            MainMenuManager menu = MainMenuManager.instance;
            // Both ways out of the Join Server menu are checked in one world, so each must restore
            // the main menu for the next pass to start from it.
            foreach (string back in new[] { "click Back", "key Cancel" })
            {
                Do("click Join Server");
                Assert.False(menu.MainMenu.activeSelf);
                Assert.True(menu.JoinServerMenu.activeSelf);
                Do(back);
                Assert.True(menu.MainMenu.activeSelf);
                Assert.False(menu.JoinServerMenu.activeSelf);
            }
        }
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        using (new Game())
        {
            Do("click Exit");
            // The Exit click must set the console player's quit flag.
            Assert.True(Player.quit);
        }
    }

    [Fact]
    public void JoinOpensTheLobbyWithTheOwnRow()
    {
        using (Game game = new Game())
        {
            game.Join("Alice");
            // Assert.Single both proves exactly one row exists after joining and returns it for
            // the checks on its label and parent.
            PlayerLobbyManager row = Assert.Single(Lobby.players).Value;
            Assert.Equal("Alice", row.usernameLabel.text);
            Assert.Same(Lobby.PlayerList, row.transform.parent);
        }
    }

    [Fact]
    public void JoinWithoutServerIsLoggedAndTheLobbyStaysOpen()
    {
        using (new Game())
        {
            // A listener on port 0 gets a free loopback port from the OS. Stopping it at once
            // leaves that port with nothing listening, and the client is pointed there so that
            // connecting fails.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            Layout.port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            // Console output is captured so the test can wait for the failure message. The finally
            // block restores the writer even when Until fails its assertion.
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                Do("click Join Server");
                Do("click Join");
                Until(() => log.ToString().Contains("could not connect"));
                // Half a second more runs frames after the failure, so any late exception reaches
                // the log before it is checked.
                Do("wait 0.5");
            }
            finally
            {
                Console.SetOut(console);
            }
            // A failed join still leaves the lobby instance present but without any row.
            Assert.True(Lobby != null);
            Assert.Empty(Lobby.players);
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }

    [Fact]
    public void AnotherPlayersRowComesAndGoes()
    {
        using (Game game = new Game())
        {
            game.Join("Alice");
            Peer bob = new Peer(game.port, "Bob");
            Until(() => Lobby.players.Count == 2);
            Assert.Equal("Bob", Lobby.players[bob.id].usernameLabel.text);
            // Bob must have been told about Alice through playerJoined, carrying her id and then
            // her name.
            Packet alice = bob.Receive(ServerPackets.playerJoined);
            Assert.Equal((MyId, "Alice"), (alice.ReadInt(), alice.ReadString()));
            // Closing Bob's socket must remove both his dictionary entry and his row object under
            // PlayerList.
            bob.Dispose();
            Until(() => Lobby.players.Count == 1 && Lobby.PlayerList.childCount == 1);
            Assert.True(Lobby.players.ContainsKey(MyId));
        }
    }

    [Fact]
    public void ColourChangesReachTheRows()
    {
        using (Game game = new Game())
        using (Peer bob = new Peer(game.port, "Bob"))
        {
            Color red = new Color(1, 0, 0), green = new Color(0, 1, 0);
            // Bob picks red before Alice joins, so her lobby must show the colour the server
            // already held for him.
            bob.Send(ClientPackets.SendColor, red);
            game.Join("Alice");
            Until(() => Lobby.players.Count == 2);
            Assert.Equal(red, Lobby.players[bob.id].colorImage.color);
            Image mine = Lobby.players[MyId].colorImage;
            Color before = mine.color;
            // The click must change the own row's colour at once, and the server must relay that
            // same colour to Bob with Alice's id.
            Do("click Color");
            Assert.NotEqual(before, mine.color);
            Packet sent = bob.Receive(ServerPackets.playerColor);
            Assert.Equal((MyId, mine.color), (sent.ReadInt(), sent.ReadColor()));
            bob.Send(ClientPackets.SendColor, green);
            // Bob's later change arrives over the network, hence Until instead of an immediate
            // assertion.
            Until(() => Lobby.players[bob.id].colorImage.color.Equals(green));
        }
    }

    [Fact]
    public void ReadyMarksTheRowAndButtonAndASecondClickTurnsItBack()
    {
        using (Game game = new Game())
        using (Peer bob = new Peer(game.port, "Bob"))
        {
            // Bob is ready before Alice joins, so the first Until also checks that the ready state
            // is delivered on joining.
            bob.Send(ClientPackets.ReadyState, true);
            game.Join("Alice");
            Until(() => Lobby.players.Count == 2 && Lobby.players[bob.id].Ready);
            Image image = Lobby.ReadyButton.GetComponent<Image>();
            TextMeshProUGUI text = Lobby.ReadyButton.GetComponentInChildren<TextMeshProUGUI>();
            Color start = image.color;
            // start is the button's unready colour, and it must differ from ReadyColor or the
            // toggle would be invisible.
            Assert.NotEqual(start, Lobby.ReadyColor);
            // Click toggles Alice's ready state. It then checks that her row flag, the button
            // image and the label colour agree, and that Bob receives readyState with her id and
            // new flag.
            void Click(bool ready)
            {
                Do("click Ready");
                Color want = ready ? Lobby.ReadyColor : start;
                Assert.Equal((ready, want, want), (Lobby.players[MyId].Ready, image.color, text.color));
                Packet sent = bob.Receive(ServerPackets.readyState);
                Assert.Equal((MyId, ready), (sent.ReadInt(), sent.ReadBool()));
            }
            Click(true);
            // Bob's unready message must change only his row, so Alice's button keeps ReadyColor.
            bob.Send(ClientPackets.ReadyState, false);
            Until(() => !Lobby.players[bob.id].Ready);
            Assert.Equal(Lobby.ReadyColor, image.color);
            Click(false);
        }
    }
}
