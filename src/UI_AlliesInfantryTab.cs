/*
 * Infantry panel for a barracks, with one peacekeeper slot. InitUI must run first: it resets the
 * timer, binds the building and, when that building is an AlliesBarracks, the barracks whose count
 * and producing prefab Update reads. Update shows the queued count and sets the timer fill from
 * the remaining build time. MouseClick turns state 0 into resume or start production and state 1
 * into pause or cancel, judged by the first object under the mouse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;

public class UI_AlliesInfantryTab : MonoBehaviour {

    [Header("Settings")]
    [SerializeField] private bool enableAlliesPeacekeeper = true;

    [Header("Image References")]
    [SerializeField] private Image alliesPeacekeeperImage;

    [Header("Timer Panel References")]
    [SerializeField] private Image alliesPeacekeeperTimer;

    [Header("Text References")]
    [SerializeField] private TextMeshProUGUI alliesPeacekeeperText;

    private Building building;
    private AlliesBarracks alliesBarracks;
    /// <summary>
    /// Timer of the last started unit, set by AlliesPeacekeeper; clicks in state 1 compare against
    /// it.
    /// </summary>
    private Image currentTimer;

    void Start() {

        if(enableAlliesPeacekeeper){
            alliesPeacekeeperImage.color = Pointers.enabledUIColor;
        }else{
            alliesPeacekeeperImage.color = Pointers.disabledUIColor;
        }
    }

    // Update is called once per frame
    void Update() {

        if(building != null){

            // A positive count is shown as a number; zero or below clears the text and empties the
            // fill.
            if(alliesBarracks.peacekeeperCount.Value > 0){

                alliesPeacekeeperText.text = string.Format("{0}", alliesBarracks.peacekeeperCount.Value);
            }else if(alliesBarracks.peacekeeperCount.Value <= 0){
                
                alliesPeacekeeperText.text = "";
                alliesPeacekeeperTimer.fillAmount = 0;
            }

            if(alliesBarracks.producingPrefab.Value == Pointers.alliesPeacekeeper){
                
                // Fill is remaining time over full build time, e.g. 4 seconds left of 10 gives
                // 0.4.
                alliesPeacekeeperTimer.fillAmount = building.timeLeftToBuild.Value / Pointers.alliesPeacekeeperBuildTime;
            }
        }
    }

    public void InitUI(Building building){

        ResetTimers();
        this.building = building;

        if(building is AlliesBarracks){

            alliesBarracks = building as AlliesBarracks;
        }
        

    }

    public void MouseClick(int state){
        
        // Only the first hit is compared, so a click must land on some UI object for index 0 to
        // exist.
        List<GameObject> hitObjects = Utilities.RaycastMouse();

        if(state == 0){
    
            // Unit is placed on hold
            if(building.onHold.Value == true){

                building.SetOnHoldStateServerRpc(false);
                PlayerSoundController.instance.PlaySound(4);
            // Unit is ready, place it on the map
            }else {
                if(hitObjects[0] == alliesPeacekeeperTimer.gameObject){
                    
                    AlliesPeacekeeper();
                }
            }
        }else if(state == 1 && alliesBarracks.peacekeeperCount.Value > 0){

            // Building is under construction, pause it
            if(building.onHold.Value == false && hitObjects[0] == currentTimer.gameObject){
                
                building.SetOnHoldStateServerRpc(true);
                PlayerSoundController.instance.PlaySound(3);
            // Building is on hold, cancel building process
            }else{

                if(hitObjects[0] == currentTimer.gameObject){

                    // Cancel is sent only for the peacekeeper timer, but the sound plays for any
                    // click on the current timer.
                    if(hitObjects[0] == alliesPeacekeeperTimer.gameObject){

                        building.CancelProduction(true, Pointers.alliesPeacekeeper, Pointers.alliesPeacekeeperBuildTime);
                    }
                    PlayerSoundController.instance.PlaySound(2);
                   
                }
            }
        } 
    }

    public void AlliesPeacekeeper(){
        
        building.StartProductionQueue(Pointers.alliesPeacekeeper, Pointers.alliesPeacekeeperBuildTime, 1);
        // Sound 4 plays only when the count read right after queuing is zero or below.
        if(alliesBarracks.peacekeeperCount.Value <= 0){
            PlayerSoundController.instance.PlaySound(4);
        }
        currentTimer = alliesPeacekeeperTimer;
    }

    public void ResetTimers(){

        alliesPeacekeeperTimer.fillAmount = 0;
        alliesPeacekeeperTimer.color = Pointers.normalTimerColor;
    }
}
