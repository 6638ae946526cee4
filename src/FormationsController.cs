/*
 * Turns the selected units' current positions into formation slots and issues move orders to them.
 * A command either sends units straight to computed slots or, through GhostFormation, places one
 * ghost per unit under a parent object that turns every frame to face the terrain point under the
 * cursor. Releasing the left mouse button sends each unit to its ghost's world position and clears
 * the ghosts. While the button is held, keys change spacing or column count and flag a rebuild,
 * which the next GhostFormation call applies around the first clicked point. The chosen shape is
 * remembered as a key, so every position query rebuilds it with the current settings.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class FormationsController : MonoBehaviour
{
    /// <summary>
    /// Changed with F and G while ghosts are shown, and kept between 5 and 10 there.
    /// </summary>
    public int unitSpacing = 5;

    /// <summary>
    /// Changed with V and B while ghosts are shown, and kept between 1 and 5 there.
    /// </summary>
    public int rectangleColumnCount = 2;

    [SerializeField] private bool pivotInMiddle = true;

    /// <summary>
    /// Empty means no shape has been chosen yet, and GetPositions then falls back to the rectangle.
    /// </summary>
    private string formationKey = "";

    [SerializeField] private PlayerSelectionController controller;

    /// <summary>
    /// Enable to add imperfections to formations
    /// </summary>
    [SerializeField] private bool noiseEnabled = false;

    [SerializeField, ReadOnly] private IFormation formation;

    // ghosts
    [SerializeField] private GameObject ghostPrefab;
    private List<GameObject> ghostUnits = new List<GameObject>();

    public bool ghostsDone;

    GameObject parent;

    private List<Vector3> positions = new List<Vector3>();
    private bool redoFormation;

    Vector3 originalPosition;

    public bool inFormationMode;

    void Update()
    {
        if (ghostsDone == true)
        {
            if (parent != null)
            {
                var hitPoint = PlayerCamera.instance.terrainHitPoint;
                parent.transform.LookAt(hitPoint);
            }

            // Releasing the button commits the ghost formation. The zero point is not used,
            // because ghostsDone sends MoveInFormation into its ghost branch. The key checks below
            // therefore count only while the button is held.
            if (!Input.GetKey(KeyCode.Mouse0))
            {
                MoveInFormation(Vector3.zero);
                return;
            }

            if (Input.GetKeyDown(KeyCode.F))
            {
                unitSpacing++;
                if (unitSpacing > 10)
                {
                    unitSpacing = 10;
                }
                redoFormation = true;
            }
            else if (Input.GetKeyDown(KeyCode.G))
            {
                unitSpacing--;
                // Dropping to 4 snaps back to 5, so spacing never goes under 5.
                if (unitSpacing <= 4)
                {
                    unitSpacing = 5;
                }
                redoFormation = true;
            }
            else if (Input.GetKeyDown(KeyCode.V))
            {
                rectangleColumnCount++;

                if (rectangleColumnCount > 5)
                {
                    rectangleColumnCount = 5;
                }

                redoFormation = true;
            }
            else if (Input.GetKeyDown(KeyCode.B))
            {
                rectangleColumnCount--;

                if (rectangleColumnCount <= 0)
                {
                    rectangleColumnCount = 1;
                }
                redoFormation = true;
            }
        }
    }

    public void MoveInFormation(Vector3 hitPoint)
    {
        if (ghostUnits.Count > 0 || ghostsDone == true)
        {
            // Ghosts are matched to units by index, so ghostUnits must hold one ghost per selected
            // unit in selection order, as GhostFormation creates them.
            for (int i = 0; i < controller.selectedUnits.Count; i++)
            {
                var ghost = ghostUnits[i];

                // Ghost positions are read in world space, so the rotation the parent got in
                // Update carries into the move orders.
                controller.selectedUnits[i].MoveUnitServerRpc(ghost.transform.position, false);
            }

            ClearGhosts();
        }
        else
        {
            List<Vector3> newPositions = GetPositions(hitPoint);

            for (int i = 0; i < controller.selectedUnits.Count; i++)
            {
                controller.selectedUnits[i].MoveUnitServerRpc(newPositions[i], false);
            }
        }

    }

    public void GhostFormation(Vector3 hitPoint)
    {

        // Rebuild path: a fresh, unrotated parent is placed at originalPosition, so the rebuilt
        // formation starts from the first clicked point rather than from the current cursor.
        if (ghostsDone == true && redoFormation == true)
        {
            Destroy(parent);

            parent = new GameObject("Ghost Formation");
            parent.transform.position = originalPosition;

            List<Vector3> newPositions = GetPositions(originalPosition);

            for (int i = 0; i < ghostUnits.Count; i++)
            {
                var ghost = ghostUnits[i];

                var newPos = newPositions[i];

                // Each ghost is detached first because Destroy on the old parent takes effect at
                // frame end and would take its children with it.
                ghost.transform.SetParent(null);
                ghost.transform.position = newPos;
                ghost.transform.SetParent(parent.transform);
            }

            redoFormation = false;
        }
        else if (ghostsDone != true)
        {
            List<Vector3> newPositions = GetPositions(hitPoint);

            parent = new GameObject("Ghost Formation");
            // The parent and originalPosition use the camera's terrain hit point, while the slots
            // come from the hitPoint argument.
            parent.transform.position = PlayerCamera.instance.terrainHitPoint;

            originalPosition = PlayerCamera.instance.terrainHitPoint;

            for (int i = 0; i < newPositions.Count; i++)
            {
                var newPos = newPositions[i];
                // Each ghost comes from its own unit's ghostPrefab and is tinted with the local
                // player's color.
                var ghost = Instantiate(controller.selectedUnits[i].ghostPrefab);

                ghost.SetColorLocal(Player.instance.playerColor.Value);

                ghost.transform.position = newPos;
                ghost.transform.SetParent(parent.transform);
                ghostUnits.Add(ghost);
            }
            UI_PlayerHUD.instance.formationInformation.SetActive(true);
            ghostsDone = true;
        }

        inFormationMode = true;

    }

    private List<Vector3> GetPositions(Vector3 hitPoint)
    {

        // The shape object is rebuilt on every call, so spacing and column changes take effect.
        if (formationKey == "")
        {
            RectangleFormation();
        }
        else if (formationKey == "Li")
        {
            LineFormation();
        }
        else if (formationKey == "Ci")
        {
            CircleFormation();
        }
        else if (formationKey == "Tr")
        {
            TriangleFormation();
        }
        else if (formationKey == "Co")
        {
            ConeFormation();
        }
        else if (formationKey == "Re")
        {
            RectangleFormation();
        }

        List<Vector3> unitPositions = new List<Vector3>();
        List<Vector3> actualPositions = new List<Vector3>();

        foreach (var unit in controller.selectedUnits)
        {
            unitPositions.Add(unit.transform.position);
        }

        // Gets the current unit positions, the shape and the target point, and its UnitPositions
        // are read by unit index below.
        UnitsFormationPositions unitsFormationPositions = FormationPositioner.GetPositions(unitPositions, formation, hitPoint, 4);

        for (int i = 0; i < controller.selectedUnits.Count; i++)
        {
            Vector3 pos = unitsFormationPositions.UnitPositions[i];

            if (noiseEnabled == true)
            {
                // Optional noise makes the shape less regular by offsetting each slot.
                pos += FormationHelper.GetNoise(0.2f);
            }

            actualPositions.Add(pos);
        }

        return actualPositions;
    }

    /// <summary>
    /// Resets all ghost state, hides the formation hint in the HUD and ends formation mode;
    /// MoveInFormation calls it after turning ghosts into orders.
    /// </summary>
    public void ClearGhosts()
    {
        foreach (var ghost in ghostUnits)
        {
            Destroy(ghost);
        }

        if (parent != null)
        {
            Destroy(parent);
            parent = null;
        }

        ghostUnits.Clear();
        ghostsDone = false;
        UI_PlayerHUD.instance.formationInformation.SetActive(false);

        inFormationMode = false;
    }

    public void LineFormation()
    {
        formation = new LineFormation(unitSpacing);
        formationKey = "Li";
    }

    public void CircleFormation()
    {
        formation = new CircleFormation(spacing: unitSpacing, 360);
        formationKey = "Ci";
    }

    public void TriangleFormation()
    {
        // The triangle always uses a fixed pivot setting, while the cone and rectangle follow
        // pivotInMiddle.
        formation = new TriangleFormation(unitSpacing, centerUnits: true, pivotInMiddle: false);
        formationKey = "Tr";
    }

    public void ConeFormation()
    {
        formation = new ConeFormation(unitSpacing, pivotInMiddle);
        formationKey = "Co";
    }

    public void RectangleFormation()
    {
        formation = new RectangleFormation(rectangleColumnCount, unitSpacing, centerUnits: true, pivotInMiddle);
        formationKey = "Re";
    }
}
