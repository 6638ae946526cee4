using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Typed command scripts of a local game, shared by the tests of my part.
public static class Local
{
    public const string Start = "click \"Local Game Button\"\nwait 3\n";

    // Builds a barracks: the timer counts down, then a click gives the ghost, placed 38 m in front of the yard.
    public const string Barracks = Start + "point \"Allies Barracks Timer\"\nclick \"Allies Barracks Timer\"\nwait 2\n"
        + "point \"Allies Barracks Timer\"\nclick \"Allies Barracks Timer\"\nmouse 960 700\nwait 0.5\npress Mouse0\nwait 1.5\n";

    public static bool Active(string name) => Object.FindObjectsOfType<Transform>().Any(t => t.name == name);

    // The announcer's [audio] lines, in order.
    public static string[] Sounds() => Game.Output.ToString().Split('\n')
        .Where(l => l.StartsWith("[audio] Allies") && !l.Contains("Peacekeeper")).Select(l => l.Substring(8).Trim()).ToArray();
}

public class LocalGameTests
{
    [Fact]
    public void LocalGameHostsTheBluePlayerWithAYardAndItsTab()
    {
        Game.Play(Local.Start);

        Assert.True(Unity.Netcode.NetworkManager.Singleton.IsHost);
        Assert.Equal("Local Player", (string)Player.instance.playerName.Value);
        Assert.Equal(Pointers.blue, Player.instance.playerColor.Value);
        var yard = Assert.Single(Object.FindObjectsOfType<AlliesConstructionYard>());
        Assert.Equal(new Vector3(-600, 0, -400), yard.transform.position);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)yard.assignedHwid.Value);
        Assert.True(Local.Active("Main Panel") && Local.Active("Allies Production"));
        Assert.False(File.Exists(Game.Data("local.xml")));
    }

    [Fact]
    public void HudFollowsTheBuildingsAndTheSelection()
    {
        Game.Play(Local.Barracks + "click \"Infantry Button\"\nwait 0.2\n");
        Assert.True(Game.Find<Button>("Production Button").interactable);
        Assert.True(Game.Find<Button>("Infantry Button").interactable);
        Assert.False(Game.Find<Button>("Vehicles Button").interactable);
        // One tab for each building; the infantry category shows the barracks' tab and panel only.
        Assert.Single(UI_PlayerHUD.instance.productionTabs);
        Assert.Single(UI_PlayerHUD.instance.infantryTabs);
        Assert.Single(Object.FindObjectsOfType<Button>(), b => b.name == "Tab Button(Clone)");
        Assert.True(Local.Active("Allies Infantry") && !Local.Active("Allies Production"));
        Assert.IsType<AlliesBarracks>(UI_PlayerHUD.instance.currentTabBuilding);

        Game.Find<Button>("Production Button").onClick.Invoke();
        Game.Wait(0.1f);
        Assert.True(Local.Active("Allies Production") && !Local.Active("Allies Infantry"));
        Assert.IsType<AlliesConstructionYard>(UI_PlayerHUD.instance.currentTabBuilding);

        // With the yard alone, Infantry is off. A click on the yard selects it: the panel shows its name and ability image.
        Game.Resume(Local.Start + "click \"Allies Construction Yard(Clone)\"\nwait 0.2\n");
        Assert.False(Game.Find<Button>("Infantry Button").interactable);
        Assert.True(Local.Active("Selected Object Panel"));
        Assert.Equal("Allies Construction Yard", Game.Find<TextMeshProUGUI>("Selected Name").text);
        var ability = Game.Find<Image>("Ability Image");
        Assert.Equal("Pack Up Icon", ability.sprite.name);
        Assert.Equal(255, ((Color32)ability.color).a);
    }

    [Fact]
    public void PackingAYardClosesItsOpenTabAloneWhicheverTabCameLast()
    {
        // A second yard after the barracks: its tab is the newest.
        Game.Play(Local.Barracks);
        Rpcs.SpawnBuilding("Allies Construction Yard", SystemInfo.deviceUniqueIdentifier, new Vector3(-200, 0, -400), Quaternion.identity, 100, true);
        Game.Wait(1);
        var hud = UI_PlayerHUD.instance;
        var yards = PlayerSelectionController.instance.productionBuildings.ToList();
        var barracks = PlayerSelectionController.instance.infantryBuildings.Single();
        // The first yard's tab is open: packing that yard (what Q calls) closes its panel.
        hud.productionTabs[yards[0]].GetComponent<Button>().onClick.Invoke();
        yards[0].UseAbility();
        Game.Wait(0.5f);
        Assert.False(Local.Active("Allies Production"));
        // The barracks' tab is open: packing the other yard leaves it open.
        Game.Find<Button>("Infantry Button").onClick.Invoke();
        hud.infantryTabs[barracks].GetComponent<Button>().onClick.Invoke();
        yards[1].UseAbility();
        Game.Wait(0.5f);
        Assert.True(Local.Active("Allies Infantry"));
    }
}
