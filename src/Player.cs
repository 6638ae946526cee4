/*
 * Networked player object. The local copy registers itself as Player.instance and, once a second,
 * measures frame rate, ping to the master server address and RPC round-trip time. Copies belonging
 * to other players hide their HUD. Name, hwid and colour are set through server RPCs that the
 * owner must call, and then replicate to every client.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class Player : NetworkBehaviour {
    public static Player instance;

    [Header("References")]
    [SerializeField] private GameObject playerHud;

    public UI_ProductionTab productionTab;

    public float fps;
    public float ping;
    /// <summary>
    /// Round-trip time in milliseconds of the most recent echoed RPC.
    /// </summary>
    public float rpcPing;

    public NetworkVariable<NetworkString> playerName = new();
    public NetworkVariable<NetworkString> playerHwid = new();
    public NetworkVariable<Color32> playerColor = new();

    // Start is called before the first frame update
    private IEnumerator Start() {
        // Retries every 0.1 s for up to 15 s, about 150 tries. Non-local copies keep hiding their
        // HUD until the limit is reached.
        var loop = true;
        float current = 0;
        var maxTime = 15;

        while (loop) {
            if (IsLocalPlayer) {
                instance = this;
                StartCoroutine(FPS());
                StartCoroutine(Ping());
                StartCoroutine(RPCPing());
                // While a lobby exists, the HUD stays hidden even for the local player.
                if (LobbyManager.instance != null) playerHud.SetActive(false);

                loop = false;
            }
            else {
                playerHud.SetActive(false);
            }

            yield return new WaitForSeconds(0.1f);
            current += 0.1f;
            if (current >= maxTime) loop = false;
        }
    }

    private IEnumerator FPS() {
        while (true) {
            // Uses the last frame's time once a second, so a frame of 0.016 s gives 62.5,
            // truncated to 62.
            fps = (int) (1f / Time.unscaledDeltaTime);
            yield return new WaitForSeconds(1);
        }
    }

    private IEnumerator Ping() {
        string address = XMLMasterServer.LoadAddress(Utilities.GetDataDirectory(""));
        while (true) {
            // A fresh Ping is made each round and awaited before the one-second pause.
            UnityEngine.Ping pingAddress = new UnityEngine.Ping(address);
            yield return new WaitUntil(() => pingAddress.isDone);
            ping = pingAddress.time;
            yield return new WaitForSeconds(1);
        }
    }
    
    private IEnumerator RPCPing() {
        while(true) {
            // Sends the local clock time; RequireOwnership is false on the receiving RPC.
            SendRPCCheckServerRpc(NetworkManager.Singleton.LocalClientId, System.DateTime.Now);
            yield return new WaitForSeconds(1);
        }
    }

    [ServerRpc]
    public void SetPlayerDataServerRpc(string playerName, string hwid) {
        this.playerName.Value = playerName;
        playerHwid.Value = hwid;
    }

    [ServerRpc]
    public void SetPlayerColorServerRpc(Color32 color) {
        playerColor.Value = color;
    }

    [ServerRpc(RequireOwnership = false)]
    private void SendRPCCheckServerRpc(ulong clientid, System.DateTime time) {
        var clientRpcParams = new ClientRpcParams {
            Send = new ClientRpcSendParams {
                TargetClientIds = new[] {
                    clientid
                }
            }
        };
        SendRPCCheckClientRpc(time, clientRpcParams);
    }
    
    [ClientRpc]
    private void SendRPCCheckClientRpc(System.DateTime time, ClientRpcParams clientRpcParams = default) {
        // The server echoes the timestamp only to the sender, so the difference is a round trip
        // measured on one clock: sent at 12.000 s and back at 12.045 s gives 45 ms.
        rpcPing = (float)(System.DateTime.Now - time).TotalMilliseconds;
    }
}
