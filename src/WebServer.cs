/*
 * Declares a network behaviour with no members of its own.
 */
using UnityEngine;
using UnityEngine.AI;
using Unity.Netcode;

public class WebServer : NetworkBehaviour
{

}
