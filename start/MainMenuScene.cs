/*
 * Builds the main-menu scene and the two UI prefabs that LobbyManager uses, all in code. Register
 * hands the builders to Engine. Build creates the networked managers, the carry-over HUD and five
 * menu panels, then gives each component the objects it needs, mostly by field name. Add, Button
 * and Dropdown place every UI object at absolute screen pixels, so a child given its parent's
 * coordinates lands centred on it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The scene "Main Menu": the network manager, the lobby's managers, the carry-over HUD and the main menu with its
// panels. Also the game-list button prefab and the hosted lobby prefab that LobbyManager instantiates.
public static class MainMenuScene
{
    /// <summary>
    /// "Main Menu" is the scene name that Program passes to Engine.Run, and the two prefab paths
    /// are the ones Build later passes to Resources.Load.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("Main Menu", Build);
        Engine.RegisterPrefab("UI/Game Button", BuildGameButton);
        Engine.RegisterPrefab("UI/Hosted Lobby", BuildHostedLobby);
    }

    static void Build()
    {
        var networkManager = new GameObject("NetworkManager");
        // PlayerPrefab.Register registers "Player", and Program.Boot calls it before Engine.Run;
        // the as-cast yields null rather than throwing if the loaded object is not a GameObject.
        networkManager.AddComponent<NetworkManager>().PlayerPrefab = Resources.Load("Player") as GameObject;
        networkManager.AddComponent<UnityTransport>();

        var gameOpen = new GameObject("Game Open", typeof(NetworkObject)).AddComponent<GameOpen>();
        // Each flag must match a whole argument exactly; both can be set at once.
        gameOpen.isMasterServer = Program.Args.Contains("-server");
        gameOpen.isGameServer = Program.Args.Contains("-game");
        new GameObject("Lobby Multiplayer Manager", typeof(NetworkObject)).AddComponent<LobbyMultiplayerManager>();
        new GameObject("Rpcs", typeof(NetworkObject)).AddComponent<Rpcs>();
        var lobbyManager = new GameObject("Lobby Manager", typeof(NetworkObject)).AddComponent<LobbyManager>();

        new GameObject("XML Game Queue").AddComponent<XMLGameQueue>();
        new GameObject("XML Player Data").AddComponent<XMLPlayerData>();
        new GameObject("Game Start Data").AddComponent<GameStartData>();
        new GameObject("Send Client To Game").AddComponent<SendClientToGame>();

        // The carry-over HUD, top left.
        var carryOver = new GameObject("Carry Over HUD", typeof(RectTransform), typeof(Canvas)).AddComponent<UI_CarryOverHUD>();
        Wire.Set(carryOver, "versionExtra", "Stand-in");
        // The two arrays are paired by index, so a new text needs an entry in both at the same
        // place. Rows step down 30 from y = 1050 and are 28 tall: i = 4 puts the RPC ping text at
        // 930, two pixels clear of the row above.
        string[] carryOverTexts = { "versionT", "fpsT", "serverFPST", "pingT", "rpcPingT" };
        string[] carryOverNames = { "Version Text", "FPS Text", "Server FPS Text", "Ping Text", "RPC Ping Text" };
        for (int i = 0; i < carryOverTexts.Length; i++)
            Wire.Set(carryOver, carryOverTexts[i], Add<TextMeshProUGUI>(carryOverNames[i], carryOver.transform, 220, 1050 - i * 30, 380, 28));

        new GameObject("EventSystem").AddComponent<EventSystem>();

        var canvas = new GameObject("Main Menu", typeof(RectTransform), typeof(NetworkObject));
        // With sorting order −1 this canvas draws before, and so under, the carry-over HUD canvas,
        // which keeps the default order 0.
        canvas.AddComponent<Canvas>().sortingOrder = -1;
        var mainMenu = canvas.AddComponent<UI_MainMenu>();

        // Every panel except the lobby is 800 by 500 at the screen centre, so they all overlap;
        // only the disclaimer panel is left active.
        var disclaimer = Add<RectTransform>("Disclaimer Panel", canvas.transform, 960, 540, 800, 500);
        Add<TextMeshProUGUI>("Disclaimer Text", disclaimer, 960, 700, 780, 100).text = "Disclaimer: this game is a work in progress.";
        Button("Disclaimer Button", disclaimer, 960, 540, "Continue", mainMenu.DisclaimerButton);
        Button("Local Game Button", disclaimer, 960, 460, "Local Game", mainMenu.CreateLocalGame);
        Button("Exit Button", disclaimer, 960, 380, "Exit", mainMenu.ExitGame);

        var connection = Add<RectTransform>("Connection Panel", canvas.transform, 960, 540, 800, 500);
        var connectionTimeout = Add<TextMeshProUGUI>("Connection Timeout Text", connection, 960, 540, 780, 60);
        connection.gameObject.SetActive(false);

        var register = Add<RectTransform>("Register Panel", canvas.transform, 960, 540, 800, 500);
        var playerNameInput = Add<TMP_InputField>("Player Name", register, 960, 620, 400, 60);
        // The listener drops the new text, so TextChanged receives nothing; the field itself goes
        // to the menu below as playerNameInput.
        playerNameInput.onValueChanged.AddListener(text => mainMenu.TextChanged());
        var status = Add<TextMeshProUGUI>("Status Text", register, 960, 540, 780, 60);
        var registerButton = Button("Register Button", register, 960, 460, "Register", mainMenu.RegsiterPlayer);
        registerButton.interactable = false;
        register.gameObject.SetActive(false);

        var disconnected = Add<RectTransform>("Disconnected Panel", canvas.transform, 960, 540, 800, 500);
        Add<TextMeshProUGUI>("Disconnected Text", disconnected, 960, 620, 780, 60).text = "Disconnected from Master Server.";
        Button("Retry Button", disconnected, 960, 540, "Retry", mainMenu.RetryConnection);
        disconnected.gameObject.SetActive(false);

        var lobby = Add<RectTransform>("Lobby Panel", canvas.transform, 960, 540, 1600, 800);
        var gamesPanel = Add<HorizontalLayoutGroup>("Games Panel", lobby, 960, 750, 1500, 60);
        // LobbyManager.Start adds the Create Game Button's listener itself.
        lobbyManager.createGameButton = Button("Create Game Button", lobby, 960, 400, "Create Game", null);
        lobby.gameObject.SetActive(false);

        // disconnectedPanel and lobbyPanel are assigned directly, while every other reference is
        // named by a string that the compiler does not check, so renaming one of those fields is
        // not caught when building.
        Wire.Set(mainMenu, "disclaimerPanel", disclaimer.gameObject);
        Wire.Set(mainMenu, "connectionPanel", connection.gameObject);
        Wire.Set(mainMenu, "registerPanel", register.gameObject);
        mainMenu.disconnectedPanel = disconnected.gameObject;
        mainMenu.lobbyPanel = lobby.gameObject;
        Wire.Set(mainMenu, "connectionTimeoutT", connectionTimeout);
        Wire.Set(mainMenu, "statusT", status);
        Wire.Set(mainMenu, "playerNameInput", playerNameInput);
        Wire.Set(mainMenu, "registerButton", registerButton);

        Wire.Set(lobbyManager, "gamesPanel", gamesPanel.gameObject);
        Wire.Set(lobbyManager, "buttonPrefab", Resources.Load("UI/Game Button") as GameObject);
        Wire.Set(lobbyManager, "hostedLobbyPrefab", Resources.Load("UI/Hosted Lobby") as GameObject);
    }

    static GameObject BuildGameButton()
    {
        return Button("Game Button", null, 0, 0, "", null).gameObject;
    }

    // The lobby of one game: eight player slots, the map, the start and leave buttons and the chat.
    static GameObject BuildHostedLobby()
    {
        var root = new GameObject("Hosted Lobby");
        root.AddComponent<NetworkObject>();
        var lobby = root.AddComponent<GameLobby>();
        var canvas = new GameObject("Lobby Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.transform.SetParent(root.transform, false);

        string[] colors = { "Red", "Blue", "Cyan", "Green", "Yellow", "Orange", "Purple", "Pink", "Brown" };
        for (int i = 0; i < 8; i++)
        {
            string player = "Player " + (i + 1);
            // Slot 1 sits at y = 850 and slot 8 at 850 − 7 × 70 = 360; rows are 60 tall, which
            // leaves 10 pixels between them.
            float y = 850 - i * 70;
            // The slot spans x 150 to 1250, and its dropdowns, 250 wide at 300, 570, 840 and 1110,
            // span 175 to 1235 inside it; Add sets world positions, so parenting does not shift
            // them.
            var slot = Add<PlayerSlot>(player, canvas.transform, 700, y, 1100, 60);
            // The slot gets the lobby back, and the lobby gets the slot twice: as field player1 to
            // player8 and in slots, both in the same order.
            Wire.Set(slot, "gameLobby", lobby);
            slot.playerSlot = Dropdown(player + " Slot", slot.transform, 300, y, slot, "Open", "Closed");
            slot.playerFaction = Dropdown(player + " Faction", slot.transform, 570, y, slot, "Allies");
            slot.playerColor = Dropdown(player + " Color", slot.transform, 840, y, slot, colors);
            slot.playerTeam = Dropdown(player + " Team", slot.transform, 1110, y, slot, "1", "2", "3", "4");
            Wire.Set(lobby, "player" + (i + 1), slot);
            lobby.slots.Add(slot);
        }

        // The map dropdown is created with no options, and maps is handed over separately;
        // ChangeMap is called with the index dropped.
        var map = Add<Image>("Map Dropdown", canvas.transform, 1600, 850, 400, 50).gameObject.AddComponent<TMP_Dropdown>();
        map.onValueChanged.AddListener(value => lobby.ChangeMap());
        Wire.Set(lobby, "mapSelection", map);
        Wire.Set(lobby, "maps", new List<string> { "Infinity Isle (2)" });
        Wire.Set(lobby, "mapPreview", Add<Image>("Map Preview", canvas.transform, 1600, 650, 400, 300));
        var startGame = Button("Start Game Button", canvas.transform, 1600, 300, "Start Game", lobby.StartGame);
        startGame.interactable = false;
        Wire.Set(lobby, "startGameButton", startGame);
        Button("Leave Game Button", canvas.transform, 1600, 200, "Leave Game", lobby.LeaveGame);
        Wire.Set(lobby, "gameNameHeader", Add<TextMeshProUGUI>("Game Name Header", canvas.transform, 960, 1000, 800, 60));
        Wire.Set(lobby, "chatInput", Add<TMP_InputField>("Chat Input", canvas.transform, 600, 100, 1000, 50));
        Wire.Set(lobby, "chatContent", Add<RectTransform>("Chat Content", canvas.transform, 600, 230, 1000, 180).gameObject);
        return root;
    }

    // A UI object with a component T, its rect centred at screen pixel (x, y).
    static T Add<T>(string name, Transform parent, float x, float y, float width, float height) where T : Component
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        // This is set after SetParent(parent, false), so x and y are world coordinates whatever
        // the parent; a label given its button's x and y lands exactly on it.
        rect.position = new Vector3(x, y, 0);
        rect.sizeDelta = new Vector2(width, height);
        return rect.gameObject.AddComponent<T>();
    }

    /// <summary>
    /// The button is always 240 by 50, and its label is a child of the same size and place; a null
    /// action leaves onClick empty.
    /// </summary>
    static Button Button(string name, Transform parent, float x, float y, string label, UnityAction action)
    {
        var button = Add<Image>(name, parent, x, y, 240, 50).gameObject.AddComponent<Button>();
        Add<TextMeshProUGUI>("Text", button.transform, x, y, 240, 50).text = label;
        if (action != null) button.onClick.AddListener(action);
        return button;
    }

    // A slot dropdown; the slot's owner enables it once the slot is theirs.
    static TMP_Dropdown Dropdown(string name, Transform parent, float x, float y, PlayerSlot slot, params string[] options)
    {
        var dropdown = Add<Image>(name, parent, x, y, 250, 50).gameObject.AddComponent<TMP_Dropdown>();
        foreach (string option in options)
            dropdown.options.Add(new TMP_Dropdown.OptionData { text = option });
        dropdown.RefreshShownValue();
        dropdown.interactable = false;
        // All four dropdowns of a slot call the same SlotIndexChanged with the value dropped, so
        // the call alone does not tell which one changed.
        dropdown.onValueChanged.AddListener(value => slot.SlotIndexChanged());
        return dropdown;
    }
}
