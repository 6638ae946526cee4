/*
 * Keeps the local player's unit and building lists and turns input into selections and orders.
 * SelectionBox is called every frame by the input controller with the box action's value: while
 * held, it sizes a screen-space rectangle and previews health bars; on release, it selects the
 * units inside. UnitMove and UnitAttack send orders to selectedUnits through server RPCs and clear
 * the input controller's attackMove. Most operations do nothing while the formations controller is
 * in formation mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class PlayerSelectionController : NetworkBehaviour
{
    public static PlayerSelectionController instance;

    [Header("Unit Data")]
    public List<Unit> avaliableUnits = new List<Unit>();
    public List<Unit> selectedUnits = new List<Unit>();

    [Header("Building Data")]
    public List<Building> avaliableBuildings = new List<Building>();
    public List<Building> selectedBuildings = new List<Building>();

    public List<Building> productionBuildings = new List<Building>();
    public List<Building> infantryBuildings = new List<Building>();
    public List<Building> vehicleBuildings = new List<Building>();
    public List<Building> airBuildings = new List<Building>();
    public List<Building> navalBuildings = new List<Building>();

    [Header("References")]
    [SerializeField]
    private FormationsController formations;
    [SerializeField]
    private RectTransform selectionBox;
    [SerializeField]
    private PlayerInputController inputController;

    public Building selectedBuilding;


    [Header("Other Data")]
    [SerializeField]
    private LayerMask terrainMask;
    /// <summary>
    /// Screen corner where the current drag started.
    /// </summary>
    private Vector2 mouseStartPosition;
    private Vector3 hitPoint;
    /// <summary>
    /// Screen-space box kept from the last held frame and used on the release frame.
    /// </summary>
    private Bounds bounds;

    private float width;
    private float height;

    System.Collections.IEnumerator Start()
    {
        bool loop = true;
        float current = 0f;
        int maxTime = 15;
        while (loop)
        {
            if (IsLocalPlayer)
            {
                instance = this;
                loop = false;
            }
            yield return new WaitForSeconds(0.1f);
            current += 0.1f;
            if (current >= maxTime)
            {
                loop = false;
            }
        }
    }

    /// <summary>
    /// Handles the actual selection box with the mouse
    /// </summary>
    /// <param name="pressed"></param>
    /// <param name="overUI"></param>
    public void SelectionBox(Vector2 pressed, bool overUI)
    {
        if (pressed.y > 0)
        {
            // Starting over UI or in build mode keeps the box hidden and moves the start point to
            // the cursor each frame, so width and height stay zero. The start point is not moved
            // when Utilities.RaycastMouse's result contains the box object.
            if (!overUI && !PlayerBuildingController.instance.buildMode)
            {
                selectionBox.gameObject.SetActive(true);
            }
            else
            {
                if (!Utilities.RaycastMouse().Contains(selectionBox.gameObject))
                {
                    mouseStartPosition = Input.mousePosition;
                }
            }

            // Example: start (100,100), cursor (60,180) gives width -40 and height 80, a centre of
            // (80,140) and a size of (40,80).
            width = Input.mousePosition.x - mouseStartPosition.x;
            height = Input.mousePosition.y - mouseStartPosition.y;

            selectionBox.anchoredPosition = mouseStartPosition + new Vector2(width / 2, height / 2);
            selectionBox.sizeDelta = new Vector2(Mathf.Abs(width), Mathf.Abs(height));

            bounds = new Bounds(selectionBox.anchoredPosition, selectionBox.sizeDelta);

            foreach (Unit unit in avaliableUnits)
            {
                if (!unit.unitIsDead.Value)
                {
                    // Units already selected keep their health bars; others show them only while
                    // inside the box.
                    if (UnitIsInSelectionBox(PlayerCamera.instance.playerCamera.WorldToScreenPoint(unit.transform.position), bounds) && !selectedUnits.Contains(unit))
                    {
                        if (unit.healthUIObject != null)
                        {
                            unit.healthUIObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (!selectedUnits.Contains(unit))
                        {
                            if (unit.healthUIObject != null)
                            {
                                unit.healthUIObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
        // On release, every live unit inside the last box that is not already selected is
        // selected.
        if (pressed.y <= 0)
        {
            foreach(Unit unit in avaliableUnits)
            {
                if (!unit.unitIsDead.Value)
                {
                    if (UnitIsInSelectionBox(PlayerCamera.instance.playerCamera.WorldToScreenPoint(unit.transform.position), bounds))
                    {
                        if (!selectedUnits.Contains(unit))
                        {
                            unit.SelectUnit(instance);
                        }
                    }
                }
            }

            // Zero-size bounds contain no point under the strict test, so a later release without
            // a drag selects nothing.
            bounds = new Bounds(new Vector3(0,0,0), new Vector3(0,0,0));
            mouseStartPosition = Input.mousePosition;
            selectionBox.sizeDelta = new Vector2(0, 0);
            selectionBox.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Outside formation mode, the terrain hit is sent to the formations controller. The attack
    /// move flag goes to every selected unit even when the ray misses. attackMove is cleared in
    /// every case.
    /// </summary>
    public void UnitMove()
    {
        if (!formations.inFormationMode) //If not in formation mode, just move the units like normal
        {
            RaycastHit hit;
            if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
            {
                hitPoint = hit.point;
                formations.MoveInFormation(hit.point);
            }
            foreach (Unit unit in selectedUnits)
            {
                if (inputController.attackMove)
                {
                    unit.SetAMoveServerRpc(true);
                }
                else
                {
                    unit.SetAMoveServerRpc(false);
                }
                unit.isAttacking = false;
            }
        }
        inputController.attackMove = false;
    }

    /// <summary>
    /// The target is sent by its NetworkObjectId; hitPoint is only recorded.
    /// </summary>
    public void UnitAttack(Building building)
    {
        if (!formations.inFormationMode)
        {
            if (building != null)
            {
                RaycastHit hit;
                if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
                {
                    hitPoint = hit.point;
                }

                foreach (Unit unit in selectedUnits)
                {
                    unit.AttackServerRpc(building.NetworkObjectId);
                }
            }
        }
        inputController.attackMove = false;
    }

    /// <summary>
    /// Both components must be positive before a ghost formation is shown at the terrain point
    /// under the cursor.
    /// </summary>
    public void FormationMove(Vector2 mouseClick)
    {
        if (mouseClick.y > 0)
        {
            if (mouseClick.x > 0)
            {
                RaycastHit hit;
                if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
                {
                    hitPoint = hit.point;
                    formations.GhostFormation(hit.point);
                }
            }
        }
    }

    public void SingleSelect(InputAction.CallbackContext context)
    {
        RaycastHit hit;
        if (!formations.inFormationMode)
        {
            if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit))
            {
                if (hit.collider.gameObject != null)
                {
                    // Clicking an object without a Building sets selectedBuilding to null.
                    selectedBuilding = hit.collider.gameObject.GetComponent<Building>();
                    if (selectedBuilding != null)
                    {
                        selectedBuilding.SelectBuilding();
                    }
                }
            }
        }
    }

    public void DeselectEverything(InputAction.CallbackContext context)
    {
        if (!formations.inFormationMode)
        {
            // Copies are iterated so DeselectUnit or DeselectBuilding can change selectedUnits or
            // selectedBuildings without breaking the enumeration.
            List<Unit> units = new List<Unit>();

            foreach (Unit unit in selectedUnits)
            {
                units.Add(unit);
            }
            foreach (Unit unit in units)
            {
                unit.DeselectUnit(instance);
            }

            List<Building> buildings = new List<Building>();

            foreach (Building building in selectedBuildings)
            {
                buildings.Add(building);
            }
            foreach (Building building in buildings)
            {
                building.DeselectBuilding();
            }

            if (selectedBuilding != null)
            {
                selectedBuilding.DeselectBuilding();
                selectedBuilding = null;
            }

            // Clears attack state too, so a click after deselecting cannot order an attack.
            inputController.unitAttack = false;
            UI_PlayerHUD.instance.attackTooltip.SetActive(false);
        }
    }

    /// <summary>
    /// Strict comparisons leave out points on the edge, and a zero-size box contains nothing.
    /// </summary>
    private bool UnitIsInSelectionBox(Vector2 position, Bounds bounds)
    {
        return position.x > bounds.min.x && position.x < bounds.max.x && position.y > bounds.min.y && position.y < bounds.max.y;
    }
}
