/*
 * A networked building that registers with the local player's selection lists, watches its health
 * and runs timed unit production on the server. StartProduction and StartProductionQueue forward
 * to server RPCs, which act only when the sender's hwid matches assignedHwid. The server then runs
 * BuildTick, a per-frame countdown of timeLeftToBuild that pauses while onHold is set and, at
 * zero, notifies only the client that asked. Production state sits in server-written
 * NetworkVariables that every client can read, and a server-to-client RPC pair toggles smoke on
 * all clients. The host detects death in Update and despawns the building after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem.Utilities;
using static RTSResources;

public class Building : NetworkBehaviour
{
    public BuildingType buildingType;
    public ProductionType productionType;
    public bool usedAbility = false;

    [Header("Details")]
    public string buildingName = "Building";

    [Header("References")]
    public GameObject miniMapObject;
    public GameObject healthUIObject;

    [Header("Building Ability")]
    public bool showAbility = false;
    public Sprite abilityImage;

    /// <summary>
    /// Compared with the local player's hwid to decide ownership on each client, and with the
    /// sender's hwid in the production server RPCs.
    /// </summary>
    public NetworkVariable<NetworkString> assignedHwid = new NetworkVariable<NetworkString>(default(NetworkString), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<float> health = new NetworkVariable<float>(100f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    [Header("Data")]
    public NetworkVariable<bool> buildingIsDead = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    [Header("Production")]
    public NetworkVariable<NetworkString> producingPrefab = new NetworkVariable<NetworkString>(default(NetworkString), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<float> timeLeftToBuild = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<bool> currentlyBuilding = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<bool> isReady = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<bool> onHold = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [SerializeField] private List<ParticleSystem> smokeEffects = new List<ParticleSystem>();

    [Header("Production Queue")]
    public List<string> productionQueuePrefab = new List<string>(); // The order of this and the next one should be the same
    /// <summary>
    /// CancelProductionServerRpc removes the first matching value from this list and from
    /// productionQueuePrefab separately, by value rather than by index.
    /// </summary>
    public List<float> productionQueueTime = new List<float>();

    /// <summary>
    /// Server-side handle to the running BuildTick. A null value means no tick is running, and the
    /// start RPCs check this so that only one tick runs at a time.
    /// </summary>
    public Coroutine buildTick;

    public virtual void Start()
    {
        StartCoroutine(InitBuilding());
    }

    public virtual void Update()
    {
        if (IsHost)
        {
            // buildingIsDead is set before the coroutine starts, so BuildingDeath starts once
            // rather than on every frame that health stays at or below zero.
            if (health.Value <= 0 && buildingIsDead.Value == false)
            {
                buildingIsDead.Value = true;

                StartCoroutine(BuildingDeath());
            }
        }
    }

    IEnumerator BuildingDeath()
    {
        yield return new WaitForSeconds(10f);

        Rpcs.DespawnObject(NetworkObjectId);
    }

    IEnumerator InitBuilding()
    {
        // The owner check below needs the local player's synced hwid and colour, so these waits
        // hold it back until both have arrived from the network.
        yield return new WaitUntil(() => Player.instance != null);
        yield return new WaitUntil(() => Player.instance.playerHwid.Value != "");
        yield return new WaitUntil(() => Player.instance.playerColor.Value != Color.clear);

        // Only the owning client registers the building. Other clients' copies stay out of their
        // selection lists. For example, an Infantry building goes into avaliableBuildings and
        // infantryBuildings, while a type not listed below goes only into avaliableBuildings.
        if (assignedHwid.Value == Player.instance.playerHwid.Value)
        {
            PlayerSelectionController.instance.avaliableBuildings.Add(this);

            Rpcs.SetColor(NetworkObjectId, Player.instance.playerColor.Value);

            if (buildingType == BuildingType.Production)
                PlayerSelectionController.instance.productionBuildings.Add(this);

            else if (buildingType == BuildingType.Infantry)
                PlayerSelectionController.instance.infantryBuildings.Add(this);

            else if (buildingType == BuildingType.Vehicle)
                PlayerSelectionController.instance.vehicleBuildings.Add(this);

            else if (buildingType == BuildingType.Air)
                PlayerSelectionController.instance.airBuildings.Add(this);

            else if (buildingType == BuildingType.Naval)
                PlayerSelectionController.instance.navalBuildings.Add(this);
        }
    }

    public virtual void SelectBuilding()
    {
        UI_PlayerHUD.instance.InitSelectedUI(null, this, showAbility);

        if (healthUIObject != null)
            healthUIObject.SetActive(true);
    }

    public virtual void DeselectBuilding()
    {
        UI_PlayerHUD.instance.DeInitSelectedUI(true);

        if (healthUIObject != null)
            healthUIObject.SetActive(false);
    }

    public virtual void OnHover()
    {
        if (healthUIObject != null)
            healthUIObject.SetActive(true);
    }

    public virtual void OffHover()
    {
        if (healthUIObject != null)
            healthUIObject.SetActive(false);
    }

    public virtual void StartProduction(string prefabName, float time, int completedIndex)
    {
        StartProductionServerRpc(prefabName, time, completedIndex);
    }

    public void StartProductionQueue(string prefabName, float time, int completedIndex)
    {
        // It automatically adds it to the end of the queue
        StartProductionQueueServerRpc(prefabName, time, completedIndex);
    }

    [ServerRpc(RequireOwnership = false)]
    void StartProductionServerRpc(string prefabName, float time, int completedIndex, ServerRpcParams serverRpcParams = default)
    {
        ulong clientid = serverRpcParams.Receive.SenderClientId;
        // Looks up the sender's Player component and ignores the call unless its hwid equals
        // assignedHwid.
        if (NetworkManager.ConnectedClients[clientid].PlayerObject.GetComponent<Player>().playerHwid.Value != assignedHwid.Value)
            return;

        // Overwrites the prefab and timer even while a tick is running. That tick then counts down
        // the new time but keeps its original clientid and completedIndex.
        producingPrefab.Value = prefabName;
        timeLeftToBuild.Value = time;

        currentlyBuilding.Value = true;

        if (buildTick == null)
            buildTick = StartCoroutine(BuildTick(clientid, completedIndex));
    }

    [ServerRpc(RequireOwnership = false)]
    void StartProductionQueueServerRpc(string prefabName, float time, int completedIndex, ServerRpcParams serverRpcParams = default)
    {
        ulong clientid = serverRpcParams.Receive.SenderClientId;
        if (NetworkManager.ConnectedClients[clientid].PlayerObject.GetComponent<Player>().playerHwid.Value != assignedHwid.Value)
            return;

        // Both lists are appended together so an entry's prefab and time share the same index.
        productionQueuePrefab.Add(prefabName);
        productionQueueTime.Add(time);

        if (buildTick == null)
        {
            // Start production
            currentlyBuilding.Value = true;
            // A new tick starts from whatever timeLeftToBuild currently holds, because this RPC
            // does not set the timer.
            buildTick = StartCoroutine(BuildTick(clientid, completedIndex));
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetOnHoldStateServerRpc(bool state)
    {
        // A held building freezes the BuildTick countdown. Smoke stops while production is held
        // and restarts when it is released.
        onHold.Value = state;

        if (state == true)
            SmokeEffectsServerRpc(false);

        else
            SmokeEffectsServerRpc(true);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetReadyStateServerRpc(bool state)
    {
        isReady.Value = state;
    }

    public virtual IEnumerator BuildTick(ulong clientid, int completedIndex)
    {
        // Targets only the requesting client, so only that player hears the completion sound and
        // gets the production tab update.
        ClientRpcParams clientRpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientid }
            }
        };

        SmokeEffectsServerRpc(true);

        bool loop = true;

        while (loop)
        {
            // Waiting one frame makes Time.deltaTime that frame's length. For example, a 5 second
            // build at 60 fps loses about 0.0167 per unpaused frame and finishes after about 300
            // such frames.
            yield return null;

            if (onHold.Value == false)
            {
                timeLeftToBuild.Value -= Time.deltaTime;

                // Completion marks the building ready and not building and clears buildTick so the
                // next start RPC can launch a fresh tick. producingPrefab is left as it is, and
                // isReady stays true until SetReadyStateServerRpc changes it.
                if (timeLeftToBuild.Value <= 0)
                {
                    // The first argument is the sound index handed to PlayerSoundController.
                    ConstructionCompletedClientRpc(1, completedIndex, clientRpcParams);

                    SmokeEffectsServerRpc(false);

                    isReady.Value = true;
                    currentlyBuilding.Value = false;

                    buildTick = null;

                    loop = false;
                    break;
                }
            }
        }
    }

    [ClientRpc]
    public void ConstructionCompletedClientRpc(int index, int completedIndex, ClientRpcParams clientRpcParams = default)
    {
        PlayerSoundController.instance.PlaySound(index);
        // completedIndex travels unchanged from the start call, so the production tab can tell
        // which entry finished.
        Player.instance.productionTab.Completed(completedIndex);
    }

    public void CancelProduction(bool isQueue, string queuePrefab, float timeToRemove)
    {
        CancelProductionServerRpc(isQueue, queuePrefab, timeToRemove);
    }

    [ServerRpc(RequireOwnership = false)]
    void CancelProductionServerRpc(bool isQueue, string queuePrefab, float timeToRemove)
    {
        SmokeEffectsServerRpc(false);
        
        // A direct cancel stops the tick and resets every production variable, including a pending
        // pause.
        if (isQueue == false)
        {
            StopCoroutine(buildTick);

            buildTick = null;

            producingPrefab.Value = "";
            timeLeftToBuild.Value = 0;

            currentlyBuilding.Value = false;
            isReady.Value = false;
            onHold.Value = false;
        }

        else
        {
            // A queue cancel resets production only once the prefab list is empty. Until then the
            // current tick keeps running.
            productionQueuePrefab.Remove(queuePrefab);
            productionQueueTime.Remove(timeToRemove);

            if (productionQueuePrefab.Count <= 0)
            {
                StopCoroutine(buildTick);

                buildTick = null;

                producingPrefab.Value = "";
                timeLeftToBuild.Value = 0;

                currentlyBuilding.Value = false;
                isReady.Value = false;
                onHold.Value = false;
            }
        }
    }

    public virtual void UseAbility()
    {
        // The base version only records that the ability was used. Subclasses can override it to
        // add behaviour.
        usedAbility = true;
    }

    [ServerRpc(RequireOwnership = false)]
    void SmokeEffectsServerRpc(bool state)
    {
        // The server relays the request to every client, so the host and remote players all show
        // the same smoke state.
        SmokeEffectsClientRpc(state);
    }

    [ClientRpc]
    void SmokeEffectsClientRpc(bool state)
    {
        foreach (ParticleSystem smoke in smokeEffects)
        {
            if (state == true)
                smoke.Play();
            else
                smoke.Stop();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void UnitDeathServerRpc()
    {
        UnitDeathClientRpc();
    }

    [ClientRpc]
    public void UnitDeathClientRpc()
    {
        if (healthUIObject != null)
            healthUIObject.SetActive(false);

        PlayerSelectionController reference = PlayerSelectionController.instance;

        // Whether this building was in the multi-selection list or was the single selection, it is
        // removed from the list and selectedBuilding is cleared.
        if (reference.selectedBuildings.Contains(this) || reference.selectedBuilding == this)
        {
            reference.selectedBuildings.Remove(this);
            reference.selectedBuilding = null;
        }
    }
}
