/*
 * Drives a local game through typed input to pack the construction yard into an MCV and to deploy
 * it again through a placement ghost. The scripts chain together: Local starts the game, Pack
 * selects the yard and presses Q, and SelectMcv box-selects what stands at the yard's screen
 * point. The checks then look at scene objects, the selection and HUD lists, and the screen dumps
 * in Game.Output.
 */
using UnityEngine;
using Xunit;

// Packing and deploying in a local game: the yard at (-600, 0, -400), (960, 518) on screen, packs into an MCV and deploys again.
public class MCVTests
{
    const string Local = "click \"Local Game Button\"\nwait 3\n";
    /// <summary>
    /// The yard is selected by a click, then Q packs it. The screen dump 0.5 s later catches the
    /// packing model still at the yard's position, and the final 1 s lets the MCV appear.
    /// </summary>
    const string Pack = "point \"Allies Construction Yard Model\"\nwait 0.1\npress Mouse0\nwait 0.1\npress Q\nwait 0.5\nscreen\nwait 1\n";
    /// <summary>
    /// The drag runs from (900, 450) to (1020, 590), a box around the screen point (960, 518) where
    /// the yard stood.
    /// </summary>
    const string SelectMcv = "mouse 900 450\nwait 0.1\ndown Mouse0\nmouse 1020 590\nwait 0.1\nup Mouse0\nwait 0.1\n";

    /// <summary>
    /// FindObjectOfType gives null when no such object exists, which is what the Assert.Null checks
    /// rely on.
    /// </summary>
    static AlliesMCV Mcv => Object.FindObjectOfType<AlliesMCV>();
    static AlliesConstructionYard Yard => Object.FindObjectOfType<AlliesConstructionYard>();

    [Fact]
    public void QPacksTheSelectedYardIntoAnMcv()
    {
        Game.Play(Local + Pack);
        Assert.Contains("SkinnedMeshRenderer \"Allies MCV Transform Model\" at (-600.00, 0.00, -400.00)", Game.Output.ToString());
        Assert.Null(Yard);
        Assert.Null(Object.FindObjectOfType<AlliesMCVTransform>());
        Assert.Equal(new Vector3(-600, 0, -400), Mcv.transform.position);
        Assert.Contains(Mcv, PlayerSelectionController.instance.avaliableUnits);
        Assert.Empty(PlayerSelectionController.instance.productionBuildings);
        Assert.Empty(UI_PlayerHUD.instance.productionTabs);
    }

    [Fact]
    public void QGivesAYardGhostWherePlacingDeploysTheMcv()
    {
        // The second Q, with the MCV selected, gives the yard ghost. The click at (960, 300)
        // places it, and the 8 s wait lets the MCV deploy there.
        Game.Play(Local + Pack + SelectMcv + "press Q\nmouse 960 300\nwait 0.1\nscreen\npress Mouse0\nwait 8");
        var target = PlayerCamera.instance.terrainHitPoint;
        // Taking index 2 keeps only what follows the second "Version Text" line, so the screen
        // dump made while packing cannot match.
        Assert.Contains($"SkinnedMeshRenderer \"Allies Construction Yard Model\" at ({target.x:F2}, 0.00, {target.z:F2})", Game.Output.ToString().Split("Text \"Version Text\"")[2]);
        Assert.Null(Mcv);
        var yard = Yard;
        Assert.Equal(target, yard.transform.position);
        Assert.Contains(yard, PlayerSelectionController.instance.productionBuildings);
        Assert.True(UI_PlayerHUD.instance.productionTabs.ContainsKey(yard));
        Assert.False(PlayerBuildingController.instance.buildMode);
    }

    [Fact]
    public void TheYardGhostIsRefusedOnABuildingAndTheYardFacesTheDrag()
    {
        // A ghost over a building is expected to turn red and stay in build mode. The click does
        // not deploy, so the MCV remains at the yard's old position.
        Game.Play(UnitTests.Train + Pack + SelectMcv + "press Q\nmouse 1300 500\nwait 0.2\npress Mouse0\nwait 1");
        var ghost = PlayerBuildingController.instance.buildingGhost;
        Assert.Equal(Color.red, ghost.GetComponentInChildren<SkinnedMeshRenderer>().material.values["_Is_Building_Color"]);
        Assert.True(PlayerBuildingController.instance.buildMode);
        Assert.Equal(new Vector3(-600, 0, -400), Mcv.transform.position);
        // While the ghost exists it is itself the only AlliesConstructionYard in the scene.
        Assert.Same(ghost, Yard.gameObject);

        // Held down and dragged, the ghost turns toward the pointer, and the yard keeps that facing.
        Game.Play(Local + Pack + SelectMcv + "press Q\nmouse 960 300\nwait 0.1\ndown Mouse0\nmouse 1300 300\nwait 0.1\nup Mouse0\nwait 8");
        var yard = Yard.transform;
        var facing = (PlayerCamera.instance.terrainHitPoint - yard.position).normalized;
        // The yard's forward axis must be within 0.01 of the unit vector from its position to the
        // last terrain point under the pointer.
        Assert.True(Vector3.Distance(facing, yard.forward) < 0.01f, $"{yard.forward} is not {facing}");
    }
}
