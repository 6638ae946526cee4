using System;
using System.Linq;
using UnityEngine;

// The start: registers the scenes and prefabs, then runs the engine loop from the scene "Main Menu".
public static class Program
{
    // The command line; the main menu passes "-server" and "-game" on to GameOpen.
    public static string[] Args = new string[0];

    public static void Main(string[] args)
    {
        Args = args;
        Boot();
        // The game server shares the standard input of the master server that launched it, so it reads no commands.
        Engine.Run("Main Menu", Args.Contains("-game") ? null : Console.In);
    }

    public static void Boot()
    {
        Engine.Reset();
        MainMenuScene.Register();
        PlayerPrefab.Register();
        InfinityIsleScene.Register();
        ResourcePrefabs.Register();
    }
}
