/*
 * Runs the game server (-game) in-process on a hand-written game queue file, as the master server
 * would leave one. The server places players' yards at spawn points, marks those points with hwid
 * and colour, and counts clients down until the game is ready. Each test first calls Serve, which
 * makes a fresh folder, and then reads the scene objects.
 */
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

public class GameServerTests
{
    // Queues a game on port 7781 as the master server does, then starts the game server for 3 s.
    static void Serve(string ann, string bob)
    {
        // Serve must create the folder before writing, because Game.Data resolves paths under the
        // folder that NewFolder makes current.
        Game.NewFolder();
        Directory.CreateDirectory(Game.Data("Game Queue"));
        File.WriteAllText(Game.Data("Game Queue/game.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><GameData>"
            + "<Game><guid>42</guid><map>Infinity Isle (2)</map><port>7781</port></Game>" + ann + bob + "</GameData>");
        Game.Resume("wait 3", "-game");
    }

    /// <summary>
    /// Builds one Player element; the team is fixed at 1, and faction and colour are written as
    /// given.
    /// </summary>
    static string Player(string name, string hwid, int faction, int color) =>
        $"<Player><playerName>{name}</playerName><playerHwid>{hwid}</playerHwid><playerFaction>{faction}</playerFaction>"
        + $"<playerColor>{color}</playerColor><playerTeam>1</playerTeam></Player>";

    /// <summary>
    /// SingleOrDefault gives null when the hwid has no yard, and throws if it has more than one.
    /// </summary>
    static Building YardOf(string hwid) => Object.FindObjectsOfType<AlliesConstructionYard>().SingleOrDefault(y => (string)y.assignedHwid.Value == hwid);

    [Fact]
    public void GameServerGivesEachPlayerAYardAtAFreeSpawnPointInTheirColour()
    {
        Serve(Player("Ann", "a1", 0, 2), Player("Bob", "b2", 0, 5));

        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal(7781, Object.FindObjectOfType<UnityTransport>().ConnectionData.Port);
        // The first queued player gets Spawn Point 1, at (-600, 0, -400), and the second gets the
        // next point, 400 m along x.
        Assert.Equal(new Vector3(-600, 0, -400), YardOf("a1").transform.position);
        Assert.Equal(new Vector3(-200, 0, -400), YardOf("b2").transform.position);
        var one = Game.Find<SpawnPoint>("Spawn Point 1");
        var two = Game.Find<SpawnPoint>("Spawn Point 2");
        Assert.True(one.spawnTaken.Value && two.spawnTaken.Value);
        // The colour numbers are expected to map to the Pointers colours: 2 to cyan and 5 to
        // orange.
        Assert.Equal(("a1", Pointers.cyan), ((string)one.playerHwid.Value, one.playerColor.Value));
        Assert.Equal(("b2", Pointers.orange), ((string)two.playerHwid.Value, two.playerColor.Value));
        Assert.False(Game.Find<SpawnPoint>("Spawn Point 3").spawnTaken.Value);
        // The queue file is expected to be consumed once the server has read it.
        Assert.False(File.Exists(Game.Data("Game Queue/game.xml")));
        Assert.Contains("Waiting for 2 players to connect.", Game.Output.ToString());
    }

    [Fact]
    public void GameServerCountsPlayersDownUntilTheGameIsReady()
    {
        // A player of another faction takes a spawn point but gets no allied yard.
        Serve(Player("Ann", "a1", 0, 0), Player("Bob", "b2", 1, 1));
        Assert.NotNull(YardOf("a1"));
        Assert.Null(YardOf("b2"));
        Assert.True(Game.Find<SpawnPoint>("Spawn Point 2").spawnTaken.Value);

        // Each player's client reports in; once all have, the game is ready.
        GameStart.instance.ChangeConnectionCountServerRpc(true);
        // After one of two reports, 1.5 s of frames is not enough for the server to become ready.
        // The second report then completes the count to 0.
        Game.Wait(1.5f);
        Assert.False(GameStart.instance.gameReady.Value);
        GameStart.instance.ChangeConnectionCountServerRpc(true);
        Game.Wait(1.5f);
        Assert.True(GameStart.instance.gameReady.Value);
        Assert.Contains("Waiting for 0 players to connect.", Game.Output.ToString());
    }
}
