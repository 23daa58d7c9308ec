using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start. Usage: Example [--seconds N] [--server URL | --with-server] [--local-test]
///   --seconds N     stop after N seconds of engine time (default 30), or earlier at Application.Quit
///   --server URL    the lobby's base address (default http://127.0.0.1:18080)
///   --with-server   start stubs/Server in this process on free ports and point the scene and HTTP_PROXY at it
///   --local-test    InitData.IsLocalTest: the two DLLs come from Resources (copied there from the build) instead of the CDN
/// Application.dataPath is ./Assets and persistentDataPath ./run/persistent unless UNITY_DATA_PATH / UNITY_PERSISTENT_DATA_PATH say otherwise.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = 30f;
        string server = "http://127.0.0.1:18080";
        bool withServer = false;
        GameScene.Settings settings = new GameScene.Settings();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--server": server = args[++i]; break;
                case "--with-server": withServer = true; break;
                case "--local-test": settings.IsLocalTest = true; break;
                default: Console.Error.WriteLine("unknown argument: " + args[i]); return 2;
            }
        }
        if (withServer)
        {
            Server.GameServers servers = Server.GameServers.Start();
            server = "http://127.0.0.1:" + servers.HttpPort;
            Environment.SetEnvironmentVariable("HTTP_PROXY", server);
        }
        settings.FirstUrl = server + "/getserverdatas?language=";
        if (settings.IsLocalTest)
            GameScene.PackDllsIntoResources();

        GameScene.Build(settings);
        EngineHost.Run(seconds, true);
        Console.WriteLine(EngineHost.QuitRequested ? "player quit" : "time limit reached after " + EngineHost.FrameCount + " frames");
        Environment.Exit(0);
        return 0;
    }
}
