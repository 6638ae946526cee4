/*
 * Lets any peer ask the server to spawn units, buildings and other placeable objects, recolor or
 * despawn them, or write a log line, all through one static instance. Each public static wrapper
 * calls a server RPC on `instance`. The server loads a prefab from Resources, spawns it as a
 * network object, fills its networked fields and then sends client RPCs. Those client RPCs find
 * the object by NetworkObjectId and turn on its minimap icon, animator, sound and placement
 * cleanup. SpawnOther chains into SetColor, so one spawn can trigger two rounds of client RPCs.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class Rpcs : NetworkBehaviour
{
    /// <summary>
    /// Set by whichever Rpcs ran Start most recently; every static wrapper dereferences it, so
    /// calling one before any Start has run throws a NullReferenceException.
    /// </summary>
    public static Rpcs instance;
    public void Start()
    {
        instance = this;
    }

    // can't do [Rpc(SendTo.Server)] because NetworkBehaviors like ScarcityManager don't have networkobjects
    // so the RPC wouldn't be sent
    public static void SendLog(string text)
    {
        instance.SendLogServerRpc(text);
    }
    /// <summary>
    /// RequireOwnership = false lets a client that does not own this object invoke it; the text is
    /// printed to the server's log, not the caller's.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void SendLogServerRpc(string text)
    {
        Debug.Log(text);
    }

    /// <summary>
    /// clientid picks who receives the spawn-sound RPC: a nonzero id targets only that client,
    /// while 0 adds no id to the target list.
    /// </summary>
    public static void SpawnUnit(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, ulong clientid)
    {
        instance.SpawnUnitServerRpc(prefabName, assignedHwid, position, rotation, health, clientid);
    }
    [ServerRpc(RequireOwnership = false)]
    private void SpawnUnitServerRpc(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, ulong clientid)
    {
        // spawn unit
        GameObject unitObject = Instantiate(Resources.Load("Units/" + prefabName), position, rotation) as GameObject;
        // Warp moves the NavMeshAgent's internal position to the spawn point, so the agent starts
        // where the transform was placed.
        unitObject.GetComponent<NavMeshAgent>().Warp(position);

        NetworkObject networkObject = unitObject.GetComponent<NetworkObject>();
        // Spawn is called only when the instance is not yet spawned, so an object already spawned
        // on instantiation is not spawned twice.
        if (!networkObject.IsSpawned)
        {
            networkObject.Spawn();
        }
        Animator animator = networkObject.GetComponent<Animator>();
        if (animator)
        {
            animator.enabled = true;
        }

        // initialize vars
        Unit unit = unitObject.GetComponent<Unit>();
        // These networked values are written on the server after Spawn, so clients receive them
        // through normal variable sync.
        unit.assignedHwid.Value = assignedHwid;
        unit.SyncPositonServerRpc(position);
        unit.health.Value = health;

        // rpc call
        SpawnUnitClientRpc(networkObject.NetworkObjectId);

        // rpc for joined player
        List<ulong> targetClientIdsOnServer = new List<ulong>();
        // With clientid 0 the list stays empty, so TargetClientIds is an empty list rather than
        // left unset.
        if (clientid != 0) // set to 0 for default, just send normally
        {
            targetClientIdsOnServer.Add(clientid);
        }
        // The target list is wrapped in ClientRpcSendParams so that only the second client RPC is
        // filtered; SpawnUnitClientRpc above uses default sending.
        var rpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = targetClientIdsOnServer
            }
        };
        // Sent separately from SpawnUnitClientRpc because it also plays the unit's created clip,
        // which the first RPC does not.
        SpawnUnitLClientRpc(networkObject.NetworkObjectId, rpcParams);

        // activate minimap icon
        unit.miniMapObject.SetActive(true);

        // play spawn sound
        AudioSource audiosource = networkObject.GetComponent<AudioSource>();
        if (audiosource)
        {
            audiosource.clip = unit.created;
            audiosource.Play();
        }
    }
    [ClientRpc]
    private void SpawnUnitClientRpc(ulong networkid)
    {
        // SpawnedObjects is keyed by NetworkObjectId; indexing with an id that has not been
        // spawned on this peer throws KeyNotFoundException.
        NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid]; // get the object via network object
        Unit unit = networkObject.GetComponent<Unit>();
        Animator animator = networkObject.GetComponent<Animator>();

        // activate minimap icon
        unit.miniMapObject.SetActive(true);

        // enable animator for default unit animations
        if (animator)
        {
            animator.enabled = true;
        }
    }
    [ClientRpc]
    private void SpawnUnitLClientRpc(ulong networkid, ClientRpcParams clientRpcParams = default)
    {
        NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid]; // get the object via network object
        Unit unit = networkObject.GetComponent<Unit>();
        AudioSource audiosource = networkObject.GetComponent<AudioSource>();

        // activate minimap icon
        unit.miniMapObject.SetActive(true);

        // play spawn sound
        audiosource.clip = unit.created;
        // Unlike the server path, the AudioSource is used without a null check here.
        audiosource.Play();
    }

    /// <summary>
    /// Unlike SpawnUnit, there is no clientid parameter; every client gets the same
    /// SpawnBuildingClientRpc.
    /// </summary>
    public static void SpawnBuilding(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, bool enableAnimator)
    {
        instance.SpawnBuildingServerRpc(prefabName, assignedHwid, position, rotation, health, enableAnimator);
    }
    [ServerRpc(RequireOwnership = false)]
    private void SpawnBuildingServerRpc(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, bool enableAnimator)
    {
        // spawn building
        GameObject buildingObject = Instantiate(Resources.Load("Buildings/" + prefabName), position, rotation) as GameObject;

        NetworkObject networkObject = buildingObject.GetComponent<NetworkObject>();
        if (!networkObject.IsSpawned)
        {
            networkObject.Spawn();
        }
        PlacementCheck placementcheck = buildingObject.GetComponent<PlacementCheck>();

        // initialize vars
        Building building = buildingObject.GetComponent<Building>();
        building.assignedHwid.Value = assignedHwid;
        building.health.Value = health;

        // The server removes PlacementCheck right away with Destroy; clients remove their copy in
        // SpawnBuildingClientRpc through DestroyThis.
        if (placementcheck)
        {
            Destroy(placementcheck);
        }

        // rpc
        SpawnBuildingClientRpc(networkObject.NetworkObjectId, enableAnimator);
    }
    /// <summary>
    /// Replays only the client half of a building spawn for an object that already exists,
    /// identified by networkid; no prefab is instantiated.
    /// </summary>
    public static void SpawnBuildingJIP(ulong networkid, bool enableAnimator)
    {
        instance.SpawnBuildingJIPServerRpc(networkid, enableAnimator);
    }
    [ServerRpc(RequireOwnership = false)]
    private void SpawnBuildingJIPServerRpc(ulong networkid, bool enableAnimator)
    {
        SpawnBuildingClientRpc(networkid, enableAnimator);
    }
    [ClientRpc]
    private void SpawnBuildingClientRpc(ulong networkid, bool enableAnimator)
    {
        // client-side code

        // get the building object
        NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid]; // get the object via network object
        PlacementCheck placementcheck = networkObject.GetComponent<PlacementCheck>();
        Animator animator = networkObject.GetComponent<Animator>();

        // activate minimap icon
        Building building = networkObject.GetComponent<Building>();
        building.miniMapObject.SetActive(true);

        // when first spawn, not JIP
        if (animator)
        {
            // The animator is turned on only when the object has one and the caller asked for it;
            // otherwise its enabled state is left unchanged.
            if (enableAnimator == true) // if we want to enable the building animation
            {
                // enable it
                animator.enabled = true;
            }
        }

        // destory placement check since we placed the building (even if other players had it)
        if (placementcheck)
        {
            // Runs on every client, including those that still held a placement preview on this
            // object.
            placementcheck.DestroyThis();
        }
    }
    /// <summary>
    /// Besides spawning, this sets the play direction of the placement animation and applies a
    /// color through SetColor once the object is positioned.
    /// </summary>
    public static void SpawnOther(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, Color32 color, bool playBackwardsAnimation, float health)
    {
        instance.SpawnOtherServerRpc(prefabName, assignedHwid, position, rotation, color, playBackwardsAnimation, health);
    }
    [ServerRpc(RequireOwnership = false)]
    private void SpawnOtherServerRpc(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, Color32 color, bool playBackwardsAnimation, float health)
    {
        // spawn unit
        GameObject unitObject = Instantiate(Resources.Load("Other/" + prefabName)) as GameObject;
        // The prefab was instantiated without a position or rotation, so it sits at the prefab's
        // default transform until these are set below.
        NetworkObject networkObject = unitObject.GetComponent<NetworkObject>();
        if (!networkObject.IsSpawned)
        {
            networkObject.Spawn();
        }
        // initialize vars
        OtherBuilding building = unitObject.GetComponent<OtherBuilding>();
        building.assignedHwid.Value = assignedHwid;
        building.health.Value = health;

        // play backwards animation if needed, after setting position and rotation since that breaks the other animation stuff
        if (playBackwardsAnimation)
        {
            // playDefault false selects the backwards animation; PlayAnimation is called in both
            // branches, only the flag differs.
            building.playDefault = false;
            building.PlayAnimation();
        }
        else
        {
            building.playDefault = true;
            building.PlayAnimation();
        }

        // enable animator
        Animator animator = networkObject.GetComponent<Animator>();
        if (animator)
        {
            animator.enabled = true;
        }

        // destroy place of unit placement
        PlacementCheck placementCheck = unitObject.GetComponent<PlacementCheck>();
        if (placementCheck)
        {
            Destroy(placementCheck);
        }

        // play spawn sound
        AudioSource audiosource = unitObject.GetComponent<AudioSource>();
        if (audiosource)
        {
            // The AudioSource is enabled rather than played, unlike the unit path, which assigns a
            // clip and calls Play.
            audiosource.enabled = true;
        }

        // set position, rotation and color after spawning
        unitObject.transform.position = position;
        unitObject.transform.rotation = rotation;
        // SetColor goes through the static wrapper, so even on the server it passes through
        // SetColorServerRpc before reaching clients.
        SetColor(networkObject.NetworkObjectId, color);

        // rpc
        SpawnOtherClientRpc(networkObject.NetworkObjectId);
    }
    [ClientRpc]
    private void SpawnOtherClientRpc(ulong networkid)
    {
        NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid]; // get the object via network object
        OtherBuilding building = networkObject.GetComponent<OtherBuilding>(); // get the building component
        building.miniMapObject.SetActive(true);

        // Client copies of the object remove their own PlacementCheck here, since the server's
        // Destroy is local to the server.
        PlacementCheck placementCheck = networkObject.GetComponent<PlacementCheck>();
        if (placementCheck)
        {
            Destroy(placementCheck);
        }
        Animator animator = networkObject.GetComponent<Animator>();
        if (animator)
        {
            animator.enabled = true;
        }
        AudioSource audiosource = networkObject.GetComponent<AudioSource>();
        if (audiosource)
        {
            audiosource.enabled = true;
        }
    }
    // function for non-spawn sync, for things like team color
    public static void SetColor(ulong networkid, Color32 color)
    {
        instance.SetColorServerRpc(networkid, color);
    }
    [ServerRpc(RequireOwnership = false)]
    private void SetColorServerRpc(ulong networkid, Color32 color)
    {
        // rpc call
        SetColorClientRpc(networkid, color);
    }
    [ClientRpc]
    private void SetColorClientRpc(ulong networkid, Color32 color)
    {
        // get the networkobject
        NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid]; // get the object via network object

        // Any of these three lookups may return null; each is handled by its own if block below.
        Unit unit = networkObject.GetComponent<Unit>();
        Building building = networkObject.GetComponent<Building>();
        OtherBuilding otherBuilding = networkObject.GetComponent<OtherBuilding>();

        // get the meshrendereres of the main object and child objects
        SkinnedMeshRenderer[] skinnedMeshRenderers = networkObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        // GetComponentsInChildren also returns components on the object itself, so the root
        // renderer is colored too.
        MeshRenderer[] meshRenderers = networkObject.GetComponentsInChildren<MeshRenderer>();

        // set color of mesh renderers
        foreach (SkinnedMeshRenderer renderer in skinnedMeshRenderers)
        {
            // Accessing .material gives this renderer its own material instance, so the color
            // change does not alter the shared prefab material.
            renderer.material.SetColor("_Color", color);
        }
        // set color of mesh renderers
        foreach (MeshRenderer renderer in meshRenderers)
        {
            renderer.material.SetColor("_Color", color);
        }

        // also set the color for the minimap icon
        if (unit)
        {
            // The minimap icon is colored through _BaseColor, a different property name from the
            // _Color used on the model renderers.
            unit.miniMapObject.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", color);
        }
        if (building)
        {
            building.miniMapObject.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", color);

            DamageModelTest damagemodel = building.GetComponent<DamageModelTest>();
            // Every object in meshObjects is set inactive, whatever state it was in before.
            if (damagemodel) // enable undamaged mesh
            {
                foreach (GameObject mesh in damagemodel.meshObjects)
                {
                    mesh.SetActive(false);
                }
            }
        }
        if (otherBuilding)
        {
            otherBuilding.miniMapObject.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", color);
        }
    }
    /// <summary>
    /// Any client may request this; the server looks up the id and despawns it.
    /// </summary>
    public static void DespawnObject(ulong networkid)
    {
        instance.DespawnObjectServerRpc(networkid);
    }
    [ServerRpc(RequireOwnership = false)]
    private void DespawnObjectServerRpc(ulong networkid)
    {
        NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid]; // get the object via network object
        // Despawn is called with no argument, so it uses the library's default for whether the
        // game object is also destroyed.
        networkObject.Despawn();
    }
}
