/*
 * Drives local games through scripted input and checks the camera, HUD text, audio and gizmo log
 * lines, the screenshot file, scenery and unit materials. Local clicks the local game button and
 * waits three seconds before running its own commands. Spawn places a peacekeeper, and Near
 * compares positions to within one unit. Logged output is read back from Game.Output, so several
 * assertions depend on the order in which lines were written.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class WorldTests
{
    // A local game from the main menu, then these commands.
    private static void Local(string commands = "") => Game.Play("click \"Local Game Button\"\nwait 3\n" + commands);

    private static Vector3 CameraPosition => Player.instance.transform.position;

    private static AlliesPeacekeeper Spawn(string hwid, Vector3 position)
    {
        Rpcs.SpawnUnit("Allies Peacekeeper", hwid, position, Quaternion.identity, 100, 0);
        Game.Wait(0.1f);
        // Waits a tenth of a second so the spawned unit exists, then takes the last peacekeeper
        // found as the new one.
        return UnityEngine.Object.FindObjectsOfType<AlliesPeacekeeper>().Last();
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1, actual.ToString());
    }

    [Fact]
    public void CameraPansWithArrowsAndScrollsWithinItsLimits()
    {
        Local("down UpArrow\ndown RightArrow\nwait 1\nup UpArrow\nup RightArrow\nscroll -1");
        // The expected height of 100 - 33.3 is one scroll step down, and one second of holding
        // both arrows brings the camera to about (-579, -459).
        Near(new Vector3(-579, 100 - 33.3f, -459), CameraPosition);

        // The pointer at the right edge pans right until M turns edge panning off; the height stops at 100 and 20.
        Local("scroll 1\nmouse 1915 540\nwait 1\npress M\nmouse 5 540\nwait 1\nscroll -1\nscroll -1\nscroll -1");
        Near(new Vector3(-580, 20, -480), CameraPosition);
    }

    [Fact]
    public void AnotherClientsPlayerObjectLeavesTheCameraAndTheInputToTheHostsPlayer()
    {
        Local();
        var camera = PlayerCamera.instance;
        // As the host does when a client joins, and when it leaves.
        var other = ((GameObject)UnityEngine.Object.Instantiate(Unity.Netcode.NetworkManager.Singleton.PlayerPrefab)).GetComponent<Unity.Netcode.NetworkObject>();
        other.IsPlayerObject = true;
        other.OwnerClientId = 1;
        other.Spawn();
        Game.Wait(0.5f);
        // The camera instance is unchanged after a player object owned by client 1 spawns, so that
        // object did not take over the camera.
        Assert.Same(camera, PlayerCamera.instance);
        other.Despawn();
        Game.Wait(0.1f);
        // A click on the yard still selects it.
        Input.mousePosition = new Vector3(960, 518, 0);
        Input.Press(KeyCode.Mouse0);
        Game.Wait(0.1f);
        Input.Release(KeyCode.Mouse0);
        Input.Clear();
        Assert.IsType<AlliesConstructionYard>(PlayerSelectionController.instance.selectedBuilding);
    }

    [Fact]
    public void StatusHudColoursEachFigureByItsThresholds()
    {
        Game.Play("wait 1");
        string Text(string name) => Game.Find<TextMeshProUGUI>(name).text;
        Assert.Equal("0.1 [stand-in - Stand-in]", Text("Version Text"));
        Assert.Equal("Server FPS: Not currently in a game.", Text("Server FPS Text"));

        Local();
        void Show(float fps, float ping, float serverFps, string expected)
        {
            Player.instance.fps = fps;
            Player.instance.ping = ping;
            GameMultiplayerManager.instance.serverFps.Value = serverFps;
            // One frame at 60 a second lets the HUD refresh before its texts are read.
            Game.Wait(1 / 60f);
            Assert.Equal(expected, string.Join(" | ", Text("FPS Text"), Text("Ping Text"), Text("Server FPS Text")));
        }
        // These three rows fix the colour boundaries: FPS is red at 30, yellow at 59 and green at
        // 60; ping is green at 100, yellow at 200 and red at 201; server FPS is red at 30, yellow
        // at 54 and green at 55.
        Show(30, 100, 30, "FPS: <color=#FF0000>30</color> | Ping: <color=#00FF00>100</color>ms | Server FPS: <color=#FF0000>30</color>/60");
        Show(59, 200, 54, "FPS: <color=#FFFF00>59</color> | Ping: <color=#FFFF00>200</color>ms | Server FPS: <color=#FFFF00>54</color>/60");
        Show(60, 201, 55, "FPS: <color=#00FF00>60</color> | Ping: <color=#FF0000>201</color>ms | Server FPS: <color=#00FF00>55</color>/60");

        // FPS and server FPS are measured: frames paced at 60 a second read near 60, frames run flat out read far more.
        int Measured(int pause)
        {
            for (int i = 0; i < 75; i++)
            {
                System.Threading.Thread.Sleep(pause);
                Engine.Frame();
            }
            // Server FPS must lie within half the client FPS of it; for example, a client reading
            // of 60 allows a server reading of 30 to 90.
            Assert.Equal(Player.instance.fps, GameMultiplayerManager.instance.serverFps.Value, 0.5 * Player.instance.fps);
            return (int)Player.instance.fps;
        }
        // Sleeping 16 ms between each of 75 frames paces them near 60 a second, while no sleep
        // runs them flat out, which must read more than three times higher.
        int paced = Measured(16), fast = Measured(0);
        Assert.InRange(paced, 30, 65);
        Assert.True(fast > 3 * paced, $"{fast} against {paced}");
        Assert.Contains($">{fast}<", Text("FPS Text"));

        // An RPC that comes back 150 ms after it was sent.
        typeof(Player).GetMethod("SendRPCCheckClientRpc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Player.instance, new object[] { DateTime.Now.AddMilliseconds(-150), default(Unity.Netcode.ClientRpcParams) });
        Game.Wait(1 / 60f);
        Assert.Matches("^RPC Ping: <color=#FFFF00>15\\d</color>ms$", Text("RPC Ping Text"));
    }

    [Fact]
    public void AnnouncerFollowsAProductionCycleAndUnitsFireAndReload()
    {
        Local("point \"Allies Barracks Timer\"\nclick \"Allies Barracks Timer\"\nwait 0.3\npress Mouse1\nwait 0.3\n" +
            "point \"Allies Barracks Timer\"\nclick \"Allies Barracks Timer\"\nwait 3\n" +
            "point \"Allies Barracks Timer\"\nclick \"Allies Barracks Timer\"\nmouse 1250 518\nwait 0.2\npress Mouse0\nwait 2\n" +
            "click \"Infantry Button\"\npoint \"Allies Peacekeeper Timer\"\nclick \"Allies Peacekeeper Timer\"\nwait 0.2\npress Mouse1\nwait 0.2\npress Mouse1");
        // Substring(15) strips the 15-character "[audio] Allies " prefix and leaves the clip name.
        var clips = Game.Output.ToString().Split('\n').Where(l => l.StartsWith("[audio] Allies ")).Select(l => l.Substring(15).Trim()).ToList();
        // Consecutive repeats collapse to one entry; for example, Building, Building, On Hold
        // becomes Building, On Hold.
        Assert.Equal(new[] { "Building", "On Hold", "Building", "Construction Completed", "Training", "On Hold", "Canceled" },
            clips.Where((clip, i) => i == 0 || clip != clips[i - 1]));

        // Places an own unit and an enemy 15 units apart along z; within 1.5 s a fire line must be
        // logged and, after it, a reload line.
        Spawn((string)Player.instance.playerHwid.Value, new Vector3(-560, 0, -360));
        Spawn("enemy", new Vector3(-560, 0, -345));
        Game.Wait(1.5f);
        Assert.Matches("\\[audio\\] Peacekeeper Fire\n(.*\n)*\\[audio\\] Peacekeeper Reload", Game.Output.ToString());
    }

    [Fact]
    public void ScreenshotIsAPngOfTheSetSize()
    {
        Local("menu Camera \"Take Screenshot\"");
        var png = File.ReadAllBytes(Game.Data("Screenshots/Screenshot.png"));
        // The first 16 bytes must match the fixed PNG start; width and height follow as big-endian
        // 32-bit integers at bytes 16 and 20.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }, png.Take(16));
        Assert.Equal((1920, 1080), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
    }

    [Fact]
    public void SceneryFollowsTheWorldAndHelpersReport()
    {
        Local("point \"Mini Map\"\npress Mouse0\npress Mouse1\npress Mouse2\nscreen");
        var output = Game.Output.ToString();
        // Each mouse button pressed over the mini map logs Click and then the button's name, in
        // left, right, middle order.
        Assert.Matches("Click\nLeft click\n(.*\n)*Click\nRight click\n(.*\n)*Click\nMiddle click\n", output);
        Assert.Contains("gizmo color RGBA(1.000, 1.000, 1.000, 1.000)\ngizmo wire sphere at (1000.00, 0.00, 0.00) radius 5", output);
        Assert.Contains("gizmo color RGBA(1.000, 0.000, 0.000, 1.000)\ngizmo wire sphere at (600.00, 200.00, 400.00) radius 5\n" +
            "gizmo color RGBA(1.000, 0.922, 0.016, 1.000)\ngizmo ray from (600.00, 200.00, 400.00) direction (0.00, 0.00, 5.00)", output);
        // Splitting on "gizmo ray" gives one more piece than there are matches, so this requires
        // exactly eight logged rays.
        Assert.Equal(8, output.Split("gizmo ray").Length - 1);
        // The integer part of normalizedTime counts completed loops, so a value from 2 to 4 means
        // the flag animation has looped two or three times.
        Assert.InRange(Game.Find<Animator>("Flag").GetCurrentAnimatorStateInfo(0).normalizedTime, 2, 4);

        // The sea rises; the buoy rides on it.
        Game.Find<UnityEngine.Rendering.HighDefinition.WaterSurface>("Sea").transform.position = new Vector3(0, 1.5f, 0);
        Game.Wait(1 / 60f);
        // After one frame, the buoy's height matches the sea's new height of 1.5.
        Assert.Equal(1.5f, Game.Find<WaterSurfaceTransform>("Buoy").transform.position.y);

        // The ground tilts 10 degrees under a new unit; its model leans to the ground's normal.
        var ground = Game.Find<BoxCollider>("Terrain").transform;
        ground.rotation = Quaternion.Euler(0, 0, 10);
        var model = Spawn("enemy", Vector3.zero).GetComponentInChildren<SlopeRotation>().transform;
        Game.Wait(0.5f);
        // After a 10 degree roll about z and half a second of settling, the model's up vector must
        // be within 0.002 of the ground's.
        Assert.InRange(Vector3.Distance(ground.up, model.up), 0, 0.002f);
    }

    [Fact]
    public void OutlineSwitchesTheOutlineMaterialOnly()
    {
        Local();
        var unit = Spawn((string)Player.instance.playerHwid.Value, new Vector3(-560, 0, -360));
        var materials = unit.GetComponentInChildren<SkinnedMeshRenderer>().materials;
        unit.SetOutline(1);
        // SetOutline(1) writes the flag, a thickness of 0.1 and the blue colour onto the second
        // material only.
        Assert.Equal(new object[] { 1f, 0.1f, (Color)Pointers.blue }, new[] { "_SetOutline", "_OutlineThickness", "_OutlineColor" }.Select(k => materials[1].values[k]));
        Assert.DoesNotContain("_SetOutline", materials[0].values.Keys);
        unit.SetOutline(0);
        // Turning the outline off sets the flag back to 0 instead of removing the key.
        Assert.Equal(0f, materials[1].values["_SetOutline"]);
    }
}
