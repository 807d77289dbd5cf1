/*
 * Starts either the board editor or a game from the command-line arguments. It then feeds the
 * scene lines read from standard input until the input ends or the scene reports that it has
 * ended. The exit code tells which path ran: 0 after a run, 1 for a missing board, 2 for bad
 * arguments.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] _args)
    {
        // German culture makes every float, int and Color argument typed later parse with a
        // decimal comma, so half a second is written "0,5".
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        if (_args.Length == 1 && _args[0] == "editor")
        {
            return Run(Scene.Editor());
        }
        if (_args.Length == 3 && _args[0] == "game" && int.TryParse(_args[2], out int players))
        {
            if (BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + _args[1]) == null)
            {
                Console.WriteLine($"No board \"{_args[1]}\" under {Application.persistentDataPath}/Boards: make it in the editor first.");
                return 1;
            }
            return Run(Scene.Game(_args[1], players));
        }
        Console.WriteLine("usage: editor | game <board> <players>");
        return 2;
    }

    private static int Run(Scene _scene)
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            try
            {
                if (!_scene.Do(line)) { break; }
            }
            catch (Exception e)
            {
                Console.WriteLine($"{e.GetType().Name}: {e.Message}");
            }
        }
        return 0;
    }
}
