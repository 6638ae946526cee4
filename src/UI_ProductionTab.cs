/*
 * Opens and closes the allies production and infantry panels, passing the chosen building to each
 * panel's InitUI. Events for index 0 go to the production panel, and any other index is ignored.
 * Mouse clicks go to whichever panel is active, with production checked first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Unity.Netcode;

public class UI_ProductionTab : NetworkBehaviour {

	[Header("Allies References")]
	[SerializeField] private GameObject alliesProduction;
	[SerializeField] private GameObject alliesInfantry;
	public UI_AlliesProductionTab alliesProductionTab;
	public UI_AlliesInfantryTab alliesInfantryTab;

    /// <summary>
    /// Hides both panels; opening a panel below does not close the other one.
    /// </summary>
    public void CloseAllUI() {
		alliesProduction.SetActive(false);
		alliesInfantry.SetActive(false);
    }

	public void AlliesProductionTab(Building building) {
		alliesProduction.SetActive(true);
		alliesProductionTab.InitUI(building);
	}

	public void AlliesInfantryTab(Building building) {
		alliesInfantry.SetActive(true);
		alliesInfantryTab.InitUI(building);
	}

	public void BuildingPlaced(int index) {
		if (index == 0)
			alliesProductionTab.BuildingPlaced();
	}

	public void Completed(int index) {
		if (index == 0)
			alliesProductionTab.Completed();
	}

	/// <summary>
	/// If both panels are active, only the production panel receives the click.
	/// </summary>
	public void MouseClick(int state) {
		if (alliesProduction.activeSelf)
			alliesProductionTab.MouseClick(state);
		else if (alliesInfantry.activeSelf)
			alliesInfantryTab.MouseClick(state);
	}
}
