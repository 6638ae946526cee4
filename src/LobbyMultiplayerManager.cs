/*
 * Handles Netcode connections for the lobby. Every join request is approved and gets a player
 * object at the origin. When a client connects, the host relays its own application version
 * through a server RPC and then a client RPC aimed at that client. The client then runs a
 * coroutine that waits for its local Player to be ready, logs the connection and warns on a
 * version mismatch. After that it checks the connection every five seconds and shows the
 * disconnected panel once the connection is gone.
 */
using Unity.Netcode;
using UnityEngine;

public class LobbyMultiplayerManager : NetworkBehaviour {
    public static LobbyMultiplayerManager instance;
    public Coroutine checkConnection;

    private void Start() {
        instance = this;

        // Plain assignment, because the approval callback is a single delegate that returns its
        // verdict through the response object.
        NetworkManager.Singleton.ConnectionApprovalCallback = ApproveConnection;
        NetworkManager.Singleton.OnClientConnectedCallback += OnPlayerConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnPlayerDisconnected;
        NetworkManager.Singleton.OnServerStarted += OnServerStarted;
    }

    private void OnDestroy() {
        // The NetworkManager may already be gone during scene teardown, and unsubscribing from a
        // destroyed manager would fail.
        if (NetworkManager.Singleton == null) return;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnPlayerConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback -= OnPlayerDisconnected;
        NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
    }

    private void OnServerStarted() { }

    private void ApproveConnection(NetworkManager.ConnectionApprovalRequest request,
        NetworkManager.ConnectionApprovalResponse response) {
        response.Approved = true;
        response.CreatePlayerObject = true;
        // A null hash makes Netcode spawn its default player prefab.
        response.PlayerPrefabHash = null;
        response.Position = new Vector3(0, 0, 0);
        response.Rotation = Quaternion.identity;
        response.Pending = false;
    }

    private void OnPlayerConnected(ulong clientid) {
        // Only the host reacts, and it sends its own Application.version so the joining client can
        // compare it with its own.
        if (IsHost) InitPlayerServerRpc(clientid, Application.version);
    }

    private void OnPlayerDisconnected(ulong clientid) {
        // Client ID 0 is the host itself, so only remote disconnects are logged.
        if (clientid != 0) {
            Debug.Log(string.Format("Client disconnected with ID: {0}", clientid));
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void InitPlayerServerRpc(ulong clientid, string version) {
        // The reply goes only to the connecting client, so other clients never start a second
        // check.
        var clientRpcParams = new ClientRpcParams {
            Send = new ClientRpcSendParams {
                TargetClientIds = new[] { clientid }
            }
        };
        InitPlayerClientRpc(clientid, version, clientRpcParams);
    }

    [ClientRpc]
    private void InitPlayerClientRpc(ulong clientid, string version,
        ClientRpcParams clientRpcParams = default) {
        // Skips the host's own ID 0, so only remote clients run the connection check.
        if (clientid != 0) {
            checkConnection = StartCoroutine(CheckConnection(clientid, version));
        }
    }

    private System.Collections.IEnumerator CheckConnection(ulong clientid,
        string version) {
        // The local Player must have set its static instance and the connection must be up before
        // its network variables can be read.
        yield return new WaitUntil(() => Player.instance != null &&
                                         NetworkManager.Singleton
                                             .IsConnectedClient);
        // The hwid starts empty and becomes non-empty once the server has set it and it has
        // replicated, so the log line includes it.
        yield return new WaitUntil(() => Player.instance.playerHwid.Value != "");

        Rpcs.SendLog(string.Format("Client connected with ID: {0} ({1} - {2})",
            clientid, Player.instance.playerName.Value,
            Player.instance.playerHwid.Value));

        if (version != Application.version) Debug.Log("WARNING: Version mismatch.");

        // Never ends on its own; it keeps running until the object is destroyed or the coroutine
        // is stopped through checkConnection.
        while (true) {
            yield return new WaitForSeconds(5);
            if (!NetworkManager.Singleton.IsConnectedClient) {
                // A connection lost during a deliberate shutdown is not reported as a disconnect.
                if (!NetworkManager.Singleton.ShutdownInProgress) {
                    UI_MainMenu.instance.SetMainMenuVisibility(true);
                    UI_MainMenu.instance.lobbyPanel.SetActive(false);
                    UI_MainMenu.instance.disconnectedPanel.SetActive(true);
                    Debug.Log("Disconnected from Master Server.");
                }
            }
        }
    }
}
