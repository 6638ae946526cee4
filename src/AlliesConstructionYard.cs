/*
 * Runs an allied construction yard. Start launches an endless light pulse, Update on the host
 * sends a death request when health reaches zero, and UseAbility turns the yard back into an MCV.
 * The death client call removes the yard's production tab and selection entries on every client.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Unity.Netcode;

public class AlliesConstructionYard : Building
{
    [Header("Allies Construction Yard")]
    public GameObject piecesParent;
    
    [SerializeField] private Light topLight, light1, light2;

    public override void Start()
    {
        base.Start();
        StartCoroutine(Tick());
    }
    

    public override void Update()
    {
        base.Update();
        //DeathCheck
        if (IsHost && health.Value <= 0){
            DeathServerRpc();
        }
    }

    public override void UseAbility(){
        if (!usedAbility){
            DeselectBuilding();
            
            // The yard leaves both selection lists before the MCV replaces it, and the MCV is
            // spawned with the yard's current health, so damage carries over.
            PlayerSelectionController.instance.avaliableBuildings.Remove(this);
            PlayerSelectionController.instance.productionBuildings.Remove(this);
            //Spawn MCV
            Rpcs.SpawnOther("Allies MCV Transform", Player.instance.playerHwid.Value, transform.position, transform.rotation, Player.instance.playerColor.Value, true, health.Value);
            Rpcs.DespawnObject(NetworkObjectId);
        }
        base.UseAbility();
    }

    /// <summary>
    /// Alternates the top light between 1200 and 600 every second, giving a two-second pulse that
    /// runs for the object's lifetime.
    /// </summary>
    IEnumerator Tick()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            topLight.intensity = 1200;
            yield return new WaitForSeconds(1f);
            topLight.intensity = 600;
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void DeathServerRpc(){
        // The health check is repeated on the server, so a request for a living yard is ignored.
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
            if (hud.productionTabs.TryGetValue(this, out GameObject tab)){
                Destroy(tab);
                hud.productionTabs.Remove(this);
            }
            if (hud.currentTabBuilding == this){
                hud.productionTab.CloseAllUI();
            }
        }
        if (selection){
            if (selection.productionBuildings.Contains(this)){
                selection.productionBuildings.Remove(this);
            }
            if (selection.avaliableBuildings.Contains(this)){
                selection.avaliableBuildings.Remove(this);
            }
        }
    }
}
