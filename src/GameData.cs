/*
 * Row type for the game-queue SQLite table, keyed by gameid. The player fields hold comma-joined
 * lists built by SQLDataService.
 */
using UnityEngine;
using SQLite4Unity3d;

public class GameData {
    [PrimaryKey]

    public int gameid {get; set;}

    public string gameName {get; set;}

    public string map {get; set;}

    public ushort port {get; set;}

    public string playerNames {get; set;}

    public string playerHwids {get; set;}

    public string playerFactions {get; set;}

    public string playerColors {get; set;}

    public string playerTeams {get; set;}
}
