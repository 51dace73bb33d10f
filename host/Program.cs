using System;
using UnityEngine;

/// <summary>
/// The host: registers the scenes and runs the commands read from standard input, one a line,
/// until the input ends or "quit". No scene is loaded until a "load" command.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.RegisterAll();
        bool interactive = !Console.IsInputRedirected;
        while (true)
        {
            if (interactive)
            {
                Console.Write("> ");
            }
            string line = Console.ReadLine();
            if (line == null || line.Trim() == "quit")
            {
                break;
            }
            string output = Commands.Run(line);
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
        // As Unity does when the player quits: the scene's objects are destroyed (OnDestroy runs)
        // and PlayerPrefs are written.
        Engine.Reset();
        PlayerPrefs.Save();
    }
}
