/*
 * Sets up the networked session once this instance is running as host or client. The host spawns
 * this object, caps its frame rate and publishes its frame rate, and every instance registers
 * connection callbacks. When the host sees a client connect, it sends that client one RPC per
 * queued player entry. The client acts only on the entry whose hwid equals its own device
 * identifier, then waits for game and player state before reporting its arrival to GameStart.
 * playerData must be filled, as GameStart does, before clients connect, or no entries are sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;

public class GameMultiplayerManager : NetworkBehaviour
{
    public static GameMultiplayerManager instance;
    /// <summary>
    /// Written only on the host, by ServerFPS, once per second.
    /// </summary>
    public NetworkVariable<float> serverFps = new NetworkVariable<float>();
    public List<PlayerStartData> playerData = new List<PlayerStartData>();
    public List<Unit> allUnits = new List<Unit>();

    private void Start()
    {
        StartCoroutine(InitManager());
    }

    private IEnumerator InitManager()
    {
        // The Netcode flags stay false until StartHost or StartClient is called, so setup polls
        // each frame instead of running straight from Start.
        yield return new WaitUntil(() =>
        {
            return (IsHost || IsClient);
        });

        instance = this;

        //Server Config
        if (IsHost)
        {
            NetworkObject networkObject = GetComponent<NetworkObject>();

            // The guard keeps Spawn from running a second time if the object was already spawned
            // with the scene.
            if (!networkObject.IsSpawned)
            {
                networkObject.Spawn();
            }

            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 1;
            StartCoroutine(ServerFPS());
        }

        //API
        NetworkManager.Singleton.ConnectionApprovalCallback = ApproveConnection;
        // The approval callback set above takes effect on the host; these three subscriptions are
        // removed again in OnDestroy.
        NetworkManager.Singleton.OnClientConnectedCallback += OnPlayerConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnPlayerDisconnected;
        NetworkManager.Singleton.OnServerStarted += OnServerStarted;
    }

    private void OnDestroy()
    {
        // NetworkManager.Singleton may already be gone at shutdown, and then there is nothing to
        // unsubscribe.
        if (NetworkManager.Singleton == null) return;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnPlayerConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback -= OnPlayerDisconnected;
        NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
    }

    private void OnServerStarted()
    {

    }

    private void ApproveConnection(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        // Every request is approved with the default player prefab, placed 125 units up and
        // pitched 50 degrees down.
        response.Approved = true;
        response.CreatePlayerObject = true;
        response.PlayerPrefabHash = null;
        response.Position = new Vector3(0, 125, 0);
        response.Rotation = Quaternion.Euler(50, 0, 0);
        response.Pending = false;
    }

    private void OnPlayerConnected(ulong clientid)
    {
        //Spawn Player
        if (IsHost)
        {
            // Runs on the host and turns the new client's id into client RPCs aimed only at that
            // client.
            InitPlayerServerRpc(clientid);
        }
    }

    private void OnPlayerDisconnected(ulong clientid)
    {
        // Client id 0 is the host's own id in Netcode, so only remote disconnects are logged.
        if (clientid != 0)
        {
            Debug.Log(string.Format("Client disconnected with ID: {0}", clientid));
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void InitPlayerServerRpc(ulong clientid)
    {
        ulong[] clients = new ulong[1];
        clients[0] = clientid;
        ClientRpcParams clientRpcParams = new ClientRpcParams();
        clientRpcParams.Send = new ClientRpcSendParams();
        // Targeting only the newly connected client keeps other clients from receiving its start
        // data.
        clientRpcParams.Send.TargetClientIds = clients;

        // Example: three queued entries with hwids A, B and C give three RPCs, and a client whose
        // device id is B acts only on the second.
        foreach (PlayerStartData player in playerData)
        {
            if (player.playerHwid != null)
            {
                InitPlayerClientRpc(clientid, player.playerHwid, player.playerName, clientRpcParams);
            }
        }
    }

    [ClientRpc]
    private void InitPlayerClientRpc(ulong clientid, string hwid, string name, ClientRpcParams clientRpcParams = default)
    {
        if (string.Equals(hwid, SystemInfo.deviceUniqueIdentifier))
        {
            // Sends the name and device id through the local player's server RPC; InitPlayer then
            // waits for those values to come back through the player's network variables.
            Player.instance.SetPlayerDataServerRpc(name, SystemInfo.deviceUniqueIdentifier);
            StartCoroutine(InitPlayer(clientid));
        }
    }

    private IEnumerator InitPlayer(ulong clientid)
    {
        yield return new WaitUntil(() =>
        {
            return GameStart.instance != null;
        });
        yield return new WaitUntil(() =>
        {
            return GameStart.instance.readyForConnections.Value;
        });
        yield return new WaitUntil(() =>
        {
            return Player.instance != null;
        });
        yield return new WaitUntil(() =>
        {
            return Player.instance.playerName.Value != "";
        });
        yield return new WaitUntil(() =>
        {
            return Player.instance.playerHwid.Value != "";
        });

        // Passing true lowers playerConnections, which GameStart.WaitForPlayers waits to see reach
        // zero before it declares the game ready.
        GameStart.instance.ChangeConnectionCountServerRpc(true);

        Rpcs.SendLog(string.Format("Client connected with ID: {0} ({1} - {2})", clientid, Player.instance.playerName.Value, Player.instance.playerHwid.Value));
    }

    private IEnumerator ServerFPS()
    {
        while (true)
        {
            // Example: an unscaled frame of 1/60 s gives 60; the result is truncated to a whole
            // number before it is stored.
            serverFps.Value = (int)(1f / Time.unscaledDeltaTime);
            yield return new WaitForSeconds(1);
        }
    }
}
