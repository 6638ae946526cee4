/*
 * Round-trips XML-backed settings through a fresh folder: the master server address and port, a
 * queued game's port, map and players, and a record holding two names and ids. The component tests
 * call Engine.Reset before creating their GameObject. Each test passes the same folder to its save
 * and to every read.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class XmlTests
{
    [Fact]
    public void MasterServerSavesTheAddressAndPort()
    {
        Game.NewFolder();
        XMLMasterServer.Save(Game.Folder, "127.0.0.1", 7790);
        Assert.Equal("127.0.0.1", XMLMasterServer.LoadAddress(Game.Folder));
        Assert.Equal(7790, XMLMasterServer.LoadPort(Game.Folder));
    }

    [Fact]
    public void GameQueueReadsBackThePortMapAndEachPlayer()
    {
        Game.NewFolder();
        Engine.Reset();
        var queue = new GameObject("XMLGameQueue").AddComponent<XMLGameQueue>();
        var players = new List<PlayerStartData>
        {
            new PlayerStartData { playerName = "Ann", playerHwid = "a1", playerFaction = 0, playerColor = 2, playerTeam = 1 },
            new PlayerStartData { playerName = "Bob", playerHwid = "b2", playerFaction = 1, playerColor = 5, playerTeam = 2 },
        };
        // The folder is passed with a trailing slash, the same way for the write and for each
        // read; QueueGame returns true once the game is stored.
        Assert.True(queue.QueueGame("game", Game.Folder + "/", 42, "Infinity Isle (2)", 7781, players));

        Assert.Equal(7781, queue.GetPort("game", Game.Folder + "/"));
        Assert.Equal("Infinity Isle (2)", queue.GetMap("game", Game.Folder + "/"));
        // The list read back must equal the saved one entry by entry, including faction, colour
        // and team.
        Assert.Equal(players, queue.GetPlayerData("game", Game.Folder + "/"));
    }

    [Fact]
    public void PlayerDataKeepsPlayerOneAndTwoApart()
    {
        Game.NewFolder();
        Engine.Reset();
        var settings = new GameObject("XMLPlayerData").AddComponent<XMLPlayerData>();
        settings.Save(Game.Folder, "One", "Two", 11, 22);
        Assert.Equal("One", settings.GetName(Game.Folder));
        Assert.Equal(11UL, settings.GetGuid(Game.Folder));
        // usePlayer2 switches which of the two saved names and ids the getters return.
        settings.usePlayer2 = true;
        Assert.Equal("Two", settings.GetName(Game.Folder));
        Assert.Equal(22UL, settings.GetGuid(Game.Folder));
    }
}
