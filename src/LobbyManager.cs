/*
 * Keeps a networked list of hosted games, shown as buttons, in step between the host and its
 * clients, and launches queued games as separate processes. Start runs three loops. The host
 * broadcasts every spawned GameLobby each second so peers add missing buttons. Non-host clients
 * ask the server about each listed id so they can drop buttons the server no longer has. The host
 * drains gameQueue. Creating a game spawns a GameLobby on the server and tells only the requesting
 * client to join once its button exists. The games dictionary, keyed by game id, is the state
 * every path reads and removes from.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyManager : NetworkBehaviour
{
    #region References
    [Header("References")]
    [SerializeField] GameObject gamesPanel;
    [SerializeField] GameObject buttonPrefab;
    [SerializeField] GameObject hostedLobbyPrefab;
    /// <summary>
    /// Each peer's own list of game buttons, keyed by game id. The RPCs below add to it and remove
    /// from it.
    /// </summary>
    public Dictionary<int, Button> games = new Dictionary<int, Button>();
    public Button createGameButton;
    public static LobbyManager instance;
    /// <summary>
    /// Each queued id needs a matching "&lt;id&gt;.xml" file in the queue directory, because
    /// GameQueueTick renames that file.
    /// </summary>
    public Queue<int> gameQueue = new Queue<int>();
    #endregion
    void Start()
    {
        instance = this;
        StartCoroutine(RefreshGamesServer());
        StartCoroutine(RefreshGamesClient());
        StartCoroutine(GameQueueTick());

        createGameButton.onClick.AddListener(() =>
        {
            CreateGame();
        });
    }

    #region RefreshGames

    IEnumerator RefreshGamesServer()
    {
        // Without this wait IsHost is still false and the loop would end on its first pass.
        yield return new WaitUntil(() => IsHost || IsServer || IsClient);
        bool loop = true;
        while (loop)
        {
            // A server that is not also a host leaves here without sending anything.
            if (!IsHost)
            {
                loop = false;
                break;
            }

            RefreshGamesServerRpc();

            yield return new WaitForSeconds(1);
        }
    }

    IEnumerator RefreshGamesClient()
    {
        yield return new WaitUntil(() => IsHost || IsServer || IsClient);
        yield return new WaitUntil(() => LobbyMultiplayerManager.instance != null);
        yield return new WaitUntil(() => UI_MainMenu.instance != null);
        bool loop = true;
        while (loop)
        {
            // The host is also a client but already holds the server's dictionary, so only pure
            // clients poll.
            if (!IsClient || (IsClient && IsHost))
            {
                loop = false;
                break;
            }

            foreach (var game in games)
            {
                // One RPC per listed game each second, so five buttons mean five requests a
                // second.
                ClientRefreshServerRpc(NetworkManager.Singleton.LocalClientId, game.Key);
            }

            yield return new WaitForSeconds(1);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void ClientRefreshServerRpc(ulong clientid, int gameid)
    {
        var clientParam = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientid }
            }
        };

        // The server replies only when it no longer knows the id, and only to the client that
        // asked.
        if (!games.ContainsKey(gameid))
        {
            ClientRefreshClientRpc(gameid, clientParam);
        }
    }

    [ClientRpc]
    void ClientRefreshClientRpc(int gameid, ClientRpcParams clientRpcParams = default)
    {
        // This guard makes duplicate or late replies harmless.
        if (!games.ContainsKey(gameid)) return;
        Destroy(games[gameid].gameObject);
        games.Remove(gameid);
    }

    [ServerRpc(RequireOwnership = false)]
    void RefreshGamesServerRpc()
    {
        foreach (var lobby in GameObject.FindObjectsOfType<GameLobby>())
            RefreshGamesClientRpc(lobby.gameid.Value, lobby.gameName.Value);
    }

    [ClientRpc]
    void RefreshGamesClientRpc(int gameid, string gameName)
    {
        // Repeated broadcasts of the same lobby are skipped here, so no duplicate buttons are
        // made.
        if (!games.ContainsKey(gameid))
        {
            Button button = CreateButton(gameid, gameName, false);
            games.Add(gameid, button);
        }
    }

    #endregion

    #region CreateGame

    public void CreateGame()
    {
        UI_MainMenu.instance.lobbyPanel.SetActive(false);

        // The player's name becomes the game name. The button is disabled so one player cannot
        // queue several creations.
        CreateGameServerRpc(NetworkManager.Singleton.LocalClientId, Player.instance.playerName.Value, false);
        createGameButton.interactable = false;
    }

    [ServerRpc(RequireOwnership = false)]
    void CreateGameServerRpc(ulong clientid, string gameName, bool isHost)
    {
        int gameguid = Utilities.CreateGuid();
        GameObject lobbyGO = Instantiate(hostedLobbyPrefab);
        GameLobby lobby = lobbyGO.GetComponent<GameLobby>();
        NetworkObject networkObject = lobbyGO.GetComponent<NetworkObject>();
        // The lobby must be spawned before its network variables are assigned.
        if (!networkObject.IsSpawned)
            networkObject.Spawn();

        lobby.gameid.Value = gameguid;
        lobby.gameName.Value = gameName;

        // isHost arrives as false from CreateGame, so this button's click joins as a non-host.
        Button button = CreateButton(gameguid, gameName, isHost);
        games.Add(gameguid, button);

        var clientParam = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientid }
            }
        };
        CreateGameClientRpc(gameguid, clientParam);
    }

    [ClientRpc]
    void CreateGameClientRpc(int gameid, ClientRpcParams clientRpcParams = default)
    {
        // A remote client only gets the button from a later RefreshGamesClientRpc broadcast, up to
        // about a second later, so joining waits for it.
        StartCoroutine(JoinGameTick(gameid));
    }

    #endregion

    IEnumerator JoinGameTick(int gameid)
    {
        yield return new WaitUntil(() => games.ContainsKey(gameid));
        JoinGame(gameid, true);
    }

    void JoinGame(int gameid, bool isHost)
    {
        // All join buttons are disabled first. If no lobby matches the id, they stay disabled.
        SetJoinInteractable(false);

        foreach (GameLobby lobby in GameObject.FindObjectsOfType<GameLobby>())
        {
            if (lobby.gameid.Value == gameid)
            {
                UI_MainMenu.instance.lobbyPanel.SetActive(false);
                lobby.JoinGame(isHost);
                break;
            }
        }
    }

    Button CreateButton(int gameid, string gameName, bool isHost)
    {
        GameObject buttonGO = Instantiate(buttonPrefab);
        Button button = buttonGO.GetComponent<Button>();
        TextMeshProUGUI buttonText = buttonGO.GetComponentInChildren<TextMeshProUGUI>();
        // The listener captures gameid and isHost at creation time.
        button.onClick.AddListener(() =>
        {
            JoinGame(gameid, isHost);
        });
        buttonText.text = gameName;
        button.transform.SetParent(gamesPanel.transform);
        button.transform.position = Vector3.zero;

        return button;
    }

    /// <summary>
    /// Server-side removal: despawn the lobby, destroy the local button, notify clients, then drop
    /// the entry. An id missing from games throws KeyNotFoundException at the indexer.
    /// </summary>
    public void RemoveGame(int gameid, GameObject hostedLobby)
    {
        hostedLobby.GetComponent<NetworkObject>().Despawn();

        Destroy(games[gameid].gameObject);
        RemoveGameClientRpc(gameid);
        games.Remove(gameid);
    }

    [ClientRpc]
    void RemoveGameClientRpc(int gameid)
    {
        if (!games.ContainsKey(gameid)) return;
        Destroy(games[gameid].gameObject);
        games.Remove(gameid);
    }

    public void SetJoinInteractable(bool state)
    {
        foreach (var game in games)
            game.Value.interactable = state;
    }

    IEnumerator GameQueueTick()
    {
        yield return new WaitUntil(() => NetworkManager.Singleton != null);
        // Once this wait passes, the IsHost check below is always true.
        yield return new WaitUntil(() => IsHost);
        if (IsHost)
        {
            bool loop = true;
            string gameGuid = "";
            GameObject hostedLobby = null;
            while (loop)
            {
                if (gameQueue.Count > 0)
                {
                    // For example, id 42 turns "42.xml" into "game.xml", the fixed name that
                    // precedes starting the new process.
                    gameGuid = gameQueue.Dequeue().ToString();
                    System.IO.File.Move(Utilities.GetDataDirectory(Utilities.GameQueuePath) + gameGuid + ".xml", Utilities.GetDataDirectory(Utilities.GameQueuePath) + "game.xml");
                    yield return new WaitUntil(() => Utilities.CheckIfFileExists(Utilities.GetDataDirectory(Utilities.GameQueuePath), "game.xml"));
                    // Starts another copy of the running executable with the -game argument.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = System.Environment.ProcessPath,
                        Arguments = "-game"
                    });

                    // If no lobby matches, hostedLobby keeps its value from an earlier pass, or
                    // null on the first.
                    foreach (GameLobby lobby in GameObject.FindObjectsOfType<GameLobby>())
                    {
                        if (lobby.gameid.Value == int.Parse(gameGuid))
                        {
                            hostedLobby = lobby.gameObject;
                            break;
                        }
                    }

                    RemoveGame(int.Parse(gameGuid), hostedLobby);

                    // The next id is taken only after game.xml disappears, so at most one game
                    // file is pending at a time.
                    yield return new WaitUntil(() => !Utilities.CheckIfFileExists(Utilities.GetDataDirectory(Utilities.GameQueuePath), "game.xml"));
                }

                yield return new WaitForSeconds(1);
            }
        }
    }
}
