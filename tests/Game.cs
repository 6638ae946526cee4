using System;
using System.IO;
using UnityEngine;

// Starts the game as start/ does, in a fresh folder of its own (the game keeps its Data folder in the working folder).
public static class Game
{
    public static string Folder { get; private set; }

    public static string Data(string path = "") => Path.Combine(Folder, "Data", path);

    public static void NewFolder()
    {
        Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
    }

    // Boots the start with these arguments and plays the typed commands; the run ends with quit.
    // Returns what the game printed.
    public static string Play(string commands, params string[] args)
    {
        NewFolder();
        return Resume(commands, args);
    }

    // Plays on in the same folder, from a fresh process state.
    public static string Resume(string commands, params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Program.Args = args;
            Program.Boot();
            Engine.Run("Main Menu", new StringReader(commands + "\nquit\n"));
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
