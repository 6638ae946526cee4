/*
 * Drives a local game with typed command scripts passed to Game.Play, built by appending the timer
 * constants and waits to Local.Start or Local.Barracks, then checks what the run left behind: the
 * screens printed by `screen`, the sounds in Local.Sounds and the live scene objects. Screens cuts
 * the captured output into one entry per `screen`, and Line and Count pull a single line or the
 * peacekeeper count out of one entry. Ghost replays a start, finishes a barracks and holds its
 * ghost under a given screen point, returning the ghost material's colour. Assertions only read
 * state after Game.Play returns.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProductionTests
{
    /// <summary>
    /// Pointing first and then clicking makes one click on the timer; the tests append this to
    /// start a barracks or to pick up a finished one for placing.
    /// </summary>
    const string Timer = "point \"Allies Barracks Timer\"\nclick \"Allies Barracks Timer\"\n";
    const string Peacekeeper = "point \"Allies Peacekeeper Timer\"\nclick \"Allies Peacekeeper Timer\"\n";
    /// <summary>
    /// Opens the infantry tab; the tests send it before Peacekeeper so that timer can be clicked.
    /// </summary>
    const string Infantry = "click \"Infantry Button\"\nwait 0.2\n";

    // What each `screen` printed, one entry a screen (each starts at the mini-map line).
    static string[] Screens() => Game.Output.ToString().Split("RawImage \"Mini Map\"").Skip(1).ToArray();

    /// <summary>
    /// Returns "" rather than null when no line matches, so DoesNotContain on a missing line passes
    /// and Contains fails.
    /// </summary>
    static string Line(string screen, string name) => screen.Split('\n').FirstOrDefault(l => l.Contains(name)) ?? "";

    /// <summary>
    /// A failed match and an empty count label both give "", which is how the last screen of
    /// TrainPeacekeepersOneAfterTheOther shows an empty queue.
    /// </summary>
    static string Count(string screen) => Regex.Match(screen, "\"Allies Peacekeeper Count\" \"(\\d*)\"").Groups[1].Value;

    [Fact]
    public void BuildABarracksOnTheYardsTab()
    {
        // Screens s[0] and s[1] come at about 0.5 s and 1.2 s into the build; the second Timer
        // picks up the finished barracks, the pointer moves to 960 700 for s[2], and the press
        // places it before s[3].
        Game.Play(Local.Start + Timer + "wait 0.5\nscreen\nwait 0.7\nscreen\n" + Timer + "mouse 960 700\nwait 0.3\nscreen\npress Mouse0\nwait 0.3\nscreen\nwait 1.5\n");
        var s = Screens();
        // The pattern needs two decimals with a non-zero first one, so the fill must lie between
        // 0.10 and 0.99 half-way through.
        Assert.Matches("Allies Barracks Timer\" fill 0\\.[1-9]\\d colour \\(0\\.49", s[0]);
        Assert.Contains("Allies Barracks Timer\" fill 1.00 colour (0.00, 1.00, 0.00, 0.69)", s[1]);
        // The ghost shows the yard's build radius; once placed, the build animation runs before the barracks stands.
        Assert.Contains("Allies Barracks Build Model", s[2]);
        // The yard's radius line is visible while the ghost is shown and hidden once the barracks
        // is placed.
        Assert.DoesNotContain("(hidden)", Line(s[2], "LineRenderer \"Allies Construction Yard"));
        Assert.Contains("(hidden)", Line(s[3], "LineRenderer \"Allies Construction Yard"));
        Assert.Contains("Allies Barracks Build Model", s[3]);
        Assert.DoesNotContain("\"Allies Barracks Model", s[3]);
        Assert.Contains("Allies Barracks Timer\" fill 0.00", s[3]);

        // After the 1.5 s wait the build object is gone and exactly one finished barracks stands,
        // within 0.01 of its placed position.
        var barracks = Assert.Single(Object.FindObjectsOfType<AlliesBarracks>());
        Assert.True(Vector3.Distance(new Vector3(-600, 0, -362.05f), barracks.transform.position) < 0.01f);
        Assert.Empty(Object.FindObjectsOfType<AlliesBarracksBuild>());
        Assert.True(Game.Find<Button>("Infantry Button").interactable);
        // Distinct removes the repeats, so only these two sounds may be played, in this order.
        Assert.Equal(new[] { "Allies Building", "Allies Construction Completed" }, Local.Sounds().Distinct());
    }

    [Fact]
    public void AOneSecondBuildTakesOneSecondOfGameTime()
    {
        // A 1.1 s wait is just over one second, so isReady being true shows the build finished on
        // game time.
        Game.Play(Local.Start + Timer + "wait 1.1\n");
        Assert.True(Object.FindObjectOfType<AlliesConstructionYard>().isReady.Value);
        Game.Play(Local.Barracks + Infantry + Peacekeeper + "wait 1.1\n");
        Assert.Single(Object.FindObjectsOfType<AlliesPeacekeeper>());
    }

    [Fact]
    public void HoldResumeAndCancelOnTheYardAndTheBarracks()
    {
        // Right click holds (and nothing completes meanwhile), left click resumes, right click on hold cancels.
        const string hold = "press Mouse1\nwait 2\n";
        const string cancel = "press Mouse1\npress Mouse1\nwait 2\n";
        // Timer starts, hold pauses for 2 s, Timer resumes, and cancel's first right click holds
        // again while its second cancels.
        Game.Play(Local.Start + Timer + hold + Timer + cancel);
        Assert.Equal(new[] { "Allies Building", "Allies On Hold", "Allies Building", "Allies On Hold", "Allies Canceled" }, Local.Sounds());
        var yard = Object.FindObjectOfType<AlliesConstructionYard>();
        Assert.False(yard.currentlyBuilding.Value || yard.onHold.Value || yard.isReady.Value);
        Assert.Equal(0f, Game.Find<Image>("Allies Barracks Timer").fillAmount);

        Game.Play(Local.Barracks + Infantry + Peacekeeper + hold + Peacekeeper + cancel);
        // SkipWhile drops the sounds of the Local.Barracks setup, leaving only the training
        // sequence to compare.
        Assert.Equal(new[] { "Allies Training", "Allies On Hold", "Allies Training", "Allies On Hold", "Allies Canceled" }, Local.Sounds().SkipWhile(s => s != "Allies Training"));
        var barracks = Object.FindObjectOfType<AlliesBarracks>();
        // An empty queue and a cleared hold flag show the cancel removed the only queued
        // peacekeeper.
        Assert.Empty(barracks.productionQueuePrefab);
        Assert.False(barracks.onHold.Value);
        Assert.Empty(Object.FindObjectsOfType<AlliesPeacekeeper>());
    }

    [Fact]
    public void TrainPeacekeepersOneAfterTheOther()
    {
        // Two peacekeepers are queued, and screens at about 0.2 s, 1.8 s and 3.6 s show the count
        // falling 2, 1, then empty.
        Game.Play(Local.Barracks + Infantry + Peacekeeper + Peacekeeper + "wait 0.2\nscreen\nwait 1.6\nscreen\nwait 1.8\nscreen\n");
        Assert.Equal(new[] { "2", "1", "" }, Screens().Select(Count));
        var spawn = Game.Find<Transform>("Unit Spawn").position;
        var units = Object.FindObjectsOfType<AlliesPeacekeeper>();
        Assert.Equal(2, units.Length);
        // Both units stand exactly on the Unit Spawn position.
        Assert.All(units, u => Assert.Equal(spawn, u.transform.position));
        Assert.Contains("[audio] Allies Peacekeeper Created", Game.Output.ToString());
        Assert.Equal("Allies Training", Local.Sounds().Last());
    }

    // The ghost's colour with the pointer at this screen point (a point 38 m in front of the yard is 960 700).
    static Color Ghost(string mouse, string more = "")
    {
        // Each call replays a whole script: start, wait 2 s to finish, Timer again to pick up the
        // barracks, move the pointer, then any extra commands in more.
        Game.Play(Local.Start + Timer + "wait 2\n" + Timer + "mouse " + mouse + "\nwait 0.3\n" + more);
        return (Color)PlayerBuildingController.instance.buildingGhost.GetComponentInChildren<SkinnedMeshRenderer>().material.values["_Is_Building_Color"];
    }

    [Fact]
    public void GhostIsGreenOnlyInsideTheBuildRadiusAndClearOfBuildings()
    {
        Assert.Equal(Color.green, Ghost("960 700"));
        Assert.Equal(Color.green, Ghost("1236 700")); // 59 m from the yard, its radius is 60
        Assert.Equal(Color.red, Ghost("1298 700"));   // 67 m
        Assert.Equal(Color.red, Ghost("960 1000"));   // 147 m
        // Over the yard itself: red, and a press places nothing.
        Assert.Equal(Color.red, Ghost("960 560", "press Mouse0\nwait 1.5\n"));
        // Because nothing was placed, build mode is still on.
        Assert.True(PlayerBuildingController.instance.buildMode);
        Assert.Empty(Object.FindObjectsOfType<AlliesBarracks>());
    }

    [Fact]
    public void GhostIsGreenOnEvenGroundAboveTheSea()
    {
        Ghost("960 700");
        // A 60 by 5 by 60 box centred 2.5 up has its top at y 5, right under the ghost at 960 700.
        var hill = new GameObject("Hill") { layer = 6 };
        hill.transform.position = new Vector3(-600, 2.5f, -360);
        hill.AddComponent<BoxCollider>().size = new Vector3(60, 5, 60);
        Game.Wait(0.1f);
        // After 0.1 s the ghost has risen onto the box top (y 5, checked to one decimal) and can
        // still be placed.
        Assert.Equal(5, PlayerBuildingController.instance.buildingGhost.transform.position.y, 1);
        Assert.True(PlayerBuildingController.instance.canPlace);
    }

    [Fact]
    public void ProductionRules()
    {
        // A right click on a finished building's timer cancels it; the next click starts a new one.
        Game.Play(Local.Start + Timer + "wait 2\npress Mouse1\nwait 1\nscreen\n" + Timer + "wait 0.1\n");
        // From the cancel onward only a cancel and a new build are heard, so the finished barracks
        // was dropped and the next click started again.
        Assert.Equal(new[] { "Allies Canceled", "Allies Building" }, Local.Sounds().SkipWhile(s => s != "Allies Canceled"));
        Assert.Contains("Allies Barracks Timer\" fill 0.00", Screens()[0]);
        var yard = Object.FindObjectOfType<AlliesConstructionYard>();
        Assert.True(yard.currentlyBuilding.Value && !yard.isReady.Value);

        // Cancelling one of three held peacekeepers keeps the rest on hold; a left click then resumes without queueing.
        // Once the queue is empty, a right click holds nothing, and the next click queues again.
        Game.Play(Local.Barracks + Infantry + Peacekeeper + Peacekeeper + Peacekeeper + "press Mouse1\npress Mouse1\nwait 2\nscreen\n"
            + Peacekeeper + "wait 0.2\nscreen\nwait 4\nscreen\npress Mouse1\n" + Peacekeeper + "wait 0.2\nscreen\n");
        // Of three held peacekeepers one is cancelled (2), the Peacekeeper click resumes without
        // adding one (still 2), the queue empties after 4 s (""), the right click on the empty
        // queue does nothing, and the last click queues one (1).
        Assert.Equal(new[] { "2", "2", "", "1" }, Screens().Select(Count));
        // Two "Allies Training" sounds follow the cancel: one for the resume and one for the new
        // order.
        Assert.Equal(new[] { "Allies Canceled", "Allies Training", "Allies Training" }, Local.Sounds().SkipWhile(s => s != "Allies Canceled"));
        // The two resumed peacekeepers were trained; the last one queued was still in training at
        // the final screen.
        Assert.Equal(2, Object.FindObjectsOfType<AlliesPeacekeeper>().Length);
    }
}
