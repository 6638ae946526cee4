/*
 * Trains infantry on the host. BuildTick counts down the last entry in the production queue by
 * each frame's time, spawns that unit at unitSpawn, then moves on to the new last entry until the queue
 * is empty. Update rebuilds a synced count of queued Peacekeepers. Once health reaches zero,
 * Update sends the death request, whose client call removes this building from every client's HUD
 * tab and selection lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class AlliesBarracks : Building
{
    [Header("Allies Barracks")]
    [SerializeField] private Transform unitSpawn;
    
    //Sync
    public NetworkVariable<int> peacekeeperCount = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    
    public override void Update(){
        base.Update();
        if (IsHost){
            //Count Units
            peacekeeperCount.Value = 0;
            // The count is rebuilt from zero every frame, so it always matches the queue; for
            // example, two queued Peacekeepers give 2.
            for (int i = 0; i < productionQueuePrefab.Count; i++)
            {
                if (productionQueuePrefab[i] == Pointers.alliesPeacekeeper){
                    peacekeeperCount.Value += 1;
                }
            }
            // This runs on every frame that health stays at or below zero, so the death request is
            // sent each of those frames.
            if (health.Value <= 0){
                DeathServerRpc();
            }
        }
    }

    public override IEnumerator BuildTick(ulong clientid, int completedIndex)
    {
        // Production works from the end of the lists, so the last entry is built first.
        producingPrefab.Value = productionQueuePrefab.Last();
        timeLeftToBuild.Value = productionQueueTime.Last();
        float buildTime = timeLeftToBuild.Value;
        bool loop = true;
        while (loop)
        {
            yield return null; 
            // While on hold, the countdown pauses without losing the time already spent; for
            // example, a 5-second build needs 5 unheld seconds.
            if (!onHold.Value)
            {
                timeLeftToBuild.Value -= Time.deltaTime;
                if (timeLeftToBuild.Value <= 0)
                {
                    Rpcs.SpawnUnit(producingPrefab.Value, assignedHwid.Value, unitSpawn.position, unitSpawn.rotation, 100, clientid);
                    productionQueuePrefab.Remove(producingPrefab.Value);
                    productionQueueTime.Remove(buildTime);
                    if (productionQueuePrefab.Count > 0 && productionQueueTime.Count > 0)
                    {
                        producingPrefab.Value = productionQueuePrefab.Last();
                        timeLeftToBuild.Value = productionQueueTime.Last();
                        buildTime = timeLeftToBuild.Value;
                    }
                    else
                    {
                        // buildTick is cleared only when both lists are empty and the loop exits.
                        buildTick = null;
                        loop = false;
                        break;
                    }
                }
            }
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void DeathServerRpc(){
        // Health is checked again on the server, since any client may send this request.
        if (health.Value > 0){
            return;
        }
        DeathClientRpc();
    }

    [ClientRpc]
    void DeathClientRpc(){
        UI_PlayerHUD hud = UI_PlayerHUD.instance;
        PlayerSelectionController selection = PlayerSelectionController.instance;
        if (hud){
            if (hud.infantryTabs.TryGetValue(this, out GameObject tab)){
                Destroy(tab);
                hud.infantryTabs.Remove(this);
            }
            if (hud.currentTabBuilding == this){
                hud.productionTab.CloseAllUI();
            }
        }
        if (selection){
            if (selection.infantryBuildings.Contains(this)){
                selection.infantryBuildings.Remove(this);
            }
            if (selection.avaliableBuildings.Contains(this)){
                selection.avaliableBuildings.Remove(this);
            }
        }
    }
    
}
