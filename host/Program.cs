// The host: does the Unity player's part for the stand-in engine. It reads commands from standard input, runs
// the copies of the game frame by frame, and prints their screens, logs and objects as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class Host
{
    readonly TextWriter output;
    readonly Dictionary<string, Game> copies = new Dictionary<string, Game>();
    readonly Dictionary<Game, int> logShown = new Dictionary<Game, int>();
    readonly Dictionary<Game, List<string>> screenShown = new Dictionary<Game, List<string>>();

    // Starts a fresh world: no copies, the clock at 0, no servers.
    public Host(TextWriter output)
    {
        this.output = output;
        // Invariant culture makes positions print, and numbers parse, with a dot as the decimal
        // separator on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Reset comes before Register, so Game.Current is null while Register builds the prefabs
        // and they belong to no copy.
        Game.Reset();
        Scenes.Register();
    }

    public static void Main()
    {
        Host host = new Host(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null) host.Execute(line);
    }

    // Copy N, started at the menu the first time that it is named.
    public Game Copy(string id)
    {
        if (!copies.TryGetValue(id, out Game game))
        {
            // The Game constructor builds level 0 at once; logShown starts at 0, so anything that
            // build logged is printed by the next ShowLogs.
            copies[id] = game = new Game(id);
            logShown[game] = 0;
            screenShown[game] = new List<string>();
        }
        return game;
    }

    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        // At most three words: id, command, and the rest with its spaces kept, so "A type Player
        // name=Big Tank" gives A, type and "Player name=Big Tank".
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words[0] == "step")
        {
            // "step 5" runs five frames of every copy; a missing or unreadable count means one,
            // and zero or less runs none but still prints new logs.
            int frames = words.Length > 1 && int.TryParse(words[1], out int k) ? k : 1;
            for (int i = 0; i < frames; i++) Game.Step();
            ShowLogs();
            foreach (Game game in copies.Values.Where(g => !g.Screen.SequenceEqual(screenShown[g])))
            {
                // Keeping the reference is enough, because each frame gives Screen a new list
                // rather than changing the old one.
                screenShown[game] = game.Screen;
                foreach (string text in game.Screen) Print(game.Id, text);
            }
            return;
        }
        // A lone word other than step is an error, printed under that word without making a copy.
        if (words.Length < 2)
        {
            Print(words[0], "error: unknown command: " + line);
            return;
        }
        // Any command that names an id makes that copy, even one found unknown below.
        Game copy = Copy(words[0]);
        string argument = words.Length > 2 ? words[2] : "";
        // The argument splits at its first '=': "Vertical=0.5" gives name Vertical and value
        // "0.5"; with no '=' the value is null.
        int equals = argument.IndexOf('=');
        string name = equals < 0 ? argument : argument.Substring(0, equals);
        string value = equals < 0 ? null : argument.Substring(equals + 1);
        switch (words[1])
        {
            case "click":
                copy.Click(argument);
                break;
            case "type":
                copy.Type(name, value ?? "");
                break;
            case "hold":
            case "press":
                // With a value the name is an axis set to that number, without one a button or
                // key; press lets go after one frame, hold waits for release.
                float axis = 0;
                if (value != null && !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out axis))
                    Print(copy.Id, "error: not a number: " + value);
                else copy.Hold(name, axis, value != null, words[1] == "press");
                break;
            case "release":
                copy.Release(name);
                break;
            case "look":
                foreach (GameObject root in copy.Roots)
                    Print(copy.Id, root.name + " " + root.transform.position + " heading " + (Math.Round(root.transform.eulerAngles.y) % 360));
                break;
            default:
                Print(copy.Id, "error: unknown command: " + line);
                break;
        }
        ShowLogs();
    }

    void ShowLogs()
    {
        foreach (Game game in copies.Values)
        {
            for (int i = logShown[game]; i < game.Log.Count; i++) Print(game.Id, "log: " + game.Log[i]);
            logShown[game] = game.Log.Count;
        }
    }

    void Print(string id, string text)
    {
        // Each line of a multi-line text gets its own prefix, so every output line shows its copy.
        foreach (string part in text.Split('\n')) output.WriteLine("[" + id + "] " + part);
    }
}
