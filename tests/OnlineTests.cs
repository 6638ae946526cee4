using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The player check, registering, the lobby and started games as players run them on one machine: the master server (-server) and each client are processes
// of the built start, each in a folder of its own, each client with its own DEVICE_ID, and the master launches the
// game server (-game) itself. Each test's master listens on a port of its own.
public class OnlineTests : IDisposable
{
    private readonly List<Peer> peers = new List<Peer>();

    public void Dispose() => peers.ForEach(peer => peer.Dispose());

    Peer Start(ushort port, string deviceId = null, params string[] args)
    {
        var peer = new Peer(port, deviceId, args);
        peers.Add(peer);
        return peer;
    }

    // The master server's players.db, with these players in it.
    static SQLDataService Players(Peer master, params (string hwid, string name)[] players)
    {
        Directory.SetCurrentDirectory(master.Folder);
        var db = new SQLDataService("players.db", "gameQueue.db");
        db.CreatePlayersDatabase();
        foreach (var (hwid, name) in players)
            db.CreatePlayerData(hwid, name);
        return db;
    }

    // A client that has passed the Disclaimer Button.
    Peer Client(ushort port, string deviceId)
    {
        var client = Start(port, deviceId);
        client.Send("click \"Disclaimer Button\"");
        return client;
    }

    // A master server with Ann and Bob registered, and both of them in its lobby.
    (Peer master, Peer ann, Peer bob) AnnAndBob(ushort port)
    {
        var master = Start(port, null, "-server");
        Players(master, ("ann-device", "Ann"), ("bob-device", "Bob"));
        var ann = Client(port, "ann-device");
        var bob = Client(port, "bob-device");
        ann.Until(Lobby);
        bob.Until(Lobby);
        return (master, ann, bob);
    }

    const string Lobby = "Button \"Create Game Button\" interactable";

    [Fact]
    public void ThePlayerCheckOpensRegisterOrTheLobbyOrDisconnectsTheBanned()
    {
        var master = Start(7811, null, "-server");
        Players(master, ("ann-device", "Ann"), ("eve-device", "Eve")).SetIsBanned("eve-device", "true");
        var ann = Client(7811, "ann-device");
        var eve = Client(7811, "eve-device");
        var neo = Client(7811, "neo-device");

        Assert.DoesNotContain("Player Name", ann.Until(Lobby));
        Assert.DoesNotContain("Create Game Button", neo.Until("InputField \"Player Name\""));
        eve.Logged("You are banned. Disconnected.");
        master.Logged("Eve (eve-device) is banned and was disconnected.");
        var shown = eve.Until("\"FPS Text\"");
        Assert.DoesNotContain("Player Name", shown);
        Assert.DoesNotContain("Create Game Button", shown);
        master.Logged("(Ann - ann-device)");
    }

    [Fact]
    public void TheNameIsCheckedWhileTypedAndRegisterAddsThePlayer()
    {
        var master = Start(7812, null, "-server");
        var db = Players(master, ("bob-device", "Bob"));
        var ann = Client(7812, "ann-device");
        ann.Until("InputField \"Player Name\"");

        ann.Send("type \"Player Name\" Bob");
        Assert.Contains("Button \"Register Button\" not interactable", ann.Until("Player name is not avaliable."));
        ann.Send("type \"Player Name\" Ann");
        Assert.Contains("Button \"Register Button\" interactable", ann.Until("Player name is avaliable."));
        ann.Send("type \"Player Name\"");
        Assert.Contains("Button \"Register Button\" not interactable", ann.Until("Player name can't be empty."));

        // Cat checks the same free name; once Ann has registered it, Cat's register is refused.
        var cat = Client(7812, "cat-device");
        cat.Until("InputField \"Player Name\"");
        cat.Send("type \"Player Name\" Ann");
        cat.Until("Player name is avaliable.");
        ann.Send("type \"Player Name\" Ann\nwait 0.5\nclick \"Register Button\"");
        Assert.DoesNotContain("Player Name", ann.Until(Lobby));
        Assert.Equal(("Ann", "false"), (db.GetPlayer("ann-device").name, db.GetPlayer("ann-device").isBanned));
        master.Logged("(Ann - ann-device)");
        cat.Send("click \"Register Button\"");
        Assert.Contains("Button \"Register Button\" not interactable", cat.Until("Player name is not avaliable."));
        Assert.Null(db.GetPlayer("cat-device"));
    }

    [Fact]
    public void TheGameIsListedJoinedSetUpAndRemovedWhenItsHostLeaves()
    {
        var (master, ann, bob) = AnnAndBob(7813);

        // Ann creates the game and takes slot 1 as its host; Start is hers alone.
        ann.Send("click \"Create Game Button\"");
        Assert.Contains("Button \"Start Game Button\" interactable", ann.Until("Dropdown \"Player 1 Slot\" \"Ann\" interactable"));
        master.Logged("Ann joined game: Ann");
        bob.Send("click \"Game Button(Clone)\"");
        var shown = bob.Until("Dropdown \"Player 2 Slot\" \"Bob\" interactable");
        Assert.Contains("Dropdown \"Player 1 Slot\" \"Ann\" not interactable", shown);
        Assert.Contains("Button \"Start Game Button\" not interactable", shown);
        Assert.Contains("Text \"Game Name Header\" \"Ann\"", shown);

        bob.Send("choose \"Player 2 Color\" 5\nchoose \"Player 2 Team\" 1");
        Assert.Contains("Dropdown \"Player 2 Team\" \"2\"", ann.Until("Dropdown \"Player 2 Color\" \"Orange\""));
        ann.Send("choose \"Player 1 Color\" 3");
        bob.Until("Dropdown \"Player 1 Color\" \"Green\"");

        // Bob leaves and his slot is free; he joins again, then the host leaves: both return to the lobby, and the game
        // and its button are gone.
        bob.Send("click \"Leave Game Button\"");
        bob.Until(Lobby);
        ann.Until("Dropdown \"Player 2 Slot\" \"Open\"");
        bob.Send("click \"Game Button(Clone)\"");
        ann.Until("Dropdown \"Player 2 Slot\" \"Bob\"");
        ann.Send("click \"Leave Game Button\"");
        ann.Until(Lobby);
        bob.Until(Lobby);
        master.Logged("Game removed because there is no host.");
        Thread.Sleep(1000); // the removal reaches Bob after the master has logged it
        Assert.DoesNotContain("Game Button(Clone)", bob.Until("\"FPS Text\""));

        // The master server's own player (client 0) creates a game and gets its slot's controls.
        master.Send("click \"Create Game Button\"");
        master.Until("Dropdown \"Player 1 Faction\" \"Allies\" interactable");
    }

    [Fact]
    public void AClosedSlotIsSkippedAndHoldsUntilTheHostOpensIt()
    {
        var (master, ann, bob) = AnnAndBob(7814);
        ann.Send("click \"Create Game Button\"");
        ann.Until("Dropdown \"Player 2 Slot\" \"Open\" interactable");

        // An empty slot closed: Bob skips it.
        ann.Send("choose \"Player 2 Slot\" 1");
        ann.Until("Dropdown \"Player 2 Slot\" \"Closed\"");
        bob.Send("click \"Game Button(Clone)\"");
        Assert.Contains("Dropdown \"Player 2 Slot\" \"Closed\"", bob.Until("Dropdown \"Player 3 Slot\" \"Bob\""));

        // Bob's slot closed: he is sent back, and joining again gives him the next open one.
        ann.Send("choose \"Player 3 Slot\" 2");
        bob.Until(Lobby);
        bob.Send("click \"Game Button(Clone)\"");
        Assert.Contains("Dropdown \"Player 3 Slot\" \"Closed\"", bob.Until("Dropdown \"Player 4 Slot\" \"Bob\""));

        // Opened again, and Bob leaves and joins: it is his.
        ann.Send("choose \"Player 3 Slot\" 0");
        ann.Until("Dropdown \"Player 3 Slot\" \"Open\"");
        bob.Send("click \"Leave Game Button\"");
        ann.Until("Dropdown \"Player 4 Slot\" \"Open\"");
        bob.Send("click \"Game Button(Clone)\"");
        Assert.Contains("Dropdown \"Player 2 Slot\" \"Closed\"", bob.Until("Dropdown \"Player 3 Slot\" \"Bob\""));
    }

    [Fact]
    public void AStartedGameRunsOnAGameServerThatBothPlayersJoin()
    {
        var (master, ann, bob) = AnnAndBob(7815);
        ann.Send("click \"Create Game Button\"");
        bob.Until("Button \"Game Button(Clone)\" interactable");
        bob.Send("click \"Game Button(Clone)\"");
        ann.Until("Dropdown \"Player 2 Slot\" \"Bob\"");

        ann.Send("click \"Start Game Button\"");
        master.Logged("Waiting for 2 players to connect.");
        master.Logged("Waiting for 0 players to connect.");
        var game = new SQLDataService("players.db", "gameQueue.db").GetAllGamesInQueue().Single();
        Assert.Equal(("Ann", "Infinity Isle (2)", (ushort)7778), (game.gameName, game.map, game.port));
        Assert.StartsWith("Ann,Bob,", game.playerNames);
        Assert.Empty(Directory.GetFiles(Path.Combine(master.Folder, "Data", "Game Queue")));

        // Each sees both yards, its own below its camera at its own spawn point, and its own yard's tab.
        foreach (var (player, own, other) in new[] { (ann, "-600.00", "-200.00"), (bob, "-200.00", "-600.00") })
        {
            var shown = player.Until("Button \"Tab Button(Clone)\" interactable");
            Assert.Contains($"\"Allies Construction Yard Model\" at ({own}, 0.00, -400.00) on screen (960, 518)", shown);
            Assert.Contains($"\"Allies Construction Yard Model\" at ({other}, 0.00, -400.00)", shown);
        }

        // Ann builds a barracks beside her yard, and Bob sees it stand.
        ann.Send("click \"Allies Barracks Timer\"\nwait 12\nclick \"Allies Barracks Timer\"\nmouse 1200 600\nwait 0.5\npress Mouse0");
        ann.Logged("[audio] Allies Construction Completed");
        bob.Until("SkinnedMeshRenderer \"Allies Barracks Model\" at (-564.60, 0.00, -384.54)");

        // Ann trains a peacekeeper, selects it and switches it to its shield: Bob sees the shield too.
        ann.Send("click \"Infantry Button\"\nclick \"Allies Peacekeeper Timer\"");
        var at = Regex.Match(ann.Until("\"Allies Peacekeeper Model\""), "\"Allies Peacekeeper Model\" at .* on screen \\((\\d+), (\\d+)\\)");
        int x = int.Parse(at.Groups[1].Value), y = int.Parse(at.Groups[2].Value);
        ann.Send($"mouse {x - 40} {y - 40}\ndown Mouse0\nmouse {x + 40} {y + 40}\nwait 0.1\nup Mouse0\nwait 0.1\npress Q");
        Assert.DoesNotContain("MeshRenderer \"Weapon\"", bob.Until("MeshRenderer \"Shield\""));

        // Both quit, and the game server quits too: its port is free again.
        ann.Send("quit");
        bob.Send("quit");
        for (int i = 0; i < 50 && !Free(7778); i++)
            Thread.Sleep(200);
        Assert.True(Free(7778));
        Assert.True(master.Running);
    }

    static bool Free(int port)
    {
        try
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            listener.Stop();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
