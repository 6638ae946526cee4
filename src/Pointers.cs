/*
 * Holds shared constants: object name strings, build times, hex color strings for text, and
 * Color32 values for UI states, timers and player colors.
 */
using UnityEngine;

public static class Pointers
{
    public const string alliesBarracksBuild = "Allies Barracks Build";
    public const string alliesConstructionYard = "Allies Construction Yard";
    public const string alliesBarracks = "Allies Barracks";
    public const string alliesMCV = "Allies MCV";
    public const string alliesPeacekeeper = "Allies Peacekeeper";

    public const float alliesBarracksBuildTime = 1f;
    public const float alliesPeacekeeperBuildTime = 1f;

    public const string greenHex = "#00FF00";
    public const string yellowHex = "#FFFF00";
    public const string redHex = "#FF0000";

    /// <summary>
    /// Color32 channels run from 0 to 255. The timer colors use alpha 175, so they draw partly
    /// transparent, while the rest are opaque.
    /// </summary>
    public static readonly Color32
        enabledUIColor = new Color32(255, 255, 255, 255),
        disabledUIColor = new Color32(150, 150, 150, 255),
        timerFlash = new Color32(0, 255, 0, 175),
        normalTimerColor = new Color32(125, 125, 125, 175),
        red = new Color32(255, 0, 0, 255),
        blue = new Color32(0, 0, 255, 255),
        cyan = new Color32(0, 255, 255, 255),
        green = new Color32(0, 255, 0, 255),
        yellow = new Color32(255, 255, 0, 255),
        orange = new Color32(255, 100, 0, 255),
        purple = new Color32(30, 0, 255, 255),
        pink = new Color32(255, 0, 255, 255),
        brown = new Color32(40, 20, 0, 255);
}
