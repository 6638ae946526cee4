/*
 * Draws a white wire sphere of radius 5 around this object.
 */
using UnityEngine;

public class SoundGizmo : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, 5);
    }
}
