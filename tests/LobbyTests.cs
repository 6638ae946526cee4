/*
 * Boots the master server (-server) in-process on a saved address and port, and checks that it
 * hosts there, sets up empty player and game queue databases, and skips the disclaimer.
 */
using System.IO;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The master server starts. Its lobby is played online (OnlineTests).
public class LobbyTests
{
    [Fact]
    public void MasterServerCreatesTheTablesHostsOnItsPortAndShowsTheLobby()
    {
        Game.NewFolder();
        // The Data folder has to exist before the save. Port 7800 then shows up as the port the
        // transport hosts on.
        XMLMasterServer.Save(Directory.CreateDirectory(Game.Data()).FullName, "127.0.0.1", 7800);
        Game.Resume("wait 1.5", "-server");
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal(7800, Object.FindObjectOfType<UnityTransport>().ConnectionData.Port);
        var db = new SQLDataService("players.db", "gameQueue.db");
        Assert.Empty(db.GetAllPlayers());
        Assert.Empty(db.GetAllGamesInQueue());
        Assert.NotNull(Game.Find<Button>("Create Game Button"));
        // Find returns null when no such object is found, so a null result means the server shows
        // no disclaimer.
        Assert.Null(Game.Find<Transform>("Disclaimer Panel"));
        Assert.NotNull(Player.instance);
    }
}
