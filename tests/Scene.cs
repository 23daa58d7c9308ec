using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine stand-in is one scene per process: each test starts a new empty scene with its own data folders,
/// and runs frames as the player would.
/// </summary>
static class Scene
{
    static readonly List<string> log = new List<string>();

    static Scene() { Application.logMessageReceived += (message, stack, type) => { lock (log) log.Add(message); }; }

    /// <summary>What was logged since the scene began or the log was cleared.</summary>
    public static List<string> Logs() { lock (log) return new List<string>(log); }

    public static bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

    public static void ClearLog() { lock (log) log.Clear(); }

    /// <summary>A new empty scene; dataPath is a fresh copy of the shipped Assets (Resources only), persistentDataPath empty.</summary>
    public static string New()
    {
        EngineHost.Reset();
        ClearLog();
        string root = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        string assets = Path.Combine(root, "Assets");
        CopyDir(Path.Combine(AppContext.BaseDirectory, "Assets"), assets);
        Application.DataPathSetting = assets;
        Application.PersistentDataPathSetting = Path.Combine(root, "persistent");
        PlayerPrefs.Reload();
        return root;
    }

    /// <summary>The scene the start builds, against the given lobby address.</summary>
    public static GameObject Start(Server.GameServers servers, bool isLocalTest = false)
    {
        New();
        Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + servers.HttpPort);
        return GameScene.Build(new GameScene.Settings
        {
            FirstUrl = "http://127.0.0.1:" + servers.HttpPort + "/getserverdatas?language=",
            IsLocalTest = isLocalTest,
        });
    }

    /// <summary>Runs frames (a few milliseconds apart, for the background downloads and sockets) until the condition holds.</summary>
    public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        while (DateTime.UtcNow < end)
        {
            EngineHost.RunFrame();
            if (condition()) return true;
            Thread.Sleep(2);
        }
        return false;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.RunFrame();
    }

    static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        if (!Directory.Exists(from)) return;
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
