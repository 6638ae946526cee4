/*
 * Runs the local player's control bar. Start waits for the local player, then CheckHUD shows the
 * main panel once the game is ready. Each frame, Update does several things: it enables the
 * category buttons from the building lists in PlayerSelectionController, keeps one tab per
 * production or infantry building, sends clicks on the ability image to the selected unit or
 * building, and keeps tooltips under the cursor. The category handlers show their tabs and open
 * the first building through SwitchTab, which calls UI_ProductionTab according to the building's
 * productionType. The formation buttons pass through to FormationsController.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_PlayerHUD : NetworkBehaviour
{
    /// <summary>
    /// Set only by the local player's copy in Start, so other scripts reach the local HUD through
    /// it and not through remote players' copies.
    /// </summary>
    public static UI_PlayerHUD instance;

    [Header("Settings")]
    [SerializeField] Color32 disabledColor;
    [SerializeField] Color32 normalColor;

    [Header("Buttons")]
    [SerializeField] Button productionB;
    [SerializeField] Image productionI;
    [SerializeField] Button defenseB;
    [SerializeField] Image defenseI;
    [SerializeField] Button infantryB;
    [SerializeField] Image infantryI;
    [SerializeField] Button vehicleB;
    [SerializeField] Image vehicleI;
    [SerializeField] Button airB;
    [SerializeField] Image airI;
    [SerializeField] Button navalB;
    [SerializeField] Image navalI;

    [Header("References")]
    [SerializeField] RawImage miniMap;
    [SerializeField] GameObject mainPanel;
    [SerializeField] GameObject secondaryPanel;
    [SerializeField] GameObject selectedObjectPanel;
    [SerializeField] GameObject tabPrefab;
    public UI_ProductionTab productionTab;
    [SerializeField] FormationsController formations;
    [SerializeField] PlayerInputController inputController;

    [Header("Tooltips")]
    [SerializeField] GameObject attackMoveTooltip;
    public GameObject attackTooltip;

    [Header("Formations")]
    public GameObject formationInformation;
    [SerializeField] TextMeshProUGUI unitSpacing;
    [SerializeField] TextMeshProUGUI column;

    [Header("Selected Unit / Building UI")]
    [SerializeField] TextMeshProUGUI selectedName;
    [SerializeField] Image selectedAbilityImage;

    /// <summary>
    /// Tabs shown by the last category handler, kept so ClearSecondaryTabs can hide them before
    /// another category is shown.
    /// </summary>
    List<GameObject> currentTabs = new List<GameObject>();
    
    /// <summary>
    /// Each map holds one tab button per building. Update adds entries for new buildings and
    /// removes entries whose building has been destroyed.
    /// </summary>
    public Dictionary<Building, GameObject> productionTabs = new Dictionary<Building, GameObject>();
    public Dictionary<Building, GameObject> defenseTabs = new Dictionary<Building, GameObject>();
    public Dictionary<Building, GameObject> infantryTabs = new Dictionary<Building, GameObject>();
    public Dictionary<Building, GameObject> vehicleTabs = new Dictionary<Building, GameObject>();
    public Dictionary<Building, GameObject> airTabs = new Dictionary<Building, GameObject>();
    public Dictionary<Building, GameObject> navalTabs = new Dictionary<Building, GameObject>();
    /// <summary>
    /// Selected category: 0 is set by ProductionTab and 2 by InfantryTab. Update uses it to decide
    /// whether new tabs start visible.
    /// </summary>
    int selectedTabIndex;
    GameObject tabObject;
    /// <summary>
    /// Tab whose building panel is open. Update compares it with removed tabs to close the panel
    /// when that building is gone.
    /// </summary>
    GameObject currentTabOpen;
    public Building currentTabBuilding;

    Unit selectedUnit;
    Building selectedBuilding;

    bool overUIObject;

    /// <summary>
    /// Polls every 0.1 seconds, for about 15 seconds at most, until this object is the local
    /// player. Only then does it become the instance, start CheckHUD and clear the selection panel.
    /// Copies that never become local stop after the timeout and do nothing more.
    /// </summary>
    IEnumerator Start()
    {
        bool loop = true;

        float current = 0;
        int maxTime = 15;

        while (loop)
        {
            if (IsLocalPlayer)
            {
                instance = this;
                StartCoroutine(CheckHUD());

                selectedName.text = "";
                selectedAbilityImage.color = new Color32(255, 255, 255, 0);
                selectedObjectPanel.SetActive(false);
                loop = false;
            }

            yield return new WaitForSeconds(0.1f);
            current += 0.1f;

            // For example, after 150 waits of 0.1 seconds the accumulated time reaches 15 and
            // polling stops.
            if (current >= maxTime)
            {
                loop = false;
            }
        }
    }

    private void Update()
    {
        if (PlayerSelectionController.instance == null)
        {
            return;
        }

        // Button states are refreshed only while no LobbyManager instance exists.
        if (PlayerSelectionController.instance != null && LobbyManager.instance == null)
        {
            if (PlayerSelectionController.instance.productionBuildings.Count > 0)
            {
                productionB.interactable = true;
                productionI.color = normalColor;
            }
            else
            {
                productionB.interactable = false;
                productionI.color = disabledColor;
                // If the last production building is gone while the production category is
                // selected, its open panel is closed as well.
                if (selectedTabIndex == 0)
                {
                    productionTab.CloseAllUI();
                }
            }
            if (PlayerSelectionController.instance.infantryBuildings.Count > 0)
            {
                infantryB.interactable = true;
                infantryI.color = normalColor;
            }
            else
            {
                infantryB.interactable = false;
                infantryI.color = disabledColor;
                // Same rule for infantry: index 2 means the infantry category is showing.
                if (selectedTabIndex == 2)
                {
                    productionTab.CloseAllUI();
                }
            }
            if (PlayerSelectionController.instance.vehicleBuildings.Count > 0)
            {
                vehicleB.interactable = true;
                vehicleI.color = normalColor;
            }
            else
            {
                vehicleB.interactable = false;
                vehicleI.color = disabledColor;
            }
            if (PlayerSelectionController.instance.airBuildings.Count > 0)
            {
                airB.interactable = true;
                airI.color = normalColor;
            }
            else
            {
                airB.interactable = false;
                airI.color = disabledColor;
            }
            if (PlayerSelectionController.instance.navalBuildings.Count > 0)
            {
                navalB.interactable = true;
                navalI.color = normalColor;
            }
            else
            {
                navalB.interactable = false;
                navalI.color = disabledColor;
            }
        }

        // Production
        for (int i = 0; i < PlayerSelectionController.instance.productionBuildings.Count; i++)
        {
            Building building = PlayerSelectionController.instance.productionBuildings[i];
            // The ContainsKey check gives each building exactly one tab across frames. Buildings
            // whose networked dead flag is set get no new tab.
            if (!productionTabs.ContainsKey(building) && !building.buildingIsDead.Value)
            {
                tabObject = Instantiate(tabPrefab);
                Button button = tabObject.GetComponent<Button>();
                // The label is the building's index in the list at the moment the tab is created.
                tabObject.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0}", i);
                // Each loop pass declares its own building variable, so every listener opens the
                // building it was created for.
                button.onClick.AddListener(() => SwitchTab(building, button.gameObject));
                button.transform.SetParent(secondaryPanel.transform);
                button.transform.position = Vector3.zero;
                if (selectedTabIndex == 0)
                {
                    tabObject.SetActive(true);
                }
                else
                {
                    tabObject.SetActive(false);
                }

                productionTabs.Add(building, tabObject);
            }
        }
        foreach (var individualTab in productionTabs)
        {
            // Unity's overloaded null check is true once the building object has been destroyed,
            // even though the dictionary still holds the reference as a key.
            if (individualTab.Key == null)
            {
                Destroy(individualTab.Value);
                if (individualTab.Value == currentTabOpen)
                {
                    productionTab.CloseAllUI();
                }
                productionTabs.Remove(individualTab.Key);
                // Removing an entry invalidates the foreach enumerator, so the loop stops after
                // one removal. Other stale tabs are removed on later frames.
                break;
            }
        }

        // Infantry
        for (int i = 0; i < PlayerSelectionController.instance.infantryBuildings.Count; i++)
        {
            Building building = PlayerSelectionController.instance.infantryBuildings[i];
            if (!infantryTabs.ContainsKey(building) && !building.buildingIsDead.Value)
            {
                tabObject = Instantiate(tabPrefab);
                Button button = tabObject.GetComponent<Button>();
                tabObject.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0}", i);
                button.onClick.AddListener(() => SwitchTab(building, button.gameObject));
                button.transform.SetParent(secondaryPanel.transform);
                button.transform.position = Vector3.zero;
                if (selectedTabIndex == 2)
                {
                    tabObject.SetActive(true);
                }
                else
                {
                    tabObject.SetActive(false);
                }

                infantryTabs.Add(building, tabObject);
            }
        }
        foreach (var individualTab in infantryTabs)
        {
            if (individualTab.Key == null)
            {
                Destroy(individualTab.Value);
                if (individualTab.Value == currentTabOpen)
                {
                    productionTab.CloseAllUI();
                }
                infantryTabs.Remove(individualTab.Key);
                break;
            }
        }

        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            // The UI hit test is taken at the moment of the click. The ability image must also
            // appear in the mouse raycast results before an ability fires.
            overUIObject = EventSystem.current.IsPointerOverGameObject();
            List<GameObject> uiRaycastObjects = Utilities.RaycastMouse();

            // A selected unit takes precedence: a building's ability is used only when no unit is
            // held.
            if (overUIObject && selectedUnit != null && uiRaycastObjects.Contains(selectedAbilityImage.gameObject))
            {
                selectedUnit.UseAbility();
            }
            else if (overUIObject && selectedBuilding != null && uiRaycastObjects.Contains(selectedAbilityImage.gameObject))
            {
                selectedBuilding.UseAbility();
            }
        }

        // DeInit selected UI
        if (PlayerSelectionController.instance.selectedUnits.Count <= 0 || PlayerSelectionController.instance.selectedBuildings.Count <= 0)
        {
            // The call is not forced, so it clears the panel only when neither the held unit nor
            // the held building still exists.
            DeInitSelectedUI(false);
        }

        if (formationInformation.activeSelf)
        {
            // Screen-space tooltips follow the cursor 80 pixels below it. The text shows the
            // controller's current spacing and column count each frame.
            formationInformation.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y - 80, Input.mousePosition.z);
            unitSpacing.text = string.Format("Spacing: {0}", formations.unitSpacing);
            column.text = string.Format("Column: {0}", formations.rectangleColumnCount);
        }

        // The attack-move tooltip simply mirrors the input controller's attack-move flag.
        if (inputController.attackMove)
        {
            attackMoveTooltip.SetActive(true);
        }
        else
        {
            attackMoveTooltip.SetActive(false);
        }
        if (attackMoveTooltip.activeSelf)
        {
            attackMoveTooltip.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y - 80, Input.mousePosition.z);
        }

        if (attackTooltip.activeSelf)
        {
            attackTooltip.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y - 80, Input.mousePosition.z);
        }
    }

    /// <summary>
    /// Checks once a second, with no timeout, until GameStart reports the networked gameReady flag.
    /// It then shows the main panel and ends.
    /// </summary>
    IEnumerator CheckHUD()
    {
        bool loop = true;

        while (loop)
        {

            if (GameStart.instance != null && GameStart.instance.gameReady.Value)
            {
                mainPanel.SetActive(true);
                loop = false;
            }

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Hides the previous category's tabs, shows every production tab and records them for the next
    /// switch, then opens the first production building. The list must not be empty; Update only
    /// makes the button interactable when it has entries.
    /// </summary>
    public void ProductionTab()
    {
        productionTab.CloseAllUI();
        ClearSecondaryTabs();

        foreach (var production in productionTabs)
        {
            production.Value.SetActive(true);
            currentTabs.Add(production.Value);
        }
        // If the first building has no tab yet, TryGetValue leaves tabObject null, and SwitchTab
        // records null as the open tab.
        productionTabs.TryGetValue(PlayerSelectionController.instance.productionBuildings[0], out GameObject tabObject);
        SwitchTab(PlayerSelectionController.instance.productionBuildings[0], tabObject);
        selectedTabIndex = 0;
    }

    public void DefenseTab()
    {

    }

    public void InfantryTab()
    {
        productionTab.CloseAllUI();
        ClearSecondaryTabs();

        foreach (var infantry in infantryTabs)
        {
            infantry.Value.SetActive(true);
            currentTabs.Add(infantry.Value);
        }
        infantryTabs.TryGetValue(PlayerSelectionController.instance.infantryBuildings[0], out GameObject tabObject);
        SwitchTab(PlayerSelectionController.instance.infantryBuildings[0], tabObject);
        selectedTabIndex = 2;
    }

    public void VehiclesTab()
    {

    }

    public void AirTab()
    {

    }

    public void NavalTab()
    {

    }

    /// <summary>
    /// Tabs destroyed by Update may still be in the list, so null entries are skipped before the
    /// list is emptied.
    /// </summary>
    void ClearSecondaryTabs()
    {
        foreach (GameObject tab in currentTabs)
        {
            if (tab != null)
            {
                tab.SetActive(false);
            }
        }
        currentTabs.Clear();
    }

    /// <summary>
    /// Opens the production panel for one building and records it as the open tab. Update later
    /// uses that record to close the panel if the building disappears.
    /// </summary>
    void SwitchTab(Building building, GameObject tab)
    {
        // While build mode is on, clicks on tabs are ignored and the current panel stays open.
        if (PlayerBuildingController.instance.buildMode)
        {
            return;
        }
        else
        {
            productionTab.CloseAllUI();
            // Only the AlliesProduction and AlliesInfantry types open a panel. Any other type just
            // closes the UI and is still recorded as open.
            switch (building.productionType)
            {
                case ProductionType.AlliesProduction:
                    productionTab.AlliesProductionTab(building);
                    break;

                case ProductionType.AlliesInfantry:
                    productionTab.AlliesInfantryTab(building);
                    break;
            }
            currentTabOpen = tab;
            currentTabBuilding = building;
        }
    }

    /// <summary>
    /// Opens the given building's panel but records the first production building's tab as the open
    /// one.
    /// </summary>
    public void GameStartSwitchTab(Building building)
    {
        productionTabs.TryGetValue(PlayerSelectionController.instance.productionBuildings[0], out GameObject tabObject);
        SwitchTab(building, tabObject);

        // Adding the tab to currentTabs lets the next category switch hide it.
        currentTabs.Add(tabObject);
    }

    /// <summary>
    /// When showUI is false, the name, sprite and reference are updated without revealing the panel
    /// or the image. A unit wins when both a unit and a building are passed.
    /// </summary>
    public void InitSelectedUI(Unit unit, Building building, bool showUI)
    {
        if (showUI)
        {
            selectedObjectPanel.SetActive(true);
            selectedAbilityImage.color = new Color32(255, 255, 255, 255);
        }

        if (unit)
        {
            selectedUnit = unit;
            selectedName.text = unit.unitName;
            selectedAbilityImage.sprite = unit.abilityImage;
        }
        else if (building)
        {
            selectedBuilding = building;
            selectedName.text = building.buildingName;
            selectedAbilityImage.sprite = building.abilityImage;
        }
    }

    /// <summary>
    /// Forced calls always clear the panel. Otherwise it is cleared only once both references are
    /// null or destroyed.
    /// </summary>
    public void DeInitSelectedUI(bool forceDeInit)
    {
        if (((selectedUnit == null && selectedBuilding == null) || forceDeInit))
        {
            selectedName.text = "";
            // Alpha 0 hides the ability image while keeping it in place, matching the state set in
            // Start.
            selectedAbilityImage.color = new Color32(255, 255, 255, 0);
            selectedObjectPanel.SetActive(false);
            selectedUnit = null;
            selectedBuilding = null;
        }
    }

    /// <summary>
    /// Each formation button clears the EventSystem selection after applying the formation, so the
    /// button does not stay selected.
    /// </summary>
    public void LineFormationB()
    {
        formations.LineFormation();
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void CircleFormationB()
    {
        formations.CircleFormation();
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void TriangleFormationB()
    {
        formations.TriangleFormation();
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void ConeFormationB()
    {
        formations.ConeFormation();
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void RectangleFormationB()
    {
        formations.RectangleFormation();
        EventSystem.current.SetSelectedGameObject(null);
    }
}
