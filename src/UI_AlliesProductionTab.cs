/*
 * Structure-production panel with three timer slots. InitUI resets the timers, binds the building
 * and resumes flashing if its product is already ready. Update then fills the current timer with
 * remaining time over buildTime until the product is ready. Completed starts the flashing
 * coroutine, and BuildingPlaced stops it, empties the timer and clears the ready flag through a
 * server RPC. MouseClick uses state 0 to place, resume or start production and state 1 to pause,
 * cancel or abandon placement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;

public class UI_AlliesProductionTab : MonoBehaviour {

    [Header("Settings")]
    [SerializeField] private bool enableAlliesPowerplant = true;
    [SerializeField] private bool enableAlliesBarracks = true;
    [SerializeField] private bool enableAlliesRefinery = true;

    [Header("Image References")]
    [SerializeField] private Image alliesPowerplantImage;
    [SerializeField] private Image alliesBarracksImage;
    [SerializeField] private Image alliesRefineryImage;

    [Header("Timer Panel References")]
    [SerializeField] private Image alliesPowerPlantTimer;
    [SerializeField] private Image alliesBarracksTimer;
    [SerializeField] private Image alliesRefineryTimer;

    /// <summary>
    /// Handle to the running FlashPanel loop, so it can be stopped; null when none is running.
    /// </summary>
    private Coroutine flashTimer;
    private Building building;
    /// <summary>
    /// Timer of the item being produced. Update, FlashPanel and the cancel branch all write to it.
    /// </summary>
    private Image currentTimer;
    
    /// <summary>
    /// Divisor for the fill. It is set together with currentTimer before production starts, so
    /// Update never divides by the initial zero.
    /// </summary>
    private float buildTime;
    void Start() {

        if(enableAlliesPowerplant){
            alliesPowerplantImage.color = Pointers.enabledUIColor;
        }else{
            alliesPowerplantImage.color = Pointers.disabledUIColor;
        }

        if(enableAlliesBarracks){
            alliesBarracksImage.color = Pointers.enabledUIColor;
        }else{
            alliesBarracksImage.color = Pointers.disabledUIColor;
        }

        if(enableAlliesRefinery){
            alliesRefineryImage.color = Pointers.enabledUIColor;
        }else{
            alliesRefineryImage.color = Pointers.disabledUIColor;
        }
    }

    // Update is called once per frame
    void Update() {

        // Fill stops updating once the product is ready, leaving FlashPanel to drive the timer.
        if(building != null && currentTimer != null && !building.isReady.Value){
            
            currentTimer.fillAmount = building.timeLeftToBuild.Value / buildTime;
        }
    }

    public void InitUI(Building building){

        ResetTimers();

        this.building = building;

        if(building.isReady.Value){
            
            flashTimer = StartCoroutine(FlashPanel());
        }
    }

    public void MouseClick(int state){
        
        List<GameObject> hitObjects = Utilities.RaycastMouse();

        if(state == 0){
            
            // Building is ready, user can place it on the map
            if(building.isReady.Value){

               // A ready product is placed by spawning a placement ghost of the produced prefab.
               PlayerBuildingController.instance.InitGhost(building.producingPrefab.Value);
            
            // Unit is placed on hold
            } else if(building.onHold.Value){

                building.SetOnHoldStateServerRpc(false);
                PlayerSoundController.instance.PlaySound(0);

            // Building is ready, user initiates a new building process
            }else if(hitObjects[0] == alliesPowerPlantTimer.gameObject && !building.currentlyBuilding.Value){

            // Building is ready, user initiates a new building process
            }else if(hitObjects[0] == alliesBarracksTimer.gameObject && !building.currentlyBuilding.Value){

                AlliesBarracks();

            // Building is ready, user initiates a new building process
            }else if(hitObjects[0] == alliesRefineryTimer.gameObject && !building.currentlyBuilding.Value){
                
                
            }
        }else if(state == 1){
           
            // Building is under construction, pause it
            if(building.currentlyBuilding.Value && !building.onHold.Value && !building.isReady.Value && hitObjects[0] == currentTimer.gameObject){
                
                // Pause needs an active, unpaused, unfinished build and a click on that build's
                // own timer.
                building.SetOnHoldStateServerRpc(true);
                PlayerSoundController.instance.PlaySound(3);
            // Building is on hold, cancel building process
            }else if((building.onHold.Value || building.isReady.Value) && hitObjects[0] == currentTimer.gameObject){

                // Cancel works on a paused or finished product. Afterwards the flash loop is
                // stopped and the timer is emptied and released.
                building.CancelProduction(false, "", 0f);

                PlayerSoundController.instance.PlaySound(2);

                if(flashTimer != null){
                    StopCoroutine(flashTimer);
                    flashTimer = null;
                }

                if(currentTimer != null){
                    currentTimer.fillAmount = 0;
                    currentTimer = null;
                }
            }else if(building.isReady.Value){
                
                // A click in state 1 elsewhere while a product is ready abandons an open
                // placement.
                if(PlayerBuildingController.instance.buildMode){

                    PlayerBuildingController.instance.CancelPlacement();
                }
            }
        }
    }

    // Timer button listeners
    private void AlliesBarracks(){

        // currentTimer and buildTime are set before production starts so that Update divides by
        // this structure's build time.
        currentTimer = alliesBarracksTimer;
        alliesBarracksTimer.color = Pointers.normalTimerColor;
        buildTime = Pointers.alliesBarracksBuildTime;
        building.StartProduction(Pointers.alliesBarracksBuild, Pointers.alliesBarracksBuildTime, 0);
        PlayerSoundController.instance.PlaySound(0);
    }

    // Timer coroutines
    public void BuildingPlaced()
    {
        if(currentTimer != null){

            currentTimer.fillAmount = 0;
        }

        if(flashTimer != null){
            StopCoroutine(flashTimer);
        }

        flashTimer = null;

        // Clears the ready flag through the server. Until then, clicks in state 0 keep opening the
        // placement ghost.
        building.SetReadyStateServerRpc(false);
    }

    public void Completed(){

        flashTimer = StartCoroutine(FlashPanel());
        PlayerSoundController.instance.PlaySound(1);
    }

    /// <summary>
    /// Loops until stopped. The fill is forced to full, then the flash color shows for one second
    /// and the normal color for one second, so each blink cycle takes two seconds.
    /// </summary>
    IEnumerator FlashPanel()
    {
        while (true)
        {   
            currentTimer.fillAmount = 1f;
            currentTimer.color = Pointers.timerFlash;
            yield return new WaitForSeconds(1f);
            currentTimer.color = Pointers.normalTimerColor;
            yield return new WaitForSeconds(1f);
        }
    }

    public void ResetTimers(){

        alliesPowerPlantTimer.fillAmount = 0;
        alliesBarracksTimer.fillAmount = 0;
        alliesRefineryTimer.fillAmount = 0;
        alliesPowerPlantTimer.color = Pointers.normalTimerColor;
        alliesBarracksTimer.color = Pointers.normalTimerColor;
        alliesRefineryTimer.color = Pointers.normalTimerColor;
    }
}
