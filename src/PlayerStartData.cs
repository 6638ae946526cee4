/*
 * A serializable per-player record: a name, the playerHwid string, and faction, colour and team
 * numbers.
 */
using System;

[Serializable]
public struct PlayerStartData
{
    public string playerName;
    public string playerHwid;
    public int playerFaction;
    public int playerColor;
    public int playerTeam;
}
