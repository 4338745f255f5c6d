// Each test starts the game afresh, as a restarted device: the engine, the stand-ins, the game's
// statics and the save are reset. The stand-in server runs on loopback for the whole run, and the
// code's *.example hosts point at it. A test fails on any logged exception.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected static readonly StandInServer Server;
    static readonly Dictionary<FieldInfo, object> _statics;

    static GameTest()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new StandInServer(port);
        Environment.SetEnvironmentVariable("STANDIN_SERVER", Server.url);
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json"));
        Scenes.Register();
        _statics = typeof(CommonUI).Assembly.GetTypes()
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly && !f.FieldType.ContainsGenericParameters)
            .ToDictionary(f => f, f => f.GetValue(null));
    }

    protected GameTest()
    {
        Restart();
        PlayerPrefs.DeleteAll();
        Debug.exceptions.Clear();
    }

    /// <summary>Starts the game again, as after a relaunch, from its saved PlayerPrefs.</summary>
    protected static void Restart()
    {
        foreach (KeyValuePair<FieldInfo, object> s in _statics) s.Key.SetValue(null, s.Value);
        Engine.Reset();
        PlayerPrefs.Reload();
    }

    public void Dispose()
    {
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>Loads a scene through the host's builders and runs it for a while.</summary>
    protected static void Load(string scene, float seconds = 3f)
    {
        SceneManager.LoadScene(scene);
        Engine.Run(seconds);
    }

    /// <summary>An active object by name, then child path.</summary>
    protected static GameObject Find(string path)
    {
        string[] names = path.Split('/', 2);
        GameObject first = GameObject.Find(names[0]);
        return names.Length == 1 ? first : first.transform.Find(names[1]).gameObject;
    }

    protected static T Find<T>(string path) { return Find(path).GetComponent<T>(); }

    /// <summary>What the game logs while the action runs.</summary>
    protected static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
