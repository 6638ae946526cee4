/*
 * Routes player input to the camera, selection, building and production tab controllers. Awake
 * finds the actions in the input asset and subscribes callbacks, which OnDestroy removes again;
 * OnEnable turns the action maps on. On the local player, Update polls the camera, selection box
 * and formation actions, forwards them, and raycasts the cursor to track the hovered building.
 * That hover sets unitAttack and the attack tooltip, and DoUnitAction later reads unitAttack to
 * choose between attacking the building and moving.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class PlayerInputController : NetworkBehaviour
{
    [Header("References")]
    [SerializeField]
    private InputActionAsset input;
    [SerializeField]
    private PlayerSelectionController selectionController;
    [SerializeField]
    private UI_ProductionTab productionTab;
    [SerializeField]
    private PlayerCamera playerCamera;

    /// <summary>
    /// These four actions are polled in Update rather than subscribed, because their values are
    /// needed every frame.
    /// </summary>
    private InputAction moveCamera;
    private InputAction cameraHeight;
    private InputAction selectionBox;
    private InputAction formationMove;
    /// <summary>
    /// Refreshed each Update and read by the production tab callbacks, so clicks reach the tab only
    /// while the pointer is over UI.
    /// </summary>
    private bool overUI;

    /// <summary>
    /// Set by the Attack Move action when units are selected and cleared by UnitMove, UnitAttack,
    /// or an empty selection.
    /// </summary>
    public bool attackMove;

    /// <summary>
    /// True while the hovered building is a valid attack target for the selected units.
    /// </summary>
    public bool unitAttack;
    public GameObject gameObjectHover;
    public Building buildingHover;


    /// <summary>
    /// Every subscription here has a matching removal in OnDestroy; a new one added without it
    /// would keep a delegate to a destroyed component on the action.
    /// </summary>
    private void Awake()
    {

        moveCamera = input.FindActionMap("Player Camera").FindAction("Camera Movement");
        cameraHeight = input.FindActionMap("Player Camera").FindAction("Camera Height");
        input.FindActionMap("Player Camera").FindAction("Toggle Camera Mouse Movement").performed += playerCamera.ToggleMouseMovement;


        selectionBox = input.FindActionMap("Player Selection Controller").FindAction("Selection Box");
        input.FindActionMap("Player Selection Controller").FindAction("Do Action").performed += DoUnitAction;
        input.FindActionMap("Player Selection Controller").FindAction("Deselect").performed += selectionController.DeselectEverything;
        input.FindActionMap("Player Selection Controller").FindAction("Select").performed += selectionController.SingleSelect;
        formationMove = input.FindActionMap("Player Selection Controller").FindAction("Formation Move");

        input.FindActionMap("Player Units and Buildings").FindAction("Use Ability").performed += UnitAbility;
        input.FindActionMap("Player Units and Buildings").FindAction("Attack Move").performed += UnitAttackMove;

        input.FindActionMap("Player Debug").FindAction("Toggle Friendly Fire").performed += ToggleFriendlyFire;

        input.FindActionMap("Player Production Tab").FindAction("Left Click UI").performed += PTabLeftClick;
        input.FindActionMap("Player Production Tab").FindAction("Right Click UI").performed += PTabRightClick;
    }

    private void Update()
    {
        if (IsLocalPlayer)
        {
            // Returns until PlayerCamera.instance is set, because every later step uses it.
            if (PlayerCamera.instance == null)
            {
                return;
            }
            overUI = EventSystem.current.IsPointerOverGameObject();

            Vector2 moveVector = moveCamera.ReadValue<Vector2>();
            Vector2 cameraHeightVector = cameraHeight.ReadValue<Vector2>();
            Vector2 selectionVector = selectionBox.ReadValue<Vector2>();
            Vector2 formationVector = formationMove.ReadValue<Vector2>();

            PlayerCamera.instance.MoveCamera(moveVector, Time.deltaTime);
            PlayerCamera.instance.CameraHeight(cameraHeightVector, Time.deltaTime);
            // While the formation action's x component is positive, the selection box is not
            // updated, so a formation drag does not also draw a box.
            if (formationVector.x <= 0)
            {
                selectionController.SelectionBox(selectionVector, overUI);
            }
            if (selectionController.selectedUnits.Count > 0)
            {
                selectionController.FormationMove(formationVector);
            }
            
            if (selectionController.selectedUnits.Count <= 0)
            {
                attackMove = false;
            }

            RaycastHit hit;
            if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit))
            {
                GameObject hitGameObject = hit.collider.gameObject;
                // buildingHover still holds last frame's value here, so a frame after no building
                // was hovered starts with the tooltip off.
                if (buildingHover == null)
                {
                    UI_PlayerHUD.instance.attackTooltip.SetActive(false);
                    unitAttack = false;
                }
                // When the cursor moves to another object, the previously hovered building gets
                // OffHover before the new one is checked.
                if (hitGameObject != gameObjectHover)
                {
                    if (buildingHover != null)
                    {
                        UI_PlayerHUD.instance.attackTooltip.SetActive(false);
                        unitAttack = false;
                        buildingHover.OffHover();
                        buildingHover = null;
                    }
                }
                gameObjectHover = hitGameObject;
                // Fetched again each frame, so OnHover is called every frame the cursor stays on a
                // building.
                buildingHover = gameObjectHover.GetComponent<Building>();
                if (buildingHover)
                {
                    buildingHover.OnHover();
                    if (selectionController.selectedUnits.Count > 0 && !PlayerBuildingController.instance.buildMode)
                    {
                        // In a local game, any building with health above zero can be targeted;
                        // online, only one whose assignedHwid differs from the local player's.
                        if (GameStart.instance.localGame)
                        {
                            if (buildingHover.health.Value > 0)
                            {
                                UI_PlayerHUD.instance.attackTooltip.SetActive(true);
                                unitAttack = true;
                            }
                        }
                        else
                        {
                            if (buildingHover.health.Value > 0)
                            {
                                if (buildingHover.assignedHwid.Value != Player.instance.playerHwid.Value)
                                {
                                    UI_PlayerHUD.instance.attackTooltip.SetActive(true);
                                    unitAttack = true;
                                }
                                else
                                {
                                    UI_PlayerHUD.instance.attackTooltip.SetActive(false);
                                    unitAttack = false;
                                }
                            }
                        }
                    }
                }
            }
            else if (buildingHover != null)
            {
                // The ray hit nothing, so the hover ends and attack state is cleared.
                UI_PlayerHUD.instance.attackTooltip.SetActive(false);
                unitAttack = false;
                buildingHover.OffHover();
                buildingHover = null;
            }
        }
    }

    /// <summary>
    /// Enables all five maps on every copy, while OnDisable disables them only on the local player.
    /// </summary>
    private void OnEnable()
    {
        input.FindActionMap("Player Debug").Enable();
        input.FindActionMap("Player Camera").Enable();
        input.FindActionMap("Player Selection Controller").Enable();
        input.FindActionMap("Player Units and Buildings").Enable();
        input.FindActionMap("Player Production Tab").Enable();
    }


    private void OnDisable()
    {
        if (IsLocalPlayer)
        {
            input.FindActionMap("Player Debug").Disable();
            input.FindActionMap("Player Camera").Disable();
            input.FindActionMap("Player Selection Controller").Disable();
            input.FindActionMap("Player Units and Buildings").Disable();
            input.FindActionMap("Player Production Tab").Disable();
        }
    }

    private void OnDestroy()
    {
        input.FindActionMap("Player Camera").FindAction("Toggle Camera Mouse Movement").performed -= playerCamera.ToggleMouseMovement;
        input.FindActionMap("Player Selection Controller").FindAction("Do Action").performed -= DoUnitAction;
        input.FindActionMap("Player Selection Controller").FindAction("Deselect").performed -= selectionController.DeselectEverything;
        input.FindActionMap("Player Selection Controller").FindAction("Select").performed -= selectionController.SingleSelect;
        input.FindActionMap("Player Units and Buildings").FindAction("Use Ability").performed -= UnitAbility;
        input.FindActionMap("Player Units and Buildings").FindAction("Attack Move").performed -= UnitAttackMove;
        input.FindActionMap("Player Debug").FindAction("Toggle Friendly Fire").performed -= ToggleFriendlyFire;
        input.FindActionMap("Player Production Tab").FindAction("Left Click UI").performed -= PTabLeftClick;
        input.FindActionMap("Player Production Tab").FindAction("Right Click UI").performed -= PTabRightClick;
    }

    /// <summary>
    /// Uses the unitAttack state from the latest Update to order an attack on the hovered building
    /// instead of a move.
    /// </summary>
    private void DoUnitAction(InputAction.CallbackContext context)
    {
        if (unitAttack)
        {
            selectionController.UnitAttack(buildingHover);
        }
        else
        {
            selectionController.UnitMove();
        }
    }

    /// <summary>
    /// Triggers the ability on every selected unit and also on the single selectedBuilding.
    /// </summary>
    private void UnitAbility(InputAction.CallbackContext context)
    {
        foreach (Unit unit in selectionController.selectedUnits)
        {
            unit.UseAbility();
        }
        if (selectionController.selectedBuilding != null)
        {
            selectionController.selectedBuilding.UseAbility();
        }
    }

    /// <summary>
    /// Armed only when units are selected, so an attack move cannot be pending with an empty
    /// selection.
    /// </summary>
    private void UnitAttackMove(InputAction.CallbackContext context)
    {
        if (selectionController.selectedUnits.Count > 0)
        {
            attackMove = true;
        }
    }

    private void ToggleFriendlyFire(InputAction.CallbackContext context)
    {
        foreach (Unit unit in selectionController.selectedUnits)
        {
            unit.ToggleFriendFire();
        }
    }

    #region Production Tab

    /// <summary>
    /// Left click passes 0 and right click passes 1 to the production tab.
    /// </summary>
    private void PTabLeftClick(InputAction.CallbackContext context)
    {
        if (overUI)
        {
            productionTab.MouseClick(0);
        }
    }

    private void PTabRightClick(InputAction.CallbackContext context)
    {
        if (overUI)
        {
            productionTab.MouseClick(1);
        }
    }

    #endregion
}
