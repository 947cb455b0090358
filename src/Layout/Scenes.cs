/*
 * The scene builders: the main menu, the lobby and the game scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEditor.Events;

public static partial class Layout
{
    /// <summary>
    /// Builds the three scenes that Register hands to Player.AddScene. Each builder creates its
    /// scene's root objects and an EventSystem for input, and wires them to what BuildPrefabs
    /// stored in the static fields. The main menu's two input fields are read in the lobby by
    /// Client.Start. The game scene builds its own copy of the map prefab.
    /// </summary>
    static void MainMenu()
    {
        GameObject canvas = CanvasUi(null, "Canvas");
        MainMenuManager manager = canvas.AddComponent<MainMenuManager>();

        manager.MainMenu = Ui(canvas.transform, "MainMenu");
        Btn(manager.MainMenu.transform, "Join Server", "Join Server", manager.OpenJoinServerMenu);
        Btn(manager.MainMenu.transform, "Exit", "Exit", manager.Exit);

        manager.JoinServerMenu = Ui(canvas.transform, "JoinServerMenu");
        Transform join = manager.JoinServerMenu.transform;
        // The address field's default is the local machine.
        manager.ipAdress = Field(join, "ipAdress", "127.0.0.1");
        manager.username = Field(join, "username", "");
        Btn(join, "Join", "Join", manager.JoinServer);
        Btn(join, "Back", "Back", manager.OpenMainMenu);
        manager.JoinServerMenu.SetActive(false);

        Events();
    }

    static void Lobby()
    {
        // Client.Awake marks this object DontDestroyOnLoad, so it outlives the lobby. A second
        // Client, made when the lobby loads again, destroys itself while the first still exists.
        Child(null, "Client").AddComponent<Client>().port = port;

        GameObject ui = CanvasUi(null, "LobbyUI");
        ServerLobbyManager lobby = ui.AddComponent<ServerLobbyManager>();
        lobby.PlayerList = Ui(ui.transform, "PlayerList").transform;
        lobby.PlayerLobbyItemPrefab = lobbyItem;
        lobby.MapPrefab = mapPrefab;
        Btn(ui.transform, "Color", "Color", lobby.NewRandomColor);
        lobby.ReadyButton = Btn(ui.transform, "Ready", "Ready", lobby.ReadyButtonClicked).gameObject;

        Events();
    }

    static void GameScene()
    {
        GameManager manager = Child(null, "GameManager").AddComponent<GameManager>();
        // The copy is made without a parent, so unlike the prefab under the inactive root it is
        // active and wakes.
        MapController map = Object.Instantiate(mapPrefab);
        map.name = "Map";
        manager.map = map;
        manager.LocalPlayerPrefab = localPlayer;
        manager.NetworkPlayerPrefab = networkPlayer;
        Set(manager, "networkUnit", networkUnit);
        Set(manager, "prefabs", new List<LocalUnit> { settler });
        // The game gets its own copy of the technology list, not the layout's shared one.
        Set(manager, "_technologies", new List<Technology>(technologies));
        manager.InfoSign = infoSign;
        manager.TileFrame = tileFrame;
        manager.ButtonPrefab = resourceButton;
        manager.CoinPrefab = coin;

        // looking down at the map's middle, tilted so that panning forward moves it over the ground
        GameObject camera = Child(null, "Main Camera", map.size.x / 2f, 10, map.size.y / 2f);
        camera.tag = "MainCamera";
        camera.transform.eulerAngles = new Vector3(60, 0, 0);
        camera.AddComponent<Camera>();
        CameraHandler handler = camera.AddComponent<CameraHandler>();
        handler.minZoom = 5;
        handler.maxZoom = 15;

        GameObject post = Child(null, "PostProcess");
        Volume volume = post.AddComponent<Volume>();
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        // The volume's in-memory profile holds a depth of field override.
        volume.profile.Add<DepthOfField>();
        post.AddComponent<PostProcessHandler>();

        Events();

        GameObject ui = CanvasUi(null, "GlobalUI");
        GlobalUIHandler global = ui.AddComponent<GlobalUIHandler>();
        manager.GlobalUI = global;
        Set(global, "turnInfo", Label(ui.transform, "TurnInfo"));

        Button turn = Btn(ui.transform, "TurnButton", "Next Turn", manager.NextTurnButtonClicked);
        TweanHandler tween = turn.gameObject.AddComponent<TweanHandler>();
        // The button holds two persistent listeners: one ends the turn, the other scales the
        // button with 0.95.
        UnityEventTools.AddFloatPersistentListener(turn.onClick, tween.ScaleInOut, 0.95f);
        global.TurnButton = turn.gameObject;

        // the buttons for building on a resource go into its child 0
        global.RecourceUI = Ui(ui.transform, "RecourceUI");
        Ui(global.RecourceUI.transform, "Buttons");
        global.RecourceUI.SetActive(false);

        global.pauseMenu = Ui(ui.transform, "PauseMenu");
        Btn(global.pauseMenu.transform, "Continue", "Continue", global.Continue);
        Btn(global.pauseMenu.transform, "Exit", "Exit", global.Exit);
        // The pause menu starts hidden.
        global.pauseMenu.SetActive(false);
    }
}
