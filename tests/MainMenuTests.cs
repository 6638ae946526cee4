/*
 * Boots the client start in fresh folders and checks the saved master server address, the panels
 * shown at boot, the connection countdown against a port where nothing answers, and the exit
 * button. The checks read component text and transport settings after the given stretches of
 * frames.
 */
using System.IO;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

// Boot, the connection to a master server that does not answer, and exit. The player check and registering are online (OnlineTests).
public class MainMenuTests
{
    /// <summary>
    /// Find gives null when no object has that name, so Shown is false for a panel that does not
    /// exist.
    /// </summary>
    static bool Shown(string name) => Game.Find<Transform>(name) != null;

    static string Text(string name) => Game.Find<TextMeshProUGUI>(name).text;

    [Fact]
    public void BootWritesServerXmlOnceAndOpensOnTheDisclaimer()
    {
        Game.Play("wait 0.5");
        Assert.Equal("127.0.0.1", XMLMasterServer.LoadAddress(Game.Data()));
        Assert.Equal(7777, XMLMasterServer.LoadPort(Game.Data()));
        Assert.True(Shown("Disclaimer Panel") && Shown("Disclaimer Button"));
        Assert.False(Shown("Connection Panel") || Shown("Register Panel") || Shown("Lobby Panel") || Shown("Disconnected Panel"));

        // A second boot keeps the saved values instead of writing the defaults again.
        XMLMasterServer.Save(Game.Data(), "10.1.2.3", 7001);
        Game.Resume("wait 0.5");
        Assert.Equal("10.1.2.3", XMLMasterServer.LoadAddress(Game.Data()));
        Assert.Equal(7001, XMLMasterServer.LoadPort(Game.Data()));
    }

    [Fact]
    public void ConnectionCountsDownFailsShutsDownAndRetries()
    {
        Game.NewFolder();
        XMLMasterServer.Save(Directory.CreateDirectory(Game.Data()).FullName, "127.0.0.1", 7810);
        Game.Resume("click \"Disclaimer Button\"");
        var transport = Object.FindObjectOfType<UnityTransport>();
        Assert.Equal(("127.0.0.1", (ushort)7810), (transport.ConnectionData.Address, transport.ConnectionData.Port));
        Assert.False(Shown("Disclaimer Panel"));
        // The countdown starts at 9 as soon as the client starts.
        Assert.Equal("Connecting to Master Server... 9", Text("Connection Timeout Text"));
        Assert.True(NetworkManager.Singleton.IsClient);

        Game.Wait(1.5f);
        Assert.Equal("Connecting to Master Server... 8", Text("Connection Timeout Text"));
        Game.Wait(8);
        // After 9.5 s in all, the count has run out and the retry message shows.
        Assert.Equal("Connecting to Master Server... failed... retrying in 1.", Text("Connection Timeout Text"));
        // Shut down and started again (a client that is still running would not start): the count starts over.
        Game.Wait(2);
        // Two seconds later the client has restarted and the count is back at 9.
        Assert.Equal("Connecting to Master Server... 9", Text("Connection Timeout Text"));
        Assert.True(NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsConnectedClient);
        Assert.DoesNotContain("Cannot start Client", Game.Output.ToString());
        // Another 11 s spans a further run-out and restart, so the text reads 9 again and the
        // connection panel stays up.
        Game.Wait(11);
        Assert.Equal("Connecting to Master Server... 9", Text("Connection Timeout Text"));
        Assert.True(Shown("Connection Panel"));
    }

    [Fact]
    public void ExitButtonQuits()
    {
        // The screen dump taken one second after the click must no longer list the disclaimer
        // button.
        Game.Play("click \"Exit Button\"\nwait 1\nscreen");
        Assert.DoesNotContain("Disclaimer Button", Game.Output.ToString());
    }
}
