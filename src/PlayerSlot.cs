/*
 * Networks one lobby slot. The server writes who holds the slot into NetworkVariables and pushes
 * dropdown option lists and selected indices to clients through client RPCs. A joining player
 * calls SetSlotDataServerRpc, which fills the slot and rebuilds each client's slot dropdown. Each
 * client then waits for the synced flag, unlocks its controls and pulls the server's current
 * selections. Dropdown edits go to the server, which applies open or close requests from the lobby
 * host and rebroadcasts the indices.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class PlayerSlot : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] private GameLobby gameLobby;
    /// <summary>
    /// The list is either [name, Open, Closed] when the slot is taken or [Open, Closed] when it is
    /// empty, so the meaning of an index depends on slotTaken.
    /// </summary>
    public TMP_Dropdown playerSlot;
    public TMP_Dropdown playerFaction;
    public TMP_Dropdown playerColor;
    public TMP_Dropdown playerTeam;

    [Header("Data")]
    public NetworkVariable<bool> isHost = new NetworkVariable<bool>();
    public NetworkVariable<bool> slotTaken = new NetworkVariable<bool>();
    public NetworkVariable<bool> slotClosed = new NetworkVariable<bool>();
    public NetworkVariable<ulong> playerid = new NetworkVariable<ulong>();
    public NetworkVariable<NetworkString> playerHwid = new NetworkVariable<NetworkString>();
    public NetworkVariable<NetworkString> playerName = new NetworkVariable<NetworkString>();

    [ServerRpc(RequireOwnership = false)]
    public void SetSlotDataServerRpc(bool isHost, ulong playerid, string playerName, string playerHwid)
    {
        // Returns early when networking has not started, as every RPC in this class does.
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        //if we're a Server assign the information immediately.
        //NetworkVariables are automatically synced to clients, no need to do via clientrpc.
        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            this.isHost.Value = isHost;
            this.slotTaken.Value = true;
            this.playerid.Value = playerid;
            this.playerHwid.Value = playerHwid;
            this.playerName.Value = playerName;

            // The NetworkVariables sync on their own, but the dropdown option list is not a synced
            // value, so every client rebuilds it here.
            SetSlotDataClientRpc(true, playerName);

            return;
        }
    }

    [ClientRpc]
    private void SetSlotDataClientRpc(bool slotTaken, string playerName)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        //if we're a Client assign the information once the data has been received.
        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            if (slotTaken == true)
            {
                playerSlot.options.Clear();
                playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = playerName });
                playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = "Open" });
                playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = "Closed" });
                playerSlot.RefreshShownValue();
                StartCoroutine(SetSlotDataTick());
            }
            if (slotTaken == false)
            {
                playerSlot.options.Clear();
                playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = "Open" });
                playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = "Closed" });
                playerSlot.RefreshShownValue();
            }
            return;
        }
    }

    private System.Collections.IEnumerator SetSlotDataTick()
    {
        // The client RPC can arrive before slotTaken has synced, so the coroutine waits until this
        // client sees it true before comparing playerid.
        yield return new WaitUntil(() => slotTaken.Value);

        if (NetworkManager.Singleton.LocalClientId == playerid.Value)
        {
            playerSlot.interactable = true;
            playerFaction.interactable = true;
            playerColor.interactable = true;
            playerTeam.interactable = true;
        }

        // The lobby host may open or close any slot, so it gets the slot dropdown on all of them,
        // not just its own.
        if (NetworkManager.Singleton.LocalClientId == gameLobby.hostid.Value)
        {
            foreach(PlayerSlot slot in gameLobby.slots)
            {
                slot.playerSlot.interactable = true;
            }
        }

        // Pulls the server's current dropdown indices so a late joiner shows what others already
        // picked.
        GetSlotDataServerRpc(NetworkManager.Singleton.LocalClientId);
    }

    // Player leaving the room, clear slot
    [ServerRpc(RequireOwnership = false)]
    public void ClearSlotServerRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        //if we're a Server clear the information immediately.
        //NetworkVariables are automatically synced to clients, no need to do via clientrpc.
        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            this.slotTaken.Value = false;
            this.slotClosed.Value = false;
            this.playerid.Value = 0;
            this.playerHwid.Value = "";
            this.playerName.Value = "";

            // Passing false makes every client rebuild the slot list in the two-entry [Open,
            // Closed] form.
            SetSlotDataClientRpc(false, "");

            return;
        }
    }

    /// <summary>
    /// Sends all four indices together, so any single dropdown change resends the full slot state.
    /// </summary>
    public void SlotIndexChanged()
    {
        SlotIndexChangedServerRpc(playerSlot.value, playerFaction.value, playerColor.value, playerTeam.value);
    }

    [ServerRpc(RequireOwnership = false)]
    private void SlotIndexChangedServerRpc(int playerSlotIndex, int playerFactionIndex, int playerColorIndex, int playerTeamIndex, ServerRpcParams serverRpcParams = default)
    {
        // The sender id is read from the RPC metadata rather than passed as an argument.
        ulong clientid = serverRpcParams.Receive.SenderClientId;
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            //host
            if (clientid == gameLobby.hostid.Value && (clientid != playerid.Value))
            {
                // Shifts an empty slot's index to match the taken layout. On a taken slot [name,
                // Open, Closed], index 2 means Closed. On an empty slot [Open, Closed], index 1
                // becomes 2 (Closed) and index 0 becomes 1 (Open). Index 0 on a taken slot, the
                // player's name, does nothing.
                switch (slotTaken.Value ? playerSlotIndex : playerSlotIndex + 1)
                {
                    case 1:
                        //open
                        SetSlotClosedServerRpc(false);
                        break;

                    case 2:
                        //closed
                        SetSlotClosedServerRpc(true);
                        break;

                    default:
                        break;
                }
            }
            //player
            //cant change settings for own slot
            else if (clientid == playerid.Value)
            {
                // The owner cannot change the slot entry itself, so it is forced back to 0, the
                // owner's name; faction, color and team still pass through.
                playerSlotIndex = 0;
            }

            // This runs for every sender, including one that is neither host nor owner, and it
            // broadcasts to all clients.
            SlotIndexChangedClientRpc(playerSlotIndex, playerFactionIndex, playerColorIndex, playerTeamIndex);

            return;
        }
    }

    [ClientRpc]
    private void SlotIndexChangedClientRpc(int playerSlotIndex, int playerFactionIndex, int playerColorIndex, int playerTeamIndex)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            // SetValueWithoutNotify keeps the dropdowns' change callbacks from firing while the
            // broadcast is applied.
            playerSlot.SetValueWithoutNotify(playerSlotIndex);
            playerFaction.SetValueWithoutNotify(playerFactionIndex);
            playerColor.SetValueWithoutNotify(playerColorIndex);
            playerTeam.SetValueWithoutNotify(playerTeamIndex);

            playerSlot.RefreshShownValue();
            playerFaction.RefreshShownValue();
            playerColor.RefreshShownValue();
            playerTeam.RefreshShownValue();

            return;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void SetSlotClosedServerRpc(bool state)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            // The return-to-lobby call goes only to the slot's current holder, before the slot is
            // wiped.
            ulong[] sendto = new ulong[1] { playerid.Value };
            ClientRpcParams clientRpcParams = new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = sendto } };

            gameLobby.ReturnToLobbyClientRpc(clientRpcParams);

            // Clearing resets slotClosed to false, so the requested state must be written after
            // it.
            ClearSlotServerRpc();
            slotClosed.Value = state;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void GetSlotDataServerRpc(ulong clientid)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            ulong[] sendto = new ulong[1] { clientid };
            ClientRpcParams clientRpcParams = new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = sendto } };

            // Replies with the server's own dropdown indices, only to the client that asked.
            GetSlotDataClientRpc(playerSlot.value, playerFaction.value, playerColor.value, playerTeam.value, clientRpcParams);
        }
    }

    [ClientRpc]
    private void GetSlotDataClientRpc(int playerSlotIndex, int playerFactionIndex, int playerColorIndex, int playerTeamIndex, ClientRpcParams clientRpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            // The list is rebuilt from the synced slotTaken and playerName, so the index that
            // follows lands on the same layout the server used.
            playerSlot.options.Clear();
            if (slotTaken.Value)
            {
                playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = playerName.Value.ToString() });
            }
            playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = "Open" });
            playerSlot.options.Add(new TMP_Dropdown.OptionData() { text = "Closed" });

            // Unlike SlotIndexChangedClientRpc, these assignments go through the value property,
            // which raises the dropdowns' change events.
            playerSlot.value = playerSlotIndex;
            playerFaction.value = playerFactionIndex;
            playerColor.value = playerColorIndex;
            playerTeam.value = playerTeamIndex;

            playerSlot.RefreshShownValue();
            playerFaction.RefreshShownValue();
            playerColor.RefreshShownValue();
            playerTeam.RefreshShownValue();

            return;
        }
    }
}
