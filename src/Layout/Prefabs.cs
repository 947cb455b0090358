/*
 * The prefabs and assets: units, village, players, the small effects and UI pieces, the tiles
 * and bioms, and the map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEditor.Events;

public static partial class Layout
{
    /// <summary>
    /// Builds the assets and the inactive prefabs that the scene builders wire into their managers.
    /// Small effects and UI pieces come first, then the player and unit prefabs. The village
    /// follows; its build menu and research tree reuse the item and arrow pieces. The map comes
    /// last and takes the village prefab. The static fields hold the results, and the scene
    /// builders read them. BuildPrefabs must therefore run before any scene is built, or those
    /// fields are still null when wired. The technology list is shared by the research nodes, the
    /// sawmill's requirement and the game scene.
    /// </summary>
    static List<Technology> technologies;
    static MapController mapPrefab;
    static GameObject localPlayer, networkPlayer, networkUnit, lobbyItem;
    static GameObject infoSign, tileFrame, resourceButton, coin;
    static Settler settler;

    static void BuildPrefabs()
    {
        // The sawmill reads technologies[0] and the research tree gets one node per entry, so this
        // list must not be empty; a technology's name is the key both sides use.
        technologies = new List<Technology> { new Technology { name = "Forestry", cost = 2 } };

        // A single stats asset made in memory. Only the settler prefab uses it.
        UnitStats stats = ScriptableObject.CreateInstance<UnitStats>();
        stats.name = "SettlerStats";
        stats.cost = 2;
        stats.movesPerTurn = 2;
        stats.viewDistance = 2;
        stats.fpt = 2;

        // effects and UI pieces
        GameObject cloud = Model(prefabs, "Cloud", Vector3.zero, new Vector3(1, 0.4f, 1), Color.white);
        // The cloud is never placed in a scene here; it is only handed to the local player as its
        // CloudPrefab.
        cloud.AddComponent<CloudController>();

        infoSign = Prefab("InfoSign");
        InfoSignHandler sign = infoSign.AddComponent<InfoSignHandler>();
        sign.verticalSpeed = 1;
        sign.verticalOffset = 0.1f;
        sign.rotationSpeed = 0.5f;
        // The icon is a child sprite renderer with no sprite set.
        Child(infoSign.transform, "Icon").AddComponent<SpriteRenderer>();

        // The box mesh spans y 0 to 1, so at scale 0.02 from y 0.2 the frame covers 0.2 to 0.22,
        // lying just on top of the tiles, whose top is at 0.2.
        tileFrame = Model(prefabs, "TileFrame", new Vector3(0, 0.2f, 0), new Vector3(1, 0.02f, 1), Color.yellow);

        resourceButton = Btn(prefabs, "ResourceButton", "Build").gameObject;
        // Btn already added the Text caption as child 0, so this Icon is child 1.
        Picture(resourceButton.transform, "Icon");

        coin = Prefab("Coin");
        CoinHandler coinHandler = coin.AddComponent<CoinHandler>();
        coinHandler.duration = 0.4f;
        coinHandler.axis = Vector3.up;
        coinHandler.rotationSpeed = 10;
        Model(coin.transform, "Model", Vector3.zero, new Vector3(0.3f, 0.05f, 0.3f), Color.yellow);

        GameObject highlight = Picture(prefabs, "Highlight").gameObject;
        // The sizes are in the units of the world canvas the map lays flat: a 1 by 1 square, a 1
        // by 0.05 strip and a 1 by 0.1 strip.
        highlight.GetComponent<RectTransform>().sizeDelta = new Vector2(1, 1);
        GameObject border = Picture(prefabs, "Border").gameObject;
        border.GetComponent<RectTransform>().sizeDelta = new Vector2(1, 0.05f);
        GameObject arrow = Picture(prefabs, "Arrow").gameObject;
        arrow.GetComponent<RectTransform>().sizeDelta = new Vector2(1, 0.1f);

        lobbyItem = Ui(prefabs, "PlayerLobbyItem");
        PlayerLobbyManager row = lobbyItem.AddComponent<PlayerLobbyManager>();
        // The lobby row's label and image are wired here, because the row is only ever
        // instantiated from this prefab.
        row.usernameLabel = Label(lobbyItem.transform, "Username");
        row.colorImage = Picture(lobbyItem.transform, "ColorImage");

        // an item of a village's build menu; only affordable units get an interactable button
        GameObject item = Ui(prefabs, "UnitMenuItem");
        item.AddComponent<Image>();
        item.AddComponent<Button>().interactable = false;
        UnitMenuItemHandler itemHandler = item.AddComponent<UnitMenuItemHandler>();
        itemHandler.icon = Picture(item.transform, "Icon");
        itemHandler.label = Label(item.transform, "Label");
        itemHandler.coinLabel = Label(item.transform, "Coins");

        // players
        localPlayer = Prefab("LocalPlayer");
        PlayerController controller = localPlayer.AddComponent<PlayerController>();
        controller.CloudPrefab = cloud;
        // The offset is (0.5, 0, 0.5), matching the half-tile offset the units and tiles use.
        Child(localPlayer.transform, "CloudParent", 0.5f, 0, 0.5f);
        controller.UI = CanvasUi(localPlayer.transform, "UI");
        GameObject ask = Ui(controller.UI.transform, "AskPermissionUI");
        PermissionMenuHandler permission = ask.AddComponent<PermissionMenuHandler>();
        GameObject window = Picture(ask.transform, "Window").gameObject;
        permission.label = Label(window.transform, "Label");
        // The persistent listener passes no argument; OK calls OnPermissionGiven on this same
        // handler.
        Btn(window.transform, "OK", "OK", permission.OnPermissionGiven);
        Btn(window.transform, "Cancel", "Cancel", window, false);
        // The window starts hidden, and Cancel only hides it again.
        window.SetActive(false);

        // This prefab is an empty object with no components.
        networkPlayer = Prefab("NetworkPlayer");

        // units stand at the tile's corner (x, 0, z); their collider and model sit on its centre
        GameObject unit = Prefab("Settler");
        settler = unit.AddComponent<Settler>();
        // The collider's centre is at (0.5, 0.4, 0.5) with height 0.8, so it spans y 0 to 0.8, the
        // same as the 0.8-tall model beside it.
        Collider(unit, new Vector3(0.5f, 0.4f, 0.5f), new Vector3(0.6f, 0.8f, 0.6f));
        Model(unit.transform, "Model", new Vector3(0.5f, 0, 0.5f), new Vector3(0.4f, 0.8f, 0.4f), Color.gray, Color.white);
        // The canvas sits at height 1.2, above the model's top at 0.8.
        GameObject unitUI = CanvasUi(unit.transform, "UI", 0.5f, 1.2f, 0.5f);
        Button settle = Btn(unitUI.transform, "Settle", "Settle");
        // The Settle button passes itself as the argument to the settler's OnAction.
        UnityEventTools.AddObjectPersistentListener<Button>(settle.onClick, settler.OnAction, settle);
        settler.UI = unitUI.transform;
        settler.icon = blank;
        settler.stats = stats;
        settler.SettleBtn = settle.gameObject;
        settler.cameraTarget = true;

        // the model comes from the unit prefab when it spawns
        networkUnit = Prefab("NetworkUnit");
        networkUnit.AddComponent<NetworkUnit>();
        // This uses the same collider as the settler, so a network unit is hit in the same volume
        // as a local one.
        Collider(networkUnit, new Vector3(0.5f, 0.4f, 0.5f), new Vector3(0.6f, 0.8f, 0.6f));

        // The village is built before the map because BuildMap stores its prefab in the Village
        // asset.
        GameObject village = BuildVillage(item, arrow);
        BuildMap(village, highlight, border);
    }

    // village: child 0 the model (its collider leads a tap to the village), child 1 the UI canvas
    static GameObject BuildVillage(GameObject item, GameObject arrow)
    {
        GameObject village = Prefab("Village");
        VillageController controller = village.AddComponent<VillageController>();
        controller.initialSize = 1;
        // The model is 0.7 by 0.6 by 0.7 and brown.
        GameObject model = Model(village.transform, "Model", Vector3.zero, new Vector3(0.7f, 0.6f, 0.7f), new Color(0.6f, 0.4f, 0.2f));
        // This collider is in the model's scaled space: its centre of 0.5 and size of 1 span local
        // y 0 to 1, which at scale 0.6 is y 0 to 0.6, exactly the box.
        Collider(model, new Vector3(0, 0.5f, 0), Vector3.one);

        // The canvas sits at height 1, above the village model's top at 0.6.
        Transform ui = CanvasUi(village.transform, "UI", 0, 1, 0).transform;
        controller.General = Ui(ui, "General").transform;
        // The General panel gets three labels, in this order: Citizens, Production and PerTurn.
        Label(controller.General, "Citizens");
        Label(controller.General, "Production");
        Label(controller.General, "PerTurn");

        GameObject build = Ui(ui, "BuildMenu");
        build.AddComponent<BuildMenuHandler>();
        Ui(Ui(build.transform, "Scroll").transform, "Content");
        // The build menu starts hidden; BuildBtn activates it through a SetActive(true) listener.
        build.SetActive(false);
        controller.BuildMenu = build.transform;
        controller.BuildBtn = Btn(ui, "BuildBtn", "Build", build, true).transform;
        controller.UnitMenuItemPrefab = item;

        // research nodes at ResearchUI/Tree/Nodes: the start node, then one per technology
        GameObject research = Ui(ui, "ResearchUI");
        ResearchMenu menu = research.AddComponent<ResearchMenu>();
        menu.arrowPrefab = arrow;
        menu.village = controller;
        Transform nodes = Ui(Ui(research.transform, "Tree").transform, "Nodes").transform;
        // The start node sits at x 0 with no predecessor; technology i sits at x 2 * (i + 1) after
        // it, so Forestry is at x 2.
        ResearchNodeHandler start = Node(nodes, "Start", 0, null);
        for (int i = 0; i < technologies.Count; i++)
            Node(nodes, technologies[i].name, 2 * (i + 1), start);
        // The research tree starts hidden until the Research button activates it.
        research.SetActive(false);
        Btn(ui, "Research", "Research", research, true);
        return village;
    }

    static ResearchNodeHandler Node(Transform parent, string name, float x, ResearchNodeHandler previous)
    {
        // The button's name and caption are both the technology name. Its children are Text (0)
        // and Cost (1).
        Button button = Btn(parent, name, name);
        button.transform.localPosition = new Vector3(x, 0, 0);
        ResearchNodeHandler node = button.gameObject.AddComponent<ResearchNodeHandler>();
        node.technologyName = name;
        // previous is never null; it is only empty for the start node.
        node.previous = new List<ResearchNodeHandler>();
        if (previous != null)
            node.previous.Add(previous);
        node.CostText = Label(button.transform, "Cost");
        return node;
    }

    static void BuildMap(GameObject villagePrefab, GameObject highlight, GameObject border)
    {
        // Grassland: grass, a forest that a sawmill may replace once Forestry is researched,
        // scattered mountains; the village ground is a modification so that it gets its biom
        Tile ground = NewTile("Village Ground", true, 0, new Color(0.5f, 0.45f, 0.3f));
        Tile sawmill = NewTile("Sawmill", true, 0, new Color(0.7f, 0.5f, 0.3f));
        // The sawmill is tied to the research tree by name, so renaming the technology keeps both
        // in step.
        sawmill.requiredTechnology = technologies[0].name;
        sawmill.productionCost = 2;
        sawmill.productionCoinsPerTurn = 2;
        // The saw is a child of the tile model, which is scaled 0.2 in y. Local y 1 is therefore
        // world 0.2, the tile top, and its height of 3 becomes 0.6, spanning y 0.2 to 0.8.
        Model(sawmill.tilePrefab.transform, "Saw", new Vector3(0, 1, 0), new Vector3(0.1f, 3, 0.6f), Color.gray).AddComponent<Rotate>().rpm = 30;
        // The forest lists the sawmill among its modifications.
        Tile forest = NewTile("Forest", true, 1, new Color(0.1f, 0.4f, 0.1f), sawmill);
        forest.IsRecource = true;
        forest.recourceIcon = blank;
        forest.productionCoinsPerTurn = 1;
        Tile grass = NewTile("Grass", true, 3, new Color(0.4f, 0.8f, 0.3f), ground);
        Tile mountain = NewTile("Mountain", false, 0, Color.gray);
        mountain.advanced = true;
        mountain.countPerHoundred = 5;
        mountain.distance = 3;

        // The Village asset pairs the village prefab with the ground tile laid under it.
        Village village = ScriptableObject.CreateInstance<Village>();
        village.name = "Village";
        village.prefab = villagePrefab;
        village.groundTile = ground;

        Biom grassland = ScriptableObject.CreateInstance<Biom>();
        grassland.name = "Grassland";
        grassland.mapGenerationTiles = new List<Tile> { grass, forest, mountain };
        grassland.village = village;
        grassland.count = 3;

        // Ocean: water with a beach where it meets other land, no village
        Tile water = NewTile("Water", false, 1, Color.blue);
        // Water's prefab gets a MovingSurface, and the map prefab gets a MovingSurfaceHandler.
        water.tilePrefab.AddComponent<MovingSurface>();
        Tile beach = NewTile("Beach", true, 0, new Color(0.9f, 0.85f, 0.5f));

        Biom ocean = ScriptableObject.CreateInstance<Biom>();
        ocean.name = "Ocean";
        ocean.mapGenerationTiles = new List<Tile> { water };
        ocean.borderTile = beach;
        ocean.count = 2;

        // the world canvas lies flat just above the tiles; tile centres are at (x + 0.5, z + 0.5)
        GameObject map = Prefab("Map");
        mapPrefab = map.AddComponent<MapController>();
        map.AddComponent<MovingSurfaceHandler>();
        // The canvas sits 0.01 above the tile tops at 0.2, inside the 0.2 to 0.22 tile frame, and
        // the 90 degree turn about x lays it flat.
        GameObject canvas = CanvasUi(map.transform, "WorldCanvas", 0, 0.21f, 0);
        canvas.transform.eulerAngles = new Vector3(90, 0, 0);
        mapPrefab.worldCanvas = canvas.GetComponent<Canvas>();
        mapPrefab.tilesParent = Child(map.transform, "Tiles", 0.5f, 0, 0.5f).transform;
        // The map is 12 by 10 tiles; the game camera centres on half of this.
        mapPrefab.size = new Vector2Int(12, 10);
        mapPrefab.Bioms = new Biom[] { grassland, ocean };
        // Set finds these fields by their exact private names. If a field is renamed, GetField
        // returns null and the SetValue call throws.
        Set(mapPrefab, "Highlight", highlight);
        Set(mapPrefab, "borderPrefab", border);
    }

    // a tile asset with a flat box model (top at 0.2, below the units' and villages' colliders)
    static Tile NewTile(string name, bool standable, int prop, Color color, params Tile[] modifications)
    {
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        tile.name = name;
        tile.standable = standable;
        tile.prop = prop;
        tile.requiredTechnology = "";
        // With no modifications passed, params gives an empty array, never null.
        tile.modifications = modifications;
        // The model is a 1 by 0.2 by 1 box under the prefab root, so every tile's top is at y 0.2.
        tile.tilePrefab = Model(prefabs, name, Vector3.zero, new Vector3(1, 0.2f, 1), color);
        return tile;
    }
}
