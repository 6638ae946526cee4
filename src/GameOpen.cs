/*
 * Boots the front end. It sets a 144 fps target, makes sure the master server XML exists and waits
 * for the network and menu singletons. It then either loads the queued game's map as a game server
 * or, as the master server, creates the SQL databases and starts hosting. isGameServer is checked
 * first, so it wins if both flags are set; with neither flag set, only the waits run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine.SceneManagement;

public class GameOpen : NetworkBehaviour
{
    public static GameOpen instance;

    public bool isMasterServer;
    public bool isGameServer;

    private void Start()
    {
        StartCoroutine(InitGame());
    }

    private IEnumerator InitGame()
    {
        Application.targetFrameRate = 144;
        QualitySettings.vSyncCount = 0;

        instance = this;

        //Create master server XML
        Utilities.GetDataDirectory("");
        // When no settings file exists, one is written with the loopback address and port 7777 as
        // defaults.
        if (!Utilities.CheckIfFileExists(Utilities.GetDataDirectory(""), XMLMasterServer.xmlName + ".xml"))
        {
            XMLMasterServer.Save(Utilities.GetDataDirectory(""), "127.0.0.1", 7777);
        }

        yield return new WaitUntil(() =>
        {
            return Utilities.CheckIfFileExists(Utilities.GetDataDirectory(""), XMLMasterServer.xmlName + ".xml");
        });
        yield return new WaitUntil(() =>
        {
            return NetworkManager.Singleton != null;
        });
        yield return new WaitUntil(() =>
        {
            return LobbyMultiplayerManager.instance != null;
        });
        yield return new WaitUntil(() =>
        {
            return UI_MainMenu.instance != null;
        });

        if (isGameServer)
        {
            SceneManager.LoadScene(XMLGameQueue.instance.GetMap("game", Utilities.GetDataDirectory(Utilities.GameQueuePath)));
        }
        else if (isMasterServer)
        {
            SQLDataService dataService = new SQLDataService("players.db", "gameQueue.db");
            dataService.CreatePlayersDatabase();
            dataService.CreateGameQueueDatabase();
            // The transport port has to be set before StartHost, because hosting binds to it.
            FindObjectOfType<UnityTransport>().ConnectionData.Port = XMLMasterServer.LoadPort(Utilities.GetDataDirectory(""));
            NetworkManager.Singleton.StartHost();
            UI_MainMenu.instance.InitHost();
        }
    }
}
