/*
 * Keeps the chosen map name and client port alive across scene loads.
 */
using UnityEngine;

public class GameStartData : MonoBehaviour
{
    public static GameStartData instance;

    public string mapName;
    public ushort port;

    private void Start()
    {
        DontDestroyOnLoad(this);
        instance = this;
    }
}
