/*
 * Row type for the players SQLite table, keyed by hwid; isBanned is stored as text.
 */
using UnityEngine;
using SQLite4Unity3d;

public class PlayerData {
    [PrimaryKey]

    public string hwid {get; set;}

    public string name {get; set;}

    public string registerDate {get; set;}

    public string isBanned {get; set;}
}
