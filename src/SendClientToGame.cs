/*
 * Moves a client into a game. The map and port are stored on GameStartData and the network session
 * is shut down. Once the client is no longer connected, the scene whose name equals the map is
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class SendClientToGame : MonoBehaviour
{
    public static SendClientToGame instance;
    // Start is called before the first frame update
    void Start()
    {
        instance = this;
    }
    public void SendClient(string mapName, ushort port)
    {
        StartCoroutine(StartGameClientTick(mapName, port));
    }

    IEnumerator StartGameClientTick(string mapName, ushort port)
    {
        GameStartData.instance.mapName = mapName;
        GameStartData.instance.port = port;
        NetworkManager.Singleton.Shutdown();
        yield return new WaitUntil(() => NetworkManager.Singleton.IsConnectedClient == false);
        SceneManager.LoadScene(mapName);
    }
}
