using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The world is one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the host as a user would: commands in, printed lines out.
public sealed class Play
{
    readonly StringWriter output = new StringWriter();
    public readonly Host Host;

    public Play()
    {
        Host = new Host(output);
        UnityEngine.Random.seed = 1;
    }

    // Alice serves on copy 1 and Bob joins on copy 2.
    public static Play Pair()
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        play.Join("2", "Bob");
        return play;
    }

    // Alice serves on copy 1 and drives her own tank.
    public static Play Solo(out TankController tank)
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        play.Spawn("1");
        tank = play.Tank("1", "0");
        return play;
    }

    // Runs the commands and returns what they printed.
    public string Run(params string[] lines)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string line in lines) Host.Execute(line);
        return output.ToString().Substring(start);
    }

    // Copy N starts a server as NAME and shows the game.
    public string Serve(string copy, string name)
    {
        return Run(copy + " type Name=" + name, copy + " click Start Server", "step 2");
    }

    // Copy N joins the server on this machine's port 25001 as NAME.
    public string Join(string copy, string name)
    {
        return Run(copy + " type Name=" + name, copy + " click Direct Connect", "step 7");
    }

    // Copy N asks for a tank and gets it, with its menu closed.
    public string Spawn(string copy)
    {
        return Run(copy + " click Respawn", "step 60");
    }

    // Player P's tank as copy N has it.
    public TankController Tank(string copy, string player)
    {
        return In(copy, () => Host.Copy(copy).Roots.Select(go => go.GetComponent<TankController>()).FirstOrDefault(t => t && t.ownerStr == player));
    }

    public GameObject Find(string copy, string name)
    {
        return In(copy, () => GameObject.Find(name));
    }

    public List<string> Screen(string copy) { return Host.Copy(copy).Screen; }

    public string ScreenText(string copy) { return string.Join("\n", Screen(copy)); }

    // Reaches into copy N, where the screen cannot show the result.
    public T In<T>(string copy, Func<T> read)
    {
        T result = default;
        Host.Copy(copy).Run(() => result = read());
        return result;
    }

    public void Do(string copy, Action action)
    {
        Host.Copy(copy).Run(action);
    }

    public T Script<T>(string copy, string objectName) where T : Component
    {
        return In(copy, () => GameObject.Find(objectName).GetComponent<T>());
    }
}
