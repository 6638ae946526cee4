/*
 * Tests selection, movement, formations, attacks and the shield in a local game. Nearly every test
 * plays Train, which builds a barracks and trains three peacekeepers, then Select, which drags a
 * box over them, and appends its own keys and waits; assertions then read
 * PlayerSelectionController.instance, the units' components and the text of the printed screens.
 * Enemy spawns extra peacekeepers owned by "enemy" and takes the last one found as the new one.
 * Outline reads the second material's values and Animation reads the Animator's non-public "state"
 * field by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Selecting, moving, formations, attacks and the shield in a local game: a barracks is built and trains three peacekeepers, which the drag box selects.
public class UnitTests
{
    // Local game, barracks placed at (-554, 0, -403), three peacekeepers at its unit spawn (about (1327, 410) on screen).
    internal const string Train = "click \"Local Game Button\"\nwait 3\npoint \"Allies Barracks Timer\"\npress Mouse0\nwait 2\npress Mouse0\n" +
        "mouse 1300 500\nwait 0.2\npress Mouse0\nwait 2\nclick \"Infantry Button\"\nwait 0.2\npoint \"Allies Peacekeeper Timer\"\n" +
        "press Mouse0\npress Mouse0\npress Mouse0\nwait 6\n";
    /// <summary>
    /// The box runs from 1250 350 to 1400 470, so it encloses the spawn point at about 1327 410
    /// where all three stand.
    /// </summary>
    const string Select = "mouse 1250 350\nwait 0.1\ndown Mouse0\nmouse 1400 470\nwait 0.1\nup Mouse0\nwait 0.1\n";

    static PlayerSelectionController Selection => PlayerSelectionController.instance;
    /// <summary>
    /// Counts every peacekeeper in the scene, including the ones Enemy spawns.
    /// </summary>
    static List<Unit> Units => Object.FindObjectsOfType<AlliesPeacekeeper>().Cast<Unit>().ToList();
    static AlliesConstructionYard Yard => Object.FindObjectOfType<AlliesConstructionYard>();
    // What each `screen` printed, in order.
    static string[] Screens => Game.Output.ToString().Split("Text \"Version Text\"").Skip(1).ToArray();

    /// <summary>
    /// The default tolerance is 0.1 units; the message shows both vectors on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.1f) =>
        Assert.True(Vector3.Distance(expected, actual) < within, $"{actual} is not near {expected}");

    [Fact]
    public void DragBoxSelectsUnitsClickSelectsABuildingEscapeDeselects()
    {
        Game.Play(Train + Select + "screen\nclick \"Allies Construction Yard Model\"\nwait 0.1\nscreen\npress Escape\nwait 0.1");
        var screens = Screens;
        // Splitting on the health image gives one more piece than there are bars, so three bars
        // give four pieces.
        Assert.Equal(3, screens[0].Split("Image \"Health\"").Length - 1);
        Assert.Contains("Text \"Selected Name\" \"Allies Peacekeeper\"", screens[0]);
        Assert.Contains("Text \"Selected Name\" \"Allies Construction Yard\"", screens[1]);
        // After Escape the selection, the health bars and the Selected Object Panel are all gone.
        Assert.Empty(Selection.selectedUnits);
        Assert.Null(Selection.selectedBuilding);
        Assert.All(Units, u => Assert.False(u.healthUIObject.activeSelf || u.isUnitSelected));
        Assert.Null(Game.Find<RectTransform>("Selected Object Panel"));
    }

    [Fact]
    public void TheDragBoxOutlinesTheSelectedInThePlayersColourUntilEscape()
    {
        // The three spread out and are deselected, then a box takes the front one alone.
        Game.Play(Train + Select + "mouse 1100 300\npress Mouse1\nwait 5\npress Escape\nmouse 1050 230\nwait 0.1\ndown Mouse0\nmouse 1140 290\nwait 0.1\nup Mouse0\nwait 0.1");
        // The front unit alone lies inside the second box, so Single also checks that no other
        // unit was selected.
        var selected = Selection.selectedUnits.Single();
        // Outline 1 with Pointers.blue marks the selected unit; the others keep outline 0.
        Assert.Equal(new object[] { 1f, (Color)Pointers.blue }, new[] { "_SetOutline", "_OutlineColor" }.Select(k => Outline(selected)[k]));
        Assert.All(Units.Where(u => u != selected), u => Assert.Equal(0f, Outline(u)["_SetOutline"]));
        // What Escape calls.
        Selection.DeselectEverything(default);
        Assert.Equal(0f, Outline(selected)["_SetOutline"]);
    }

    [Fact]
    public void RightClickMovesTheSelectionIntoARectangle()
    {
        Game.Play(Train + Select + "mouse 1100 300\npress Mouse1\nwait 5");
        var target = PlayerCamera.instance.terrainHitPoint;
        var spawn = Game.Find<Transform>("Unit Spawn").position;
        // The expected spots come from the same FormationPositioner with a RectangleFormation(2,
        // 5, true, true) from three units at the spawn point, matched to selectedUnits in order.
        var expected = FormationPositioner.GetPositions(new List<Vector3> { spawn, spawn, spawn }, new RectangleFormation(2, 5, true, true), target).UnitPositions;
        for (int i = 0; i < 3; i++)
            Near(expected[i], Selection.selectedUnits[i].transform.position);
    }

    [Fact]
    public void OrdersWithThePointerOffTheTerrainMoveNoUnitAndShowNoGhosts()
    {
        // The camera pans to the island's west shore; the pointer is over the sea beyond it.
        Game.Play(Train + Select + "down LeftArrow\nwait 20\nup LeftArrow\nmouse 100 900\nwait 0.1\npress Mouse1\ndown LeftControl\ndown Mouse0\nwait 0.2\nscreen\nup Mouse0\nup LeftControl\nwait 3");
        // terrainHitPoint reads Vector3.zero when the pointer is over the sea, which is why
        // neither the right click nor the Ctrl drag produced a target.
        Assert.Equal(Vector3.zero, PlayerCamera.instance.terrainHitPoint);
        Assert.DoesNotContain("Ghost(Clone)", Screens[0]);
        var spawn = Game.Find<Transform>("Unit Spawn").position;
        // Every unit is still within 20 of the spawn point after 3 s.
        Assert.All(Units, u => Assert.True(Vector3.Distance(spawn, u.transform.position) < 20));
    }

    [Fact]
    public void CtrlDragShowsGhostsAndReleaseMovesUnitsOntoThem()
    {
        // With the line formation chosen, Ctrl plus left drag shows the ghosts, and one F press
        // raises spacing from 5 to 6 before the screen is taken.
        Game.Play(Train + Select + "click \"Line Formation Button\"\nmouse 1100 300\ndown LeftControl\ndown Mouse0\nwait 0.2\npress F\nwait 0.1\nscreen\nup Mouse0\nup LeftControl\nwait 5");
        var screen = Screens[0];
        Assert.Equal(3, screen.Split("\"Allies Peacekeeper Ghost(Clone)\"").Length - 1);
        Assert.Contains("Text \"Spacing Text\" \"Spacing: 6\"", screen);
        Assert.Contains("Text \"Column Text\" \"Column: 2\"", screen);
        // A line of three, 6 apart, centred on the pointer.
        var target = PlayerCamera.instance.terrainHitPoint;
        // Sorting offsets by distance puts the middle unit first at the pointer, with the other
        // two on opposite sides, so their offsets add up to zero and each is 6 long.
        var offsets = Units.Select(u => u.transform.position - target).OrderBy(o => o.magnitude).ToList();
        Near(Vector3.zero, offsets[0]);
        Near(Vector3.zero, offsets[1] + offsets[2]);
        Assert.Equal(6f, offsets[1].magnitude, 1);
        // Releasing the drag removes the formation panel and every ghost object.
        Assert.Null(Game.Find<RectTransform>("Formation Information"));
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Ghost Formation") || t.name.Contains("Ghost(Clone)"));
    }

    [Fact]
    public void RightClickOnABuildingAttacksItUntilItDies()
    {
        // Hovering over the yard shows the Attack tooltip before the right click orders the
        // attack.
        Game.Play(Train + Select + "point \"Allies Construction Yard Model\"\nwait 0.1\nscreen\npress Mouse1\nwait 0.1");
        Assert.Contains("Text \"Attack Tooltip\" \"Attack\"", Screens[0]);
        var yard = Yard;
        var bar = yard.healthUIObject.GetComponentInChildren<Image>();
        var colours = new List<Color>();
        // Polls every 0.1 s until the yard dies or game time reaches 60 s, checking the bar's fill
        // against health over 100 to three decimals and noting its colour while health is above
        // zero.
        while (!yard.buildingIsDead.Value && Time.time < 60)
        {
            Game.Wait(0.1f);
            Assert.Equal(Mathf.Clamp01(yard.health.Value / 100f), bar.fillAmount, 3);
            if (yard.health.Value > 0) colours.Add(bar.color);
        }
        // Distinct keeps first-seen order, so the bar must turn green, then yellow, then red, with
        // no other colour.
        Assert.Equal(new[] { Color.green, Color.yellow, Color.red }, colours.Distinct());
        Assert.All(Units, u => Assert.True(Vector3.Distance(u.transform.position, yard.transform.position) <= 25));
        // At least one of the damage model's original mesh parts is hidden.
        Assert.Contains(yard.GetComponent<DamageModelTest>().originalMeshObjects, p => !p.activeSelf);
        Game.Wait(0.1f);
        // 0.1 s after death the yard has left the production tabs and the selection controller's
        // building lists, and no unit is still attacking.
        Assert.Empty(UI_PlayerHUD.instance.productionTabs);
        Assert.DoesNotContain(yard, Selection.avaliableBuildings);
        Assert.Empty(Selection.productionBuildings);
        Assert.All(Units, u => Assert.False(u.isAttacking));
        // Ten seconds later the yard object is gone.
        Game.Wait(10);
        Assert.Null(Yard);
    }

    [Fact]
    public void FriendlyFireTurnsTheSelectionOnItselfAndTheDeadLeaveIt()
    {
        Game.Play(Train + Select + "mouse 1100 300\npress Mouse1\nwait 4\npress K\nwait 0.1");
        var units = Units;
        // Waits in 0.5 s steps until a unit dies or game time reaches 60 s.
        while (units.All(u => !u.unitIsDead.Value) && Time.time < 60)
            Game.Wait(0.5f);
        var dead = units.Where(u => u.health.Value <= 0).ToList();
        Assert.NotEmpty(dead);
        // Each dead unit is flagged dead, has its health bar hidden and has left the selection.
        Assert.All(dead, u => Assert.True(u.unitIsDead.Value && !u.healthUIObject.activeSelf && !Selection.selectedUnits.Contains(u)));
        Game.Wait(1);
        Assert.All(dead, u => Assert.Equal("Death", Animation(u)));
        Game.Wait(9.5f);
        // A destroyed Unity object compares equal to null with ==, so this checks every dead unit
        // was removed after about 10.5 s.
        Assert.All(dead, u => Assert.True(u == null));
    }

    [Fact]
    public void QAndTheAbilityImageToggleShieldMode()
    {
        // Q acts on all three, and the later click on the ability image flips only the shown unit
        // back to weapons.
        Game.Play(Train + Select + "press Q\nwait 1.5\nclick \"Ability Image\"\nwait 0.2");
        // Q shields every selected unit; the ability image turns the shown unit back.
        var shielded = Units.Where(u => u.GetComponentsInChildren<MeshRenderer>().Any(r => r.name == "Shield")).ToList();
        var armed = Units.Single(u => u.GetComponentsInChildren<MeshRenderer>().Any(r => r.name == "Weapon"));
        Assert.Equal(2, shielded.Count);
        // Shielded units move at speed 5, take reduced damage, cannot attack and offer the weapon
        // icon; the armed one is back at speed 10 and offers the shield icon.
        Assert.All(shielded, u => Assert.True(u.agent.speed == 5 && u.takeDamageReduction && !u.unitCanAttack && u.abilityImage.name == "Weapon Icon"));
        Assert.True(armed.agent.speed == 10 && !armed.takeDamageReduction && armed.unitCanAttack && armed.abilityImage.name == "Shield Icon");
        Assert.Equal("Shield Icon", Game.Find<Image>("Ability Image").sprite.name);
    }

    [Fact]
    public void APeacekeeperFiringAtAUnitNextToItDoesNotHurtItself()
    {
        Game.Play("click \"Local Game Button\"\nwait 3");
        // Two peacekeepers of the local player stand 2 apart with 100 health each.
        Rpcs.SpawnUnit("Allies Peacekeeper", Player.instance.playerHwid.Value, new Vector3(-560, 0, -360), Quaternion.identity, 100, 0);
        Rpcs.SpawnUnit("Allies Peacekeeper", Player.instance.playerHwid.Value, new Vector3(-558, 0, -360), Quaternion.identity, 100, 0);
        Game.Wait(0.1f);
        var (shooter, target) = (Units[0], Units[1]);
        // With friendly fire on, the shooter can fire at a unit of its own side.
        shooter.ToggleFriendFire();
        Game.Wait(1.5f);
        Assert.True(target.health.Value < 100);
        // After 1.5 s the target is hurt while the shooter keeps all 100 health.
        Assert.Equal(100, shooter.health.Value);
    }

    // Rules the jobs rest on.

    [Fact]
    public void FormationKeysKeepSpacingWithin5To10AndColumnsWithin1To5()
    {
        // Presses key n times, then prints a screen, so each screen shows the value after one run
        // of presses.
        string Keys(string key, int n) => string.Concat(Enumerable.Repeat($"press {key}\n", n)) + "screen\n";
        Game.Play(Train + Select + "mouse 1100 300\ndown LeftControl\ndown Mouse0\nwait 0.1\n" + Keys("F", 6) + Keys("G", 6) + Keys("V", 4) + Keys("B", 5));
        var screens = Screens;
        // Spacing starts at 5 (one F made it 6), so six F presses would reach 11 and are capped at
        // 10; six G presses from 10 stop at 5.
        Assert.Contains("\"Spacing: 10\"", screens[0]);
        Assert.Contains("\"Spacing: 5\"", screens[1]);
        // Columns start at 2, so four V presses would reach 6 and are capped at 5; five B presses
        // from 5 stop at 1.
        Assert.Contains("\"Column: 5\"", screens[2]);
        Assert.Contains("\"Column: 1\"", screens[3]);
    }

    [Fact]
    public void OnlyTheSelectedKeepTheirHealthBarsAfterAClickOrADragThatMovedOff()
    {
        // A click elsewhere keeps the selection's bars; a box that passed over units and moved off shows none.
        Game.Play(Train + Select + "click \"Line Formation Button\"\nwait 0.1\nmouse 1000 300\nwait 0.1\npress Mouse0\nwait 0.1\nscreen\npress Escape\n" +
            "mouse 1250 350\nwait 0.1\ndown Mouse0\nmouse 1400 470\nwait 0.1\nmouse 1300 300\nwait 0.1\nup Mouse0\nwait 0.1");
        // The click elsewhere left all three bars shown on the screen.
        Assert.Equal(3, Screens[0].Split("Image \"Health\"").Length - 1);
        // The second box moved off the units before release, so it selected none and no bar stays
        // shown.
        Assert.Empty(Selection.selectedUnits);
        Assert.All(Units, u => Assert.False(u.healthUIObject.activeSelf));
    }

    [Fact]
    public void UnitsFireOnEnemiesInRangeAndOnTheWayWhenAttackMoving()
    {
        // The units spread out at the first point, then A arms an attack move toward the second.
        Game.Play(Train + Select + "mouse 1100 300\npress Mouse1\nwait 5\nmouse 100 300\npress A\nwait 0.1\nscreen");
        Assert.Contains("Text \"Attack Move Tooltip\" \"Attack Move\"", Screens[0]);
        var units = Units;
        // The centre is the average of the three positions.
        var centre = units.Aggregate(Vector3.zero, (sum, u) => sum + u.transform.position) / 3;
        var target = PlayerCamera.instance.terrainHitPoint;

        // Idle units fire on an enemy in range until it dies.
        var first = Enemy(centre + new Vector3(0, 0, 15));
        // Fifteen seconds let the idle units kill the enemy placed 15 in front of their centre and
        // then stop attacking.
        Game.Wait(15);
        Assert.True(first.unitIsDead.Value);
        Assert.All(units, u => Assert.False(u.isAttacking));

        // The second enemy stands 50 from the centre on the way to the attack move target.
        var second = Enemy(centre + (target - centre).normalized * 50);
        // UnitMove is called directly, in place of a click, to start the armed attack move.
        Selection.UnitMove();
        Game.Wait(8);
        Assert.True(second.health.Value < 100);
        // All three engaged the second enemy while still more than 20 from the target, so they
        // fought on the way.
        Assert.All(units, u => Assert.True(u.attackingUnit == second && Vector3.Distance(u.transform.position, target) > 20));
    }

    [Fact]
    public void AShieldedPeacekeeperStopsARunningAttack()
    {
        Game.Play(Train + Select + "point \"Allies Barracks Model\"\npress Mouse1\nwait 1.5\npress Q\nwait 0.1");
        var barracks = Object.FindObjectOfType<AlliesBarracks>();
        // Health is read once the shield is up and must stay the same for the next 3 s.
        float health = barracks.health.Value;
        Assert.True(health < 100);
        Game.Wait(3);
        Assert.Equal(health, barracks.health.Value);
        // Back to weapons (what Q calls), the attack goes on.
        Selection.selectedUnits.ForEach(u => u.UseAbility());
        Game.Wait(3);
        Assert.True(barracks.health.Value < health);
    }

    [Fact]
    public void ABarracksAttackedToDeathLosesItsInfantryTab()
    {
        // Six seconds of attack are enough for the three to kill the barracks.
        Game.Play(Train + Select + "point \"Allies Barracks Model\"\npress Mouse1\nwait 6");
        var barracks = Object.FindObjectOfType<AlliesBarracks>();
        Assert.True(barracks.buildingIsDead.Value);
        // The dead barracks leaves the infantry lists and the Allies Infantry panel, the Infantry
        // Button is disabled, and only the yard's production tab remains.
        Assert.Empty(UI_PlayerHUD.instance.infantryTabs);
        Assert.Empty(Selection.infantryBuildings);
        Assert.False(Game.Find<Button>("Infantry Button").interactable);
        Assert.Null(Game.Find<RectTransform>("Allies Infantry"));
        Assert.Single(UI_PlayerHUD.instance.productionTabs);
        Game.Wait(10);
        // Uses == null, which is true for a destroyed Unity object, so the barracks was removed
        // within 10 s.
        Assert.True(barracks == null);
    }

    static Unit Enemy(Vector3 position)
    {
        // Spawns a peacekeeper owned by "enemy" with 100 health, then waits 0.1 s before searching
        // for it.
        Rpcs.SpawnUnit("Allies Peacekeeper", "enemy", position, Quaternion.identity, 100, 0);
        Game.Wait(0.1f);
        return Units.Last();
    }

    /// <summary>
    /// Reads the second material, which holds the outline keys "_SetOutline" and "_OutlineColor".
    /// </summary>
    static Dictionary<string, object> Outline(Unit unit) => unit.GetComponentInChildren<SkinnedMeshRenderer>().materials[1].values;

    /// <summary>
    /// Reads the non-public instance field "state" from the unit's Animator by reflection.
    /// </summary>
    static string Animation(Unit unit) =>
        (string)typeof(Animator).GetField("state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(unit.animator);
}
