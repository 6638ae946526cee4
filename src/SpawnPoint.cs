/*
 * Networked spawn slot holding whether it is taken, plus the occupant's hwid and color. Every
 * client can read these values, but only the server can write them. In the editor it draws a red
 * 5-unit wire sphere and a yellow 5-unit ray along its forward axis.
 */
using UnityEngine;
using Unity.Netcode;

public class SpawnPoint : NetworkBehaviour
{
    public NetworkVariable<bool> spawnTaken = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<NetworkString> playerHwid = new NetworkVariable<NetworkString>(default(NetworkString), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<Color32> playerColor = new NetworkVariable<Color32>(new Color32(), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 5f);
        Gizmos.color = Color.yellow;
        Vector3 direction = transform.TransformDirection(Vector3.forward) * 5;
        Gizmos.DrawRay(transform.position, direction);
    }
}
