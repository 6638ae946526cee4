/*
 * Wraps two SQLite databases kept in the data directory: one of player rows and one of queued
 * games, each opened read-write and created if the file is missing. Player methods insert, look
 * up, ban and delete rows by hwid. CreateGameQueue flattens per-player arrays into comma-joined
 * strings before inserting. CreatePlayersDatabase only creates its table, while
 * CreateGameQueueDatabase drops and recreates its table, so calling it wipes every queued game.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite4Unity3d;
  
public class SQLDataService  {

	private SQLiteConnection playerDatabaseConnection;
	private SQLiteConnection gameQueueDatabaseConnection;

	public SQLDataService(string playerDatabaseName, string gameQueueDatabaseName) {
		var playerDatabasePath = string.Format("{0}/{1}", Utilities.GetDataDirectory(""), playerDatabaseName);
		var gameQueueDatabasePath = string.Format("{0}/{1}", Utilities.GetDataDirectory(""), gameQueueDatabaseName);
		playerDatabaseConnection = new SQLiteConnection(playerDatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
		gameQueueDatabaseConnection = new SQLiteConnection(gameQueueDatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
	}

	public void CreatePlayersDatabase(){

		playerDatabaseConnection.CreateTable<PlayerData>();
	}

	public void DeletePlayersDatabase(){

		playerDatabaseConnection.DropTable<PlayerData>();
	}

	/// <summary>
	/// Stores the current local time as text and isBanned as the string "false". hwid is the
	/// primary key, so it must not already exist.
	/// </summary>
	public PlayerData CreatePlayerData(string hwid, string name){
		var newPlayerData = new PlayerData{
			hwid = hwid,
			name = name,
			registerDate = DateTime.Now.ToString(),
			isBanned = "false"
		};

		playerDatabaseConnection.Insert(newPlayerData);
		return newPlayerData;
	}

	/// <summary>
	/// Inserts a row with a random 10-character hwid and a random 5-character name.
	/// </summary>
	public PlayerData CreateFakePlayerData(){
		var newPlayerData = new PlayerData{
			hwid = Utilities.GenerateRandomString(10),
			name = Utilities.GenerateRandomString(5),
			registerDate = DateTime.Now.ToString(),
			isBanned = "false"
		};

		playerDatabaseConnection.Insert(newPlayerData);
		return newPlayerData;
	}

	public PlayerData GetPlayer(string hwid){
		// Returns null when no row has this hwid.
		return playerDatabaseConnection.Table<PlayerData>().Where(x => x.hwid.Equals(hwid)).FirstOrDefault();
	}

	/// <summary>
	/// Returns the first row with this name, or null. Names are not a key, so duplicates are
	/// possible.
	/// </summary>
	public PlayerData GetPlayerName(string name){
		return playerDatabaseConnection.Table<PlayerData>().Where(x => x.name.Equals(name)).FirstOrDefault();
	}

	public IEnumerable<PlayerData> GetAllPlayers(){

		return playerDatabaseConnection.Table<PlayerData>();
	}

	/// <summary>
	/// Writes a full new row instead of editing one field. Update matches on the primary key hwid
	/// and overwrites every column, so name and date are copied from the stored row. The player
	/// must exist, since the lookup result is dereferenced.
	/// </summary>
	public void SetIsBanned(string hwid, string isBanned){
		PlayerData playerData = GetPlayer(hwid);
		PlayerData updatedPlayerData = new PlayerData
		{
			hwid = hwid,
			name = playerData.name,
			registerDate = playerData.registerDate,
			isBanned = isBanned
		};

		playerDatabaseConnection.Update(updatedPlayerData);
	}

	public void DeletePlayer(string hwid){
		// Deletes by primary-key value.
		playerDatabaseConnection.Delete<PlayerData>(hwid);
	}

	public void CreateGameQueueDatabase(){

		gameQueueDatabaseConnection.DropTable<GameData>();
		gameQueueDatabaseConnection.CreateTable<GameData>();
	}

	/// <summary>
	/// Each array is joined with commas, e.g. playerTeams {1, 2, 1} becomes "1,2,1". Index 0 is
	/// read before the loop, so every array needs at least one element.
	/// </summary>
	public GameData CreateGameQueue(int gameid, string gameName, string map, ushort port, string[] playerNames, string[] playerHwids, int[] playerFactions, int[] playerColors, int[] playerTeams){
		string playerNamesList = playerNames[0].ToString();
		for(int i = 1; i < playerNames.Length; i++){
			playerNamesList += "," + playerNames[i].ToString();
		}
		string playerHwidsList = playerHwids[0].ToString();
		for(int i = 1; i < playerHwids.Length; i++){
			playerHwidsList += "," + playerHwids[i].ToString();
		}
		string playerFactionsList = playerFactions[0].ToString();
		for(int i = 1; i < playerFactions.Length; i++){
			playerFactionsList += "," + playerFactions[i].ToString();
		}
		string playerColorsList = playerColors[0].ToString();
		for(int i = 1; i < playerColors.Length; i++){
			playerColorsList += "," + playerColors[i].ToString();
		}
		string playerTeamsList = playerTeams[0].ToString();
		for(int i = 1; i < playerTeams.Length; i++){
			playerTeamsList += "," + playerTeams[i].ToString();
		}
		var newGameInQueue = new GameData{
			gameid = gameid,
			gameName = gameName,
			map = map,
			port = port,
			playerNames = playerNamesList,
			playerHwids = playerHwidsList,
			playerFactions = playerFactionsList,
			playerColors = playerColorsList,
			playerTeams = playerTeamsList
		};

		gameQueueDatabaseConnection.Insert(newGameInQueue);
		return newGameInQueue;
	}

	public GameData GetGameInQueue(string gameid){
		return gameQueueDatabaseConnection.Table<GameData>().Where(x => x.gameid.Equals(gameid)).FirstOrDefault();
	}

	public IEnumerable<GameData> GetAllGamesInQueue(){

		return gameQueueDatabaseConnection.Table<GameData>();
	}


}
