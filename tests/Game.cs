using System;
using System.IO;
using UnityEngine;

// Starts the game as start/ does, in a fresh folder of its own (the game keeps its Data folder in the working folder),
// and keeps what it prints in Output.
public static class Game
{
    public static string Folder { get; private set; }

    public static StringWriter Output { get; private set; } = new StringWriter();

    public static string Data(string path = "") => Path.Combine(Folder, "Data", path);

    public static void NewFolder()
    {
        Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
    }

    // Boots the start with these arguments in a new folder and plays the typed commands; the run ends with quit.
    public static void Play(string commands, params string[] args)
    {
        NewFolder();
        Resume(commands, args);
    }

    // Boots again in the same folder, as a new process would.
    public static void Resume(string commands, params string[] args)
    {
        Output = new StringWriter();
        Console.SetOut(Output);
        Program.Args = args;
        Program.Boot();
        Engine.Run("Main Menu", new StringReader(commands + "\nquit\n"));
    }

    // Lets more game time pass after a run, for a test that calls the game's handlers itself.
    public static void Wait(float seconds)
    {
        for (int i = 0; i < seconds * 60; i++)
            Engine.Frame();
    }

    public static T Find<T>(string name) where T : Component =>
        Array.Find(UnityEngine.Object.FindObjectsOfType<T>(), c => c.name == name);
}
