/*
 * Runs a networked pre-game lobby of eight seats. JoinGame asks the server to seat the caller in
 * the first open slot, and taking slot one sets hostid. StartGame goes through a server RPC
 * checked against hostid; StartGameTick then collects slot data, writes a database queue and an
 * XML queue file, waits for the file, enqueues the game with LobbyManager and sends only seated
 * clients to the map. Leaving clears the sender's slot, and a host leaving clears every slot and
 * starts a coroutine that removes the game once all slots are free.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class GameLobby : NetworkBehaviour
{
  /// <summary>
  /// The eight fixed seats are tried in this order by AddPlayerServerRpc, and player1 is the host
  /// seat.
  /// </summary>
  [SerializeField]
  private PlayerSlot player1;

  [SerializeField]
  private PlayerSlot player2;

  [SerializeField]
  private PlayerSlot player3;

  [SerializeField]
  private PlayerSlot player4;

  [SerializeField]
  private PlayerSlot player5;

  [SerializeField]
  private PlayerSlot player6;

  [SerializeField]
  private PlayerSlot player7;

  [SerializeField]
  private PlayerSlot player8;

  /// <summary>
  /// Kept separately from player1 to player8; used for slot data requests, clearing, and the start
  /// data, whose arrays are sized from its Count.
  /// </summary>
  [Header("Players")]
  public List<PlayerSlot> slots = new();

  [Header("Map Selection")]
  [SerializeField]
  private TMP_Dropdown mapSelection;

  [SerializeField]
  private Image mapPreview;

  [Header("References")]
  [SerializeField]
  private List<string> maps = new List<string>();

  [Header("Data")]
  [ReadOnly]
  public NetworkVariable<NetworkString> gameName = new(new NetworkString { });

  [ReadOnly]
  public NetworkVariable<int> gameid = new();

  /// <summary>
  /// Set on the server to the client id that took slot one; both StartGame and StartGameServerRpc
  /// compare against it.
  /// </summary>
  [ReadOnly]
  public NetworkVariable<ulong> hostid = new();

  [Header("References")]
  [SerializeField] 
  private Button startGameButton;

  [SerializeField] 
  private TextMeshProUGUI gameNameHeader;

  [SerializeField]
  private TMP_InputField chatInput;

  [SerializeField]
  private GameObject chatContent;

  private void Awake()
  {
    if(IsHost)
    {
      if (gameid.Value != 0) gameid.Value = 0;
    }
  }

  private void Start()
  {
    if(IsHost) StartCoroutine(CheckLobby());

    // A sorting order of -9999 keeps the lobby canvas behind others until JoinGame raises it to 0.
    GetComponentInChildren<Canvas>().sortingOrder = -9999;

    foreach(string map in maps)
    {
      // Options are added after any the dropdown already has, so dropdown indices line up with
      // maps only if it starts empty.
      mapSelection.options.Add(new TMP_Dropdown.OptionData() { text = map });
    }

  }

  private void Update()
  {
    if(IsLocalPlayer)
    {
      if(Input.GetKeyDown(KeyCode.Return))
      {
        if (chatInput.text != "")
        {

        }
      }
    }
  }

  IEnumerator CheckLobby()
  {
    bool loop = true;
    while (loop)
    {
      yield return new WaitUntil(() => gameid.Value != 0);
      yield return new WaitForSeconds(1f);
    }
  }

  public void JoinGame(bool isHost)
  {
    var playerid = NetworkManager.Singleton.LocalClientId;

    gameObject.GetComponentInChildren<Canvas>().sortingOrder = 0;

    if (isHost)
    {
      startGameButton.interactable = true;
    }

    // Seating is decided on the server; the name and hwid sent come from the local Player
    // instance.
    AddPlayerServerRpc(isHost, Player.instance.playerName.Value, Player.instance.playerHwid.Value);    


    if (!isHost)
    {
      mapSelection.interactable = false;
    }

    foreach (var slot in slots)
    {
      // Each slot is asked to send its current data to this client.
      slot.GetSlotDataServerRpc(playerid);
    }

    // An untaken slot one means there is no host, so a joining non-host logs this and asks to
    // leave.
    if (!player1.slotTaken.Value && !isHost)
    {
      Rpcs.SendLog("Host was not avaliable or missing, sent back to lobby.");
      LeaveGameServerRpc();
    }

    gameNameHeader.text = gameName.Value;
  }

  public void StartGame()
  {
    // Only the client whose id matches hostid proceeds, and the button is disabled so the request
    // is sent once.
    if(NetworkManager.Singleton.LocalClientId == hostid.Value)
    {
      startGameButton.interactable = false;
      startGameButton.GetComponentInChildren<TextMeshProUGUI>().text = "Starting... Waiting for Server.";
      StartGameServerRpc();
    }
  }

  [ServerRpc(RequireOwnership = false)]
  private void StartGameServerRpc(ServerRpcParams serverRpcParams = default)
  {
    // Ownership is not required, so any client can call this; the sender check limits starting to
    // the host.
    if (serverRpcParams.Receive.SenderClientId != hostid.Value) return;
    StartCoroutine(StartGameTick());
  }

  IEnumerator StartGameTick()
  {
    // clientRpcParams holds a reference to this list, so the ids added in the loop below become
    // the targets of StartGameClientRpc.
    List<ulong> clients = new();
    ClientRpcParams clientRpcParams = new()
    {
      Send = new ClientRpcSendParams
      {
        TargetClientIds = clients
      }
    };

    List<PlayerStartData> playerStartData = new();

    foreach (var slot in slots)
    {
      // A slot counts as seated when its hwid is non-empty; with slots 1 and 3 filled,
      // playerStartData and clients each end up with two entries.
      if (slot.playerHwid.Value != "")
      {
        PlayerStartData data = new PlayerStartData()
        {
          playerName = slot.playerName.Value,
          playerHwid = slot.playerHwid.Value,
          playerFaction = slot.playerFaction.value,
          playerColor = slot.playerColor.value,
          playerTeam = slot.playerTeam.value
        };
        playerStartData.Add(data);

        clients.Add(slot.playerid.Value); 
      }
    }

    // These parallel arrays cover every slot, empty ones included, at the same index as in slots.
    string[] playerNames = new string[slots.Count];
    string[] playerHwids = new string[slots.Count];
    int[] playerFactions = new int[slots.Count];
    int[] playerColors = new int[slots.Count];
    int[] playerTeams = new int[slots.Count];

    for (int i = 0; i < slots.Count; i++)
    {
      PlayerSlot slot = slots[i];
      playerNames[i] = slot.playerName.Value;
      playerHwids[i] = slot.playerHwid.Value;
      playerFactions[i] = slot.playerFaction.value;
      playerColors[i] = slot.playerColor.value;
      playerTeams[i] = slot.playerTeam.value;
    }

    // Port 7778 here is the same port given to the XML queue and to the clients below.
    SQLDataService db = new SQLDataService("players.db", "gameQueue.db");
    db.CreateGameQueue(gameid.Value, gameName.Value, mapSelection.options[mapSelection.value].text, 7778,
      playerNames, playerHwids, playerFactions, playerColors, playerTeams);

    yield return new WaitForSeconds(1f);
    XMLGameQueue.instance.QueueGame(gameid.Value.ToString(), Utilities.GetDataDirectory(Utilities.GameQueuePath),
      gameid.Value, mapSelection.options[mapSelection.value].text, 7778, playerStartData);

    // Enqueuing and sending clients wait until "<gameid>.xml" exists in the game queue directory.
    yield return new WaitUntil(() => Utilities.CheckIfFileExists(Utilities.GetDataDirectory(Utilities.GameQueuePath), gameid.Value.ToString() + ".xml", false));
    LobbyManager.instance.gameQueue.Enqueue(gameid.Value);

    StartGameClientRpc(mapSelection.options[mapSelection.value].text, 7778, clientRpcParams);
  }

  [ClientRpc]
  private void StartGameClientRpc(string mapName, ushort port, ClientRpcParams clientRpcParams = default)
  {
    SendClientToGame.instance.SendClient(mapName, port);
    startGameButton.GetComponentInChildren<TextMeshProUGUI>().text = "Starting... Waiting for Server.";
  }

  [ServerRpc(RequireOwnership = false)]
  private void AddPlayerServerRpc(bool isHost, string playerName, string playerHwid, ServerRpcParams serverRpcParams = default)
  {
    // The seat is keyed by the sender id from the RPC params, not by anything the caller passes.
    ulong playerid = serverRpcParams.Receive.SenderClientId;
    Debug.Log($"{playerName} joined game: {gameName.Value} (Game ID: {gameid.Value.ToString()})");

    // The first slot that is neither taken nor closed is used; with slot 1 taken and slot 2
    // closed, the player goes to slot 3.
    if (!player1.slotTaken.Value && !player1.slotClosed.Value) //if slot is not taken, take it.
    {
      player1.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
      hostid.Value = playerid;
    }
    else if (!player2.slotTaken.Value && !player2.slotClosed.Value)
    {
      player2.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else if (!player3.slotTaken.Value && !player3.slotClosed.Value)
    {
      player3.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else if (!player4.slotTaken.Value && !player4.slotClosed.Value)
    {
      player4.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else if (!player5.slotTaken.Value && !player5.slotClosed.Value)
    {
      player5.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else if (!player6.slotTaken.Value && !player6.slotClosed.Value)
    {
      player6.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else if (!player7.slotTaken.Value && !player7.slotClosed.Value)
    {
      player7.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else if (!player8.slotTaken.Value && !player8.slotClosed.Value)
    {
      player8.SetSlotDataServerRpc(isHost, playerid, playerName, playerHwid);
    }
    else
    {
      // With all eight slots taken or closed the request is dropped and the client gets no reply.
      return;
    }
  }

 public void LeaveGame()
 {
    LeaveGameServerRpc();
 }
 

  [ServerRpc(RequireOwnership = false)]
  private void LeaveGameServerRpc(ServerRpcParams serverRpcParams = default)
  {
    ulong clientid = serverRpcParams.Receive.SenderClientId;

    ulong[] clients = {};
    ClientRpcParams clientRpcParams = new ClientRpcParams
    {
      Send = new ClientRpcSendParams
      {
        TargetClientIds = clients
      }
    };

    // If the leaver holds slot one, all eight slot ids are targeted, every slot is cleared, those
    // clients return to the lobby and the empty-lobby check starts.
    if (player1.playerid.Value == clientid) 
    {
      clients = new ulong[8] {
        player1.playerid.Value, player2.playerid.Value, player3.playerid.Value, player4.playerid.Value,
        player5.playerid.Value, player6.playerid.Value, player7.playerid.Value, player8.playerid.Value,
      };
      // Assigning the field is needed because the params were built with the earlier empty array,
      // and replacing the local variable alone would not change them.
      clientRpcParams.Send.TargetClientIds = clients;

      foreach (PlayerSlot slot in slots) slot.ClearSlotServerRpc();

      ReturnToLobbyClientRpc(clientRpcParams);
      StartCoroutine(CheckLobbySlots());
    }

    // Any other slot whose id matches the leaver is cleared.
    if (player2.playerid.Value == clientid) player2.ClearSlotServerRpc();
    if (player3.playerid.Value == clientid) player3.ClearSlotServerRpc();
    if (player4.playerid.Value == clientid) player4.ClearSlotServerRpc();
    if (player5.playerid.Value == clientid) player5.ClearSlotServerRpc();
    if (player6.playerid.Value == clientid) player6.ClearSlotServerRpc();
    if (player7.playerid.Value == clientid) player7.ClearSlotServerRpc();
    if (player8.playerid.Value == clientid) player8.ClearSlotServerRpc();

    // The leaver is sent back on its own as well, so a leaving host receives
    // ReturnToLobbyClientRpc twice.
    clients = new ulong[1] { clientid };

    clientRpcParams = new ClientRpcParams
    {
      Send = new ClientRpcSendParams
      {
        TargetClientIds = clients
      }
    };

    ReturnToLobbyClientRpc(clientRpcParams);
  }

  IEnumerator CheckLobbySlots()
  {
    bool loop = true;
    while(loop)
    {
      // Checks once per second; any taken slot skips the rest, and only when all eight are free is
      // the game removed through LobbyManager.
      yield return new WaitForSeconds(1f);

      if (player1.slotTaken.Value) continue;
      if (player2.slotTaken.Value) continue;
      if (player3.slotTaken.Value) continue;
      if (player4.slotTaken.Value) continue;
      if (player5.slotTaken.Value) continue;
      if (player6.slotTaken.Value) continue;
      if (player7.slotTaken.Value) continue;
      if (player8.slotTaken.Value) continue;

      Debug.Log($"Game removed because there is no host. - GameID: {gameid.Value}");
      LobbyManager.instance.RemoveGame(gameid.Value, this.gameObject);
    }


  }

  [ClientRpc]
  public void ReturnToLobbyClientRpc(ClientRpcParams clientRpcParams = default)
  {
    // Brings back the main lobby panel and the join and create buttons, then pushes this lobby's
    // canvas back behind with -9999.
    UI_MainMenu.instance.lobbyPanel.SetActive(true);
    LobbyManager.instance.SetJoinInteractable(true);
    LobbyManager.instance.createGameButton.interactable = true;

    GetComponentInChildren<Canvas>().sortingOrder = -9999;
  }

  public void ChangeMap()
  {
    // Sends the local dropdown index; the server relays it to all clients, which set the value and
    // refresh the shown label.
    ChangeMapServerRpc(mapSelection.value);
  }

  [ServerRpc(RequireOwnership = false)]
  private void ChangeMapServerRpc(int index)
  {
    ChangeMapClientRpc(index);
  }

  [ClientRpc]
  private void ChangeMapClientRpc(int index)
  {
    mapSelection.value = index;
    mapSelection.RefreshShownValue();
  }
}
