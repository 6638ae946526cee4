/*
 * Base class for networked buildings. It holds the animator, the owner hwid and health (default
 * 100) as server-replicated variables, and a forward or backward animation choice that subclasses
 * act on in PlayAnimation.
 */
using Unity.Netcode;
using UnityEngine;

public class OtherBuilding : NetworkBehaviour {
    [Header("References")]
    public GameObject miniMapObject;
    public Animator animator;
    public NetworkVariable<NetworkString> assignedHwid = new();
    public NetworkVariable<float> health = new(100);

    [Header("Animation Settings")]
    public bool playDefault = true;
    public string defaultAnimation = "";
    public string backwardsAnimation = "";

    public virtual void PlayAnimation() { }
}
