using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 8-15: the master server and its lobby, as far as one -server host process reaches: its own client is
// connected as client 0, is registered as Ann, and creates, joins, sets up, leaves and starts the games.
public class LobbyTests
{
    static readonly string Hwid = SystemInfo.deviceUniqueIdentifier;

    static LobbyManager Lobby => LobbyManager.instance;

    static void Click(string name)
    {
        var button = Game.Find<Button>(name);
        Assert.True(button.interactable, name);
        button.onClick.Invoke();
        Game.Wait(0.2f);
    }

    // The player picks an option, as the `choose` command does.
    static void Choose(string dropdown, int value)
    {
        Game.Find<TMP_Dropdown>(dropdown).value = value;
        Game.Wait(0.1f);
    }

    static string[] Options(string dropdown) => Game.Find<TMP_Dropdown>(dropdown).options.Select(o => o.text).ToArray();

    static PlayerSlot Slot(int i) => Game.Find<PlayerSlot>("Player " + i);

    static int Count(string text) => Game.Output.ToString().Split(text).Length - 1;

    // A master server whose own client is registered as Ann and has created a game.
    static GameLobby CreatedGame()
    {
        Game.NewFolder();
        var db = new SQLDataService("players.db", "gameQueue.db");
        db.CreatePlayersDatabase();
        db.CreatePlayerData(Hwid, "Ann");
        Game.Resume("wait 0.5", "-server");
        UI_MainMenu.instance.DisclaimerButton();
        Game.Wait(0.5f);
        Click("Create Game Button");
        Game.Wait(0.3f);
        return Object.FindObjectsOfType<GameLobby>().Single();
    }

    [Fact]
    public void Job8_MasterServerCreatesTheTablesHostsOnItsPortAndShowsTheLobby()
    {
        Game.NewFolder();
        XMLMasterServer.Save(Directory.CreateDirectory(Game.Data()).FullName, "127.0.0.1", 7800);
        Game.Resume("wait 1.5", "-server");
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal(7800, Object.FindObjectOfType<UnityTransport>().ConnectionData.Port);
        var db = new SQLDataService("players.db", "gameQueue.db");
        Assert.Empty(db.GetAllPlayers());
        Assert.Empty(db.GetAllGamesInQueue());
        Assert.NotNull(Game.Find<Button>("Create Game Button"));
        Assert.Null(Game.Find<Transform>("Disclaimer Panel"));
        Assert.NotNull(Player.instance);
    }

    [Fact]
    public void Job9_14_TheListShowsTheGameAndTheHostLeavingReturnsAndRemovesIt()
    {
        var lobby = CreatedGame();
        int id = lobby.gameid.Value;
        Game.Wait(2.5f);
        var button = Lobby.games[id];
        Assert.Equal(new[] { button.transform }, button.transform.parent.Cast<Transform>());
        Assert.Equal("Games Panel", button.transform.parent.name);
        Assert.Equal("Ann", button.GetComponentsInChildren<TextMeshProUGUI>(true).Single().text);
        Assert.False(button.interactable);

        Click("Leave Game Button");
        Assert.NotNull(Game.Find<Transform>("Lobby Panel"));
        Assert.True(Lobby.createGameButton.interactable && button.interactable);
        Assert.Equal(-9999, lobby.GetComponentInChildren<Canvas>().sortingOrder);
        Assert.False(Slot(1).slotTaken.Value);
        Assert.Equal("", (string)Slot(1).playerName.Value);
        Assert.Equal(new[] { "Open", "Closed" }, Options("Player 1 Slot"));

        Game.Wait(1.5f);
        Assert.Contains($"Game removed because there is no host. - GameID: {id}", Game.Output.ToString());
        Assert.Empty(Object.FindObjectsOfType<GameLobby>());
        Assert.Empty(Lobby.games);
        Assert.True(button == null);
        Assert.DoesNotContain(NetworkManager.Singleton.SpawnManager.SpawnedObjects.Values, o => o.name.StartsWith("Hosted Lobby"));
    }

    [Fact]
    public void Job10_CreateSpawnsTheLobbyAndSeatsTheCreatorAsHost()
    {
        var lobby = CreatedGame();
        int id = lobby.gameid.Value;
        Assert.True(lobby.GetComponent<NetworkObject>().IsSpawned);
        Assert.InRange(id, 1, 999999999);
        Assert.Equal("Ann", (string)lobby.gameName.Value);
        Assert.Equal("Ann", Game.Find<TextMeshProUGUI>("Game Name Header").text);
        Assert.Contains($"Ann joined game: Ann (Game ID: {id})", Game.Output.ToString());

        Assert.True(Slot(1).slotTaken.Value && Slot(1).isHost.Value);
        Assert.Equal(("Ann", Hwid), ((string)Slot(1).playerName.Value, (string)Slot(1).playerHwid.Value));
        Assert.Equal(NetworkManager.Singleton.LocalClientId, lobby.hostid.Value);
        Assert.Equal(new[] { "Ann", "Open", "Closed" }, Options("Player 1 Slot"));
        Assert.Equal(new[] { "Open", "Closed" }, Options("Player 2 Slot"));
        Assert.False(Slot(2).slotTaken.Value);

        Assert.True(Game.Find<Button>("Start Game Button").interactable);
        Assert.False(Lobby.createGameButton.interactable);
        Assert.Null(Game.Find<Transform>("Lobby Panel"));
        Assert.Equal(0, lobby.GetComponentInChildren<Canvas>().sortingOrder);
    }

    [Fact]
    public void Job11_JoinTakesTheFirstOpenSlotAndSeesTheSlotData()
    {
        var lobby = CreatedGame();
        Choose("Player 1 Color", 4);
        // The list button of the game, as a second member clicks it.
        Lobby.games[lobby.gameid.Value].onClick.Invoke();
        Game.Wait(0.3f);

        Assert.Equal(2, Count("Ann joined game: Ann"));
        Assert.True(Slot(1).isHost.Value);
        Assert.True(Slot(2).slotTaken.Value && !Slot(2).isHost.Value);
        Assert.Equal("Ann", (string)Slot(2).playerName.Value);
        Assert.False(Slot(3).slotTaken.Value);
        Assert.Equal(new[] { "Ann", "Open", "Closed" }, Options("Player 1 Slot"));
        Assert.Equal(new[] { "Ann", "Open", "Closed" }, Options("Player 2 Slot"));
        Assert.Equal(4, Game.Find<TMP_Dropdown>("Player 1 Color").value);
        Assert.False(Game.Find<TMP_Dropdown>("Map Dropdown").interactable);
        Assert.DoesNotContain("sent back to lobby", Game.Output.ToString());
        Assert.Null(Game.Find<Transform>("Lobby Panel"));
    }

    [Fact]
    public void Job12_13_SlotAndMapSettingsReachTheMembers()
    {
        var lobby = CreatedGame();
        Choose("Player 1 Color", 3);
        Choose("Player 1 Team", 2);
        Assert.Equal((3, 2), (Slot(1).playerColor.value, Slot(1).playerTeam.value));
        // A player cannot close their own slot: the choice goes back to their name.
        Choose("Player 1 Slot", 2);
        Assert.Equal(0, Slot(1).playerSlot.value);
        Assert.False(Slot(1).slotClosed.Value);
        Assert.True(Slot(1).slotTaken.Value);

        var map = Game.Find<TMP_Dropdown>("Map Dropdown");
        Assert.Equal(new[] { "Infinity Isle (2)" }, Options("Map Dropdown"));
        Assert.True(map.interactable);
        lobby.ChangeMap();
        Assert.Equal(0, map.value);
    }

    [Fact]
    public void Job15_StartWritesTheQueueAndSendsThePlayersToTheMap()
    {
        var lobby = CreatedGame();
        int id = lobby.gameid.Value;
        Choose("Player 1 Color", 3);
        Choose("Player 1 Team", 2);
        Click("Start Game Button");
        Assert.False(Game.Find<Button>("Start Game Button").interactable);
        Assert.Equal("Starting... Waiting for Server.", Game.Find<Button>("Start Game Button").GetComponentInChildren<TextMeshProUGUI>().text);

        var queue = Game.Data("Game Queue/");
        for (int i = 0; i < 120 && !File.Exists(queue + id + ".xml"); i++)
            Game.Wait(1f / 60);
        var xml = XMLGameQueue.instance;
        Assert.Equal("Infinity Isle (2)", xml.GetMap(id.ToString(), queue));
        Assert.Equal(7778, xml.GetPort(id.ToString(), queue));
        var player = xml.GetPlayerData(id.ToString(), queue).Single(p => p.playerName == "Ann");
        Assert.Equal((Hwid, 0, 3, 2), (player.playerHwid, player.playerFaction, player.playerColor, player.playerTeam));

        var row = new SQLDataService("players.db", "gameQueue.db").GetGameInQueue(id.ToString());
        Assert.Equal(("Ann", "Infinity Isle (2)", (ushort)7778), (row.gameName, row.map, row.port));
        Assert.StartsWith("Ann,", row.playerNames);
        Assert.StartsWith(Hwid + ",", row.playerHwids);
        Assert.StartsWith("3,", row.playerColors);

        Game.Wait(1);
        Assert.Equal(("Infinity Isle (2)", (ushort)7778), (GameStartData.instance.mapName, GameStartData.instance.port));
        Assert.NotNull(Game.Find<GameStart>("Game Start"));
        Assert.True(LobbyManager.instance == null);
        Assert.Equal(7778, Object.FindObjectOfType<UnityTransport>().ConnectionData.Port);
    }
}
