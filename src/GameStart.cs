/*
 * Picks how a game scene starts from files on disk. local.xml starts a single-player host, a
 * queued game.xml starts a dedicated host for the listed players, and otherwise the instance joins
 * as a client on GameStartData's port. The host gives each queued player a free spawn point, a
 * colour and a starting building, raises playerConnections once per player and then sets
 * readyForConnections. Each arriving client lowers that count through GameMultiplayerManager. Once
 * the count reaches zero and enough spawn points are taken, gameReady is set and CheckGame quits
 * the server when only the host remains.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;
using Unity.Netcode.Transports.UTP;

public class GameStart : NetworkBehaviour
{
    public static GameStart instance;

    [Header("Settings")]
    [SerializeField]
    private LayerMask terrainMask;

    [Header("References")]
    [SerializeField]
    private List<SpawnPoint> spawnPoints = new List<SpawnPoint>();

    /// <summary>
    /// readyForConnections is set by the host after every queued player has been handled;
    /// GameMultiplayerManager.InitPlayer waits on it. playerConnections rises once per queued
    /// player and falls once per arriving client.
    /// </summary>
    [Header("Data")]
    public NetworkVariable<bool> readyForConnections = new NetworkVariable<bool>();
    public NetworkVariable<int> playerConnections = new NetworkVariable<int>();
    public NetworkVariable<bool> gameReady = new NetworkVariable<bool>();

    public bool localGame;

    private void Start()
    {
        // instance is set before the coroutine starts, which ends GameMultiplayerManager's wait on
        // GameStart.instance.
        instance = this;
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        UnityTransport transport = FindObjectOfType<UnityTransport>();

        // local.xml is checked first, so it wins over a queued game.xml if both exist.
        if (Utilities.CheckIfFileExists(Utilities.GetDataDirectory("/"), "local.xml"))
        {
            StartCoroutine(LocalGame());
            localGame = true;
        }
        else if (Utilities.CheckIfFileExists(Utilities.GetDataDirectory(Utilities.GameQueuePath), "game.xml"))
        {
            transport.ConnectionData.Port = XMLGameQueue.instance.GetPort("game", Utilities.GetDataDirectory(Utilities.GameQueuePath));
            NetworkManager.Singleton.StartHost();

            //Wait for host to start
            yield return new WaitUntil(() =>
            {
                return NetworkManager.Singleton.IsHost;
            });

            List<PlayerStartData> playerData = XMLGameQueue.instance.GetPlayerData("game", Utilities.GetDataDirectory(Utilities.GameQueuePath));
            // The wait tests the list fetched once above and continues only when that list has
            // entries.
            yield return new WaitUntil(() =>
            {
                return playerData.Count > 0;
            });

            // This must be assigned before clients connect, because the host's InitPlayerServerRpc
            // reads this list for each new client.
            GameMultiplayerManager.instance.playerData = playerData;
            StartCoroutine(WaitForPlayers(playerData));

            Debug.Log("");
            Debug.Log("Game has been started and is now accepting clients.");
        }
        else
        {
            // The port comes from GameStartData, which survives scene loads.
            transport.ConnectionData.Port = GameStartData.instance.port;
            NetworkManager.Singleton.StartClient();

            //Wait for client to start
            yield return new WaitUntil(() =>
            {
                return NetworkManager.Singleton.IsConnectedClient;
            });

            yield return new WaitUntil(() =>
            {
                return Player.instance != null;
            });

            yield return new WaitUntil(() =>
            {
                return Player.instance.playerHwid.Value != "";
            });

            // The host sets each spawn point's hwid in WaitForPlayers. The local player is placed
            // 125 up and 80 units south of the matching point and takes its colour. Example: a
            // point at (200, y, 300) gives (200, 125, 220).
            foreach (SpawnPoint spawnPoint in spawnPoints)
            {
                if (string.Equals(spawnPoint.playerHwid.Value, Player.instance.playerHwid.Value))
                {
                    Player.instance.gameObject.transform.position = new Vector3(spawnPoint.transform.position.x, 125, spawnPoint.transform.position.z - 80);
                    Player.instance.SetPlayerColorServerRpc(spawnPoint.playerColor.Value);
                }
            }

            //Get all buildings in the world if JIP
            yield return new WaitUntil(() =>
            {
                return UI_PlayerHUD.instance != null;
            });

            // Runs for every building already in the scene, so a client that joins late has them
            // handled too. For its own building it waits until the HUD has production tabs before
            // switching to it.
            foreach (Building building in FindObjectsOfType<Building>())
            {
                Rpcs.SpawnBuildingJIP(building.NetworkObjectId, true);

                if (string.Equals(building.assignedHwid.Value, Player.instance.playerHwid.Value))
                {
                    yield return new WaitUntil(() =>
                    {
                        return UI_PlayerHUD.instance.productionTabs.Count > 0;
                    });

                    UI_PlayerHUD.instance.GameStartSwitchTab(building);
                }
            }
        }
    }

    private IEnumerator WaitForPlayers(List<PlayerStartData> playerData)
    {
        // These keep their last values when the raycast misses or no free spawn point is found, so
        // such a player reuses the previous position, or the origin if it is the first.
        Vector3 spawnPosition = Vector3.zero;
        Quaternion spawnRotation = Quaternion.identity;

        foreach (PlayerStartData player in playerData)
        {
            if (player.playerHwid != null)
            {
                // Takes the first spawn point not yet taken, so queue order decides which player
                // gets which point.
                foreach (SpawnPoint spawnLocation in spawnPoints)
                {
                    if (!spawnLocation.spawnTaken.Value)
                    {
                        // Casts down along this object's negative up axis onto the terrain layers,
                        // so the building sits on the ground.
                        if (Physics.Raycast(spawnLocation.transform.position, -transform.up, out RaycastHit hit, Mathf.Infinity, terrainMask))
                        {
                            spawnPosition = hit.point;
                        }

                        spawnLocation.spawnTaken.Value = true;
                        spawnLocation.playerHwid.Value = player.playerHwid;
                        spawnRotation = spawnLocation.transform.rotation;
                        // Colour indexes 0 to 8 pick a colour; any other value leaves the spawn
                        // point's colour as it was.
                        switch (player.playerColor)
                        {
                            case 0:
                                spawnLocation.playerColor.Value = Pointers.red;
                                break;
                            case 1:
                                spawnLocation.playerColor.Value = Pointers.blue;
                                break;
                            case 2:
                                spawnLocation.playerColor.Value = Pointers.cyan;
                                break;
                            case 3:
                                spawnLocation.playerColor.Value = Pointers.green;
                                break;
                            case 4:
                                spawnLocation.playerColor.Value = Pointers.yellow;
                                break;
                            case 5:
                                spawnLocation.playerColor.Value = Pointers.orange;
                                break;
                            case 6:
                                spawnLocation.playerColor.Value = Pointers.purple;
                                break;
                            case 7:
                                spawnLocation.playerColor.Value = Pointers.pink;
                                break;
                            case 8:
                                spawnLocation.playerColor.Value = Pointers.brown;
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                }

                // Only faction 0 gets a starting construction yard; 100 and true are passed to
                // Rpcs.SpawnBuilding as given.
                if (player.playerFaction == 0)
                {
                    Rpcs.SpawnBuilding(Pointers.alliesConstructionYard, player.playerHwid, spawnPosition, spawnRotation, 100, true);
                }

                // Counts this player as expected; ChangeConnectionCountServerRpc(true) brings the
                // count back down when the player arrives.
                playerConnections.Value += 1;
            }
        }

        readyForConnections.Value = true;

        //Delete Queue
        Utilities.CheckIfFileExists(Utilities.GetDataDirectory(Utilities.GameQueuePath), "game.xml", true);

        bool loop = true;
        while (loop)
        {
            Debug.Log(string.Format("Waiting for {0} players to connect.", playerConnections.Value));

            // Example: two queued players raise the count to 2. After both clients arrive it is 0,
            // two spawn points are taken, and ConnectedClients holds 3 including the host, so 2 >=
            // 3 - 1 ends the wait.
            if (playerConnections.Value <= 0)
            {
                int spawnedCount = 0;

                Debug.Log(string.Format("Waiting for {0} players to spawn.", spawnedCount));

                foreach (SpawnPoint spawn in spawnPoints)
                {
                    if (spawn.spawnTaken.Value)
                    {
                        spawnedCount += 1;
                    }
                }

                // The host also appears in ConnectedClients, hence the minus one.
                if (spawnedCount >= NetworkManager.Singleton.ConnectedClients.Count - 1)
                {
                    loop = false;
                    gameReady.Value = true;

                    StartCoroutine(CheckGame());
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    private IEnumerator CheckGame()
    {
        while (true)
        {
            // The host counts as a connected client, so a count of one or less means every player
            // has left.
            if (NetworkManager.Singleton.ConnectedClients.Count <= 1)
            {
                Application.Quit();
            }

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// RequireOwnership is false so that clients, which do not own this object, can call it.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ChangeConnectionCountServerRpc(bool decrease)
    {
        if (decrease)
        {
            playerConnections.Value -= 1;
        }
        else
        {
            playerConnections.Value += 1;
        }
    }

    private IEnumerator LocalGame()
    {
        NetworkManager.Singleton.StartHost();

        yield return new WaitUntil(() =>
        {
            return NetworkManager.Singleton.IsHost;
        });

        yield return new WaitUntil(() =>
        {
            return Player.instance != null;
        });

        // The hwid is set to this device's identifier, so the building spawned below and the HUD
        // check match the local player.
        Player.instance.SetPlayerDataServerRpc("Local Player", SystemInfo.deviceUniqueIdentifier);
        Player.instance.SetPlayerColorServerRpc(Pointers.blue);

        yield return new WaitUntil(() =>
        {
            return Player.instance.playerHwid.Value != "";
        });

        Vector3 spawnPosition = Vector3.zero;
        Quaternion spawnRotation = Quaternion.identity;

        // The player is moved for each spawn point visited, so it ends up in front of the first
        // free point, or in front of the last point if all are taken.
        foreach (SpawnPoint spawnLocation in spawnPoints)
        {
            Player.instance.gameObject.transform.position = new Vector3(spawnLocation.transform.position.x, 125, spawnLocation.transform.position.z - 80);
            Player.instance.gameObject.transform.eulerAngles = new Vector3(50f, 0f, 0f);

            if (!spawnLocation.spawnTaken.Value)
            {
                if (Physics.Raycast(spawnLocation.transform.position, -transform.up, out RaycastHit hit, Mathf.Infinity, terrainMask))
                {
                    spawnPosition = hit.point;
                }

                spawnRotation = spawnLocation.transform.rotation;
                Rpcs.SpawnBuilding(Pointers.alliesConstructionYard, SystemInfo.deviceUniqueIdentifier, spawnPosition, spawnRotation, 100, true);
                break;
            }
        }

        //Get all buildings in the world if JIP
        yield return new WaitUntil(() =>
        {
            return UI_PlayerHUD.instance != null;
        });

        foreach (Building building in FindObjectsOfType<Building>())
        {
            Rpcs.SpawnBuildingJIP(building.NetworkObjectId, true);

            if (string.Equals(building.assignedHwid.Value, Player.instance.playerHwid.Value))
            {
                yield return new WaitUntil(() =>
                {
                    return UI_PlayerHUD.instance.productionTabs.Count > 0;
                });

                UI_PlayerHUD.instance.GameStartSwitchTab(building);
            }
        }

        gameReady.Value = true;
        // With local.xml removed, the next start takes the queue or client path unless the file is
        // written again.
        Utilities.CheckIfFileExists(Utilities.GetDataDirectory("/"), "local.xml", true);
    }
}
