/*
 * Runs the menu flow: a disclaimer, then a client connection to a master server whose address and
 * port come from the data directory. On connecting, the client sends its device identifier, and
 * the server looks it up and answers only that client with registration, lobby, or a ban and
 * disconnect. Name checks and registration go client to server and back through targeted RPCs. The
 * server's data service is created in CheckPlayerServerRpc, so the register and name-check RPCs
 * depend on that call having run first. A local game path queues a game file and loads the map
 * once the file appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine.SceneManagement;

public class UI_MainMenu : NetworkBehaviour
{
	/// <summary>
	/// Assigned in Start, so the last menu to start wins.
	/// </summary>
	public static UI_MainMenu instance;
	
	[Header("References")]
	[SerializeField] private GameObject disclaimerPanel;
	[SerializeField] private GameObject connectionPanel;
	[SerializeField] private GameObject registerPanel;
	public GameObject disconnectedPanel;
	public GameObject lobbyPanel;
	
	[Header("Connection Panel References")]
	[SerializeField] private TextMeshProUGUI connectionTimeoutT;
	
	[Header("Register Panel References")]
	[SerializeField] private TextMeshProUGUI statusT;
	[SerializeField] private TMP_InputField playerNameInput;
	[SerializeField] private Button registerButton;
	/// <summary>
	/// Null until CheckPlayerServerRpc runs on the server.
	/// </summary>
	private SQLDataService dataService;
	
	private void Start()
	{
		instance = this;
		disclaimerPanel.SetActive(true);
	}

	public void DisclaimerButton()
	{
		disclaimerPanel.SetActive(false);
		InitConnection();
	}

	public void InitConnection()
	{
		disconnectedPanel.SetActive(false);
		connectionPanel.SetActive(true);
		// The transport address and port are set before StartClient so the client dials the loaded
		// values.
		var unityTransport = FindObjectOfType<UnityTransport>();
		unityTransport.ConnectionData.Address = XMLMasterServer.LoadAddress(Utilities.GetDataDirectory(""));
		unityTransport.ConnectionData.Port = XMLMasterServer.LoadPort(Utilities.GetDataDirectory(""));
		NetworkManager.Singleton.StartClient();
		StartCoroutine(CheckConnection());
	}

	/// <summary>
	/// Counts down once per second. When connected, it asks the server to check this device. After
	/// ten failed passes, showing 9 down to 0, it shuts down, waits for shutdown to finish, starts
	/// again and resets the count.
	/// </summary>
	private IEnumerator CheckConnection()
	{
		bool loop = true;
		int maxTime = 10;
		int current = maxTime;
		while (loop)
		{
			current--;
			connectionTimeoutT.text = $"Connecting to Master Server... {current}";
			if (NetworkManager.Singleton.IsConnectedClient)
			{
				 connectionPanel.SetActive(false);
				 CheckPlayerServerRpc(SystemInfo.deviceUniqueIdentifier);
				 loop = false;
			}
			else if (current <= 0)
			{
				connectionTimeoutT.text = "Connecting to Master Server... failed... retrying in 1.";
				yield return new WaitForSeconds(1f);
				NetworkManager.Singleton.Shutdown();
				// Restarts the client only after the previous shutdown has fully finished.
				yield return new WaitUntil(() => NetworkManager.Singleton.ShutdownInProgress == false);
				NetworkManager.Singleton.StartClient();
				current = maxTime;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	public void RetryConnection()
	{
		InitConnection();
	}

	public void ExitGame()
	{
		Application.Quit();
	}

	public void InitHost()
	{
		disclaimerPanel.SetActive(false);
		lobbyPanel.SetActive(true);
	}
	
	public void SetMainMenuVisibility(bool isVisible)
	{
		// A sorting order of -1 versus -9999 decides whether this canvas draws above or far
		// beneath the others.
		if (isVisible)
			gameObject.GetComponent<Canvas>().sortingOrder = -1;
		else
			gameObject.GetComponent<Canvas>().sortingOrder = -9999;
	}

	public void RegsiterPlayer()
	{
		RegisterPlayerServerRpc(SystemInfo.deviceUniqueIdentifier, playerNameInput.text);
	}

	public void TextChanged()
	{
		TextChangedServerRpc(NetworkManager.Singleton.LocalClientId, playerNameInput.text);
	}

	[ServerRpc(RequireOwnership = false)]
	private void RegisterPlayerServerRpc(string hwid, string name, ServerRpcParams serverRpcParams = default)
	{
		ulong clientid = serverRpcParams.Receive.SenderClientId;
		// Rejects an empty name, a name already taken, or a device already registered, and then
		// only resends the name status to the sender.
		if (name == "" || dataService.GetPlayerName(name) != null || dataService.GetPlayer(hwid) != null)
		{
			TextChangedServerRpc(clientid, name);
			return;
		}
		dataService.CreatePlayerData(hwid, name);
		// The reply goes only to the client that sent the request.
		ClientRpcParams clientRpcParams = new ClientRpcParams
		{
			Send = new ClientRpcSendParams
			{
				TargetClientIds = new ulong[]{clientid}
			}
		};
		RegisterPlayerClientRpc(name, clientRpcParams);
	}
	
	[ClientRpc]
	private void RegisterPlayerClientRpc(string name, ClientRpcParams clientRpcParams = default)
	{
		// Once confirmed, the client passes its name and device identifier on through its Player
		// object.
		Player.instance.SetPlayerDataServerRpc(name, SystemInfo.deviceUniqueIdentifier);
		registerPanel.SetActive(false);
		lobbyPanel.SetActive(true);
	}
	
	[ServerRpc(RequireOwnership = false)]
	private void TextChangedServerRpc(ulong clientid, string text)
	{
		bool state = false;
		string statusText = "";
		
		ClientRpcParams clientRpcParams = new ClientRpcParams
		{
			Send = new ClientRpcSendParams
			{
				TargetClientIds = new ulong[]{clientid}
			}
		};
		
		// The name is looked up even when it is empty; the empty case is decided below.
		PlayerData data = dataService.GetPlayerName(text);

		if (text == "")
		{
			statusText = "<color=#FF0000>Player name can't be empty.</color>";
			state = false;
		}
		else
		{
			if (data == null)
			{
				statusText = "<color=#00FF00>Player name is avaliable.</color>";
				state = true;
			}
			else
			{
				statusText = "<color=#FF0000>Player name is not avaliable.</color>";
				state = false;
			}
		}

		TextChangedClientRpc(state, statusText, clientRpcParams);
	}

	[ClientRpc]
	private void TextChangedClientRpc(bool state, string statusText, ClientRpcParams clientRpcParams = default)
	{
		registerButton.interactable = state;
		statusT.text = statusText;
	}
	
	[ServerRpc(RequireOwnership = false)]
	private void CheckPlayerServerRpc(string hwid, ServerRpcParams serverRpcParams = default)
	{
		ulong clientid = serverRpcParams.Receive.SenderClientId;
		// A new service over the players and game queue databases is built on every check; later
		// RPCs use this instance.
		dataService = new SQLDataService("players.db", "gameQueue.db");
		PlayerData data = dataService.GetPlayer(hwid);
		ClientRpcParams clientRpcParams = new ClientRpcParams
		{
			Send = new ClientRpcSendParams
			{
				TargetClientIds = new ulong[]{clientid}
			}
		};
		if (data == null)
		{
			CheckPlayerClientRpc(0, "", clientRpcParams);
		} else
		{
			// The ban flag is stored as text, and bool.Parse accepts "True" or "False" in any
			// case.
			if (bool.Parse(data.isBanned))
			{
				Debug.Log($"{data.name} ({data.hwid}) is banned and was disconnected.");
				// The ban notice is sent before the disconnect so it is queued to the client
				// first.
				PlayerBannedClientRpc(clientRpcParams);
				NetworkManager.Singleton.DisconnectClient(clientid);
				return;
			}
			CheckPlayerClientRpc(1, data.name, clientRpcParams);
		}
	}
	
	[ClientRpc]
	private void CheckPlayerClientRpc(int state, string name, ClientRpcParams clientRpcParams = default)
	{
		// State 0 means the device is unknown and must register; state 1 means it is known and
		// goes straight to the lobby.
		if (state == 0)
			registerPanel.SetActive(true);
		else if (state == 1)
		{
			Player.instance.SetPlayerDataServerRpc(name, SystemInfo.deviceUniqueIdentifier);
			lobbyPanel.SetActive(true);
		}
	}

	[ClientRpc]
	private void PlayerBannedClientRpc(ClientRpcParams clientRpcParams = default)
	{
		Debug.Log($"You are banned. Disconnected.");
		NetworkManager.Singleton.Shutdown();
	}

	#region Local Game
    public void CreateLocalGame()
    {
        StartCoroutine(LocalGameTick());
    }

    private IEnumerator LocalGameTick()
    {
        // One local player entry, with the faction, color and team given as numbers.
        List<PlayerStartData> playerDatas = new List<PlayerStartData>();
        playerDatas.Add(new PlayerStartData{
            playerName = "Local Player",
            playerHwid = SystemInfo.deviceUniqueIdentifier,
            playerFaction = 0, // Allies
            playerColor = 1,
            playerTeam = 0
        });
        XMLGameQueue.instance.QueueGame("local", Utilities.GetDataDirectory("/"), 0, "Infinity Isle (2)", 7778, playerDatas);
        // Waits for local.xml to appear in the data directory, then loads the same map named in
        // the queued game.
        yield return new WaitUntil(() => Utilities.CheckIfFileExists(Utilities.GetDataDirectory("/"), "local.xml", false));
        SceneManager.LoadScene("Infinity Isle (2)");
    }
    #endregion
}
