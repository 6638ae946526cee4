using System.IO;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 1-5 and 7: boot, connection to the master server, the player check, the name check, register and exit.
// The player check needs a connected client, so jobs 3-5 run on a -server host, whose own client is connected.
public class MainMenuTests
{
    static readonly string Hwid = SystemInfo.deviceUniqueIdentifier;

    static bool Shown(string name) => Game.Find<Transform>(name) != null;

    static string Text(string name) => Game.Find<TextMeshProUGUI>(name).text;

    static SQLDataService Players()
    {
        var db = new SQLDataService("players.db", "gameQueue.db");
        db.CreatePlayersDatabase();
        return db;
    }

    // A master server in a fresh folder, whose own client has gone through the Disclaimer Button's player check.
    static SQLDataService HostAfterPlayerCheck(string name = null, bool banned = false)
    {
        Game.NewFolder();
        var db = Players();
        if (name != null) db.CreatePlayerData(Hwid, name);
        if (banned) db.SetIsBanned(Hwid, "true");
        Game.Resume("wait 0.5", "-server");
        UI_MainMenu.instance.DisclaimerButton();
        Game.Wait(0.5f);
        return db;
    }

    static void Type(string text)
    {
        Game.Find<TMP_InputField>("Player Name").text = text;
        Game.Wait(0.1f);
    }

    [Fact]
    public void Job1_BootWritesServerXmlOnceAndOpensOnTheDisclaimer()
    {
        Game.Play("wait 0.5");
        Assert.Equal("127.0.0.1", XMLMasterServer.LoadAddress(Game.Data()));
        Assert.Equal(7777, XMLMasterServer.LoadPort(Game.Data()));
        Assert.True(Shown("Disclaimer Panel") && Shown("Disclaimer Button"));
        Assert.False(Shown("Connection Panel") || Shown("Register Panel") || Shown("Lobby Panel") || Shown("Disconnected Panel"));

        XMLMasterServer.Save(Game.Data(), "10.1.2.3", 7001);
        Game.Resume("wait 0.5");
        Assert.Equal("10.1.2.3", XMLMasterServer.LoadAddress(Game.Data()));
        Assert.Equal(7001, XMLMasterServer.LoadPort(Game.Data()));
    }

    [Fact]
    public void Job2_ConnectionCountsDownFailsShutsDownAndRetries()
    {
        Game.NewFolder();
        XMLMasterServer.Save(Directory.CreateDirectory(Game.Data()).FullName, "10.1.2.3", 7001);
        Game.Resume("click \"Disclaimer Button\"");
        var transport = Object.FindObjectOfType<UnityTransport>();
        Assert.Equal(("10.1.2.3", (ushort)7001), (transport.ConnectionData.Address, transport.ConnectionData.Port));
        Assert.False(Shown("Disclaimer Panel"));
        Assert.Equal("Connecting to Master Server... 9", Text("Connection Timeout Text"));
        Assert.True(NetworkManager.Singleton.IsClient);

        Game.Wait(1.5f);
        Assert.Equal("Connecting to Master Server... 8", Text("Connection Timeout Text"));
        Game.Wait(8);
        Assert.Equal("Connecting to Master Server... failed... retrying in 1.", Text("Connection Timeout Text"));
        // Shut down and started again (a client that is still running would not start): the count starts over.
        Game.Wait(2);
        Assert.Equal("Connecting to Master Server... 9", Text("Connection Timeout Text"));
        Assert.True(NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsConnectedClient);
        Assert.DoesNotContain("Cannot start Client", Game.Output.ToString());
        Game.Wait(11);
        Assert.Equal("Connecting to Master Server... 9", Text("Connection Timeout Text"));
        Assert.True(Shown("Connection Panel"));
    }

    [Fact]
    public void Job3_PlayerCheckRegistersNamesOrDisconnectsByHwid()
    {
        // Unknown: the Register Panel opens.
        HostAfterPlayerCheck();
        Assert.False(Shown("Connection Panel"));
        Assert.True(Shown("Register Panel"));
        Assert.Equal("", (string)Player.instance.playerName.Value);

        // Registered: the player gets the name and the lobby, and no Register Panel.
        HostAfterPlayerCheck("Ann");
        Assert.Equal("Ann", (string)Player.instance.playerName.Value);
        Assert.Equal(Hwid, (string)Player.instance.playerHwid.Value);
        Assert.True(Shown("Lobby Panel") && Shown("Create Game Button"));
        Assert.False(Shown("Register Panel") || Shown("Connection Panel"));

        // Banned: logged and disconnected, and neither panel opens.
        HostAfterPlayerCheck("Ann", banned: true);
        Assert.Contains($"Ann ({Hwid}) is banned and was disconnected.", Game.Output.ToString());
        Assert.Contains("You are banned. Disconnected.", Game.Output.ToString());
        Assert.False(NetworkManager.Singleton.IsListening || NetworkManager.Singleton.IsHost);
        Assert.False(Shown("Register Panel"));
        Assert.Equal("", (string)Player.instance.playerName.Value);
    }

    [Fact]
    public void Job4_NameCheckWhileTyping()
    {
        var db = HostAfterPlayerCheck();
        db.CreatePlayerData("someone-else", "Bob");
        var register = Game.Find<Button>("Register Button");
        Assert.False(register.interactable);

        Type("Ann");
        Assert.Contains("#00FF00", Text("Status Text"));
        Assert.DoesNotContain("not", Text("Status Text"));
        Assert.True(register.interactable);

        Type("Bob");
        Assert.Contains("not ava", Text("Status Text"));
        Assert.False(register.interactable);

        Type("Ann");
        Assert.True(register.interactable);
        Type("");
        Assert.Contains("can't be empty", Text("Status Text"));
        Assert.False(register.interactable);
    }

    [Fact]
    public void Job5_RegisterAddsThePlayerAndOpensTheLobby()
    {
        var db = HostAfterPlayerCheck();
        Type("Ann");
        Game.Find<Button>("Register Button").onClick.Invoke();
        Game.Wait(0.2f);

        var row = db.GetPlayer(Hwid);
        Assert.Equal(("Ann", "false"), (row.name, row.isBanned));
        Assert.Equal("Ann", (string)Player.instance.playerName.Value);
        Assert.Equal(Hwid, (string)Player.instance.playerHwid.Value);
        Assert.False(Shown("Register Panel"));
        Assert.True(Shown("Lobby Panel"));
    }

    [Fact]
    public void Job7_ExitButtonQuits()
    {
        Game.Play("click \"Exit Button\"\nwait 1\nscreen");
        Assert.DoesNotContain("Disclaimer Button", Game.Output.ToString());
    }
}
