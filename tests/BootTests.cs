/*
 * Drives the game's boot in a scene against local game servers and checks the logged steps, how
 * many times each file was requested and the state left behind. The shared server S is started
 * once for the class; a test that needs other server files starts its own from a given directory
 * and disposes it. Start restarts the scene and clears both logs, so Got and Scene.Logs see only
 * what happens after it. Boot then runs frames until the SDK init line appears. Files written into
 * StreamingAssets under Application.dataPath are files the client already holds, so they decide
 * whether a download happens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// Static, so every test that boots against S shares one server and its request log.
    /// </summary>
    static readonly Server.GameServers S = Server.GameServers.Start();
    /// <summary>
    /// Counts matching log lines by substring, so "MainDll.dll.bytes.core" also counts requests for
    /// "/dynamic/1.0.0/MainDll.dll.bytes.core", and two requests give 2.
    /// </summary>
    static int Got(Server.GameServers s, string path) { return s.Log.Count(l => l.Contains(path)); }
    static string Streamed(string file) { return Path.Combine(Application.dataPath, "StreamingAssets", file); }
    /// <summary>
    /// Both logs are cleared after Scene.Start, so counts start from zero for each test. The
    /// StreamingAssets folder is created so a test can write a local file there before RunUntil
    /// drives the boot.
    /// </summary>
    static void Start(Server.GameServers s, bool localTest = false)
    {
        Scene.Start(s, localTest);
        Scene.ClearLog();
        s.ClearLog();
        Directory.CreateDirectory(Streamed(""));
    }
    static void Boot()
    {
        Start(S);
        Assert.True(Scene.RunUntil(() => Scene.Logged("SdkExternalFacade.Init(1)")));
    }

    [Fact]
    public void BootGoesFromServerListToSdkInit()
    {
        Boot();
        string[] steps = { "获取地址成功", "Secdll下载成功", "需要下载新maindll", "读取 Maindll", "配置文件下载成功", "InitClientConfig: FunctionOpen, ClientConfig", "LoadSDK" };
        List<string> logs = Scene.Logs();
        // FindIndex gives -1 for a step that never appears, which DoesNotContain rejects.
        // Comparing with the sorted copy then demands the logged order: indices [3,5,9] pass,
        // [3,9,5] fail.
        int[] at = steps.Select(s => logs.FindIndex(l => l.Contains(s))).ToArray();
        Assert.DoesNotContain(-1, at);
        Assert.Equal(at.OrderBy(i => i), at);
        // Each of these files is requested exactly once during one boot.
        Assert.Equal(1, Got(S, "BaseConfig.txt"));
        Assert.Equal(1, Got(S, "/dynamic/1.0.0/MainDll.dll.bytes.core"));

        InitData data = InitData.Instance;
        // GetCurOSType gives 2 when osType is IOS, and also when osType is 0 and the platform is
        // IPhonePlayer. The finally restores LinuxPlayer because PlatformSetting is static and
        // seen by every other test.
        data.osType = Assets.Scripts.GameLogic.LevelGame.CommonDataModel.OsType.IOS;
        Assert.Equal(2, data.GetCurOSType());
        data.osType = 0;
        Application.PlatformSetting = RuntimePlatform.IPhonePlayer;
        try { Assert.Equal(2, data.GetCurOSType()); }
        finally { Application.PlatformSetting = RuntimePlatform.LinuxPlayer; }
    }

    [Fact]
    public void MainDllIsDownloadedOnlyWhenItsMd5Differs()
    {
        Start(S);
        // The local core file is encoded from the built MainDll.dll, so its md5 matches the
        // server's, the boot logs that no new main dll is needed, and the file is requested zero
        // times.
        byte[] core = Server.Cdn.EncodeCore(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "MainDll.dll")));
        File.WriteAllBytes(Streamed("MainDll.dll.bytes.core"), core);
        Assert.True(Scene.RunUntil(() => Scene.Logged("SdkExternalFacade.Init(1)")));
        Assert.True(Scene.Logged("不用下载新maindll"));
        Assert.Equal(0, Got(S, "MainDll.dll.bytes.core"));

        Start(S);
        // A 300-byte file with other content fails the md5 match, so the boot downloads the core
        // once and overwrites the local file with the server's bytes.
        File.WriteAllBytes(Streamed("MainDll.dll.bytes.core"), new byte[300]);
        Assert.True(Scene.RunUntil(() => Scene.Logged("SdkExternalFacade.Init(1)")));
        Assert.Equal(1, Got(S, "MainDll.dll.bytes.core"));
        Assert.Equal(core, File.ReadAllBytes(Streamed("MainDll.dll.bytes.core")));
    }

    [Fact]
    public void LocalTestTakesBothDllsFromResources()
    {
        Start(S, true);
        // With localTest and both dlls packed into Resources, neither the main dll nor the base
        // config is requested. The extra 50 frames show that SDK init is still logged only once.
        GameScene.PackDllsIntoResources();
        Assert.True(Scene.RunUntil(() => Scene.Logged("SdkExternalFacade.Init(1)")));
        Scene.Frames(50);
        Assert.Equal(0, Got(S, "MainDll.dll.bytes.core") + Got(S, "BaseConfig.txt"));
        Assert.Equal(1, Scene.Logs().Count(l => l.Contains("SdkExternalFacade.Init")));
    }

    [Fact]
    public void FailedSecurityDllDownloadLeavesTheBootWaiting()
    {
        // The server's files directory is the fresh one Scene.New returns, so the security dll
        // download fails. Twenty more frames leave the state at None and the config never
        // requested.
        using (Server.GameServers empty = Server.GameServers.Start(filesDir: Scene.New()))
        {
            Start(empty);
            Assert.True(Scene.RunUntil(() => Scene.Logged("Secdll下载失败")));
            Scene.Frames(20);
            Assert.Equal(GameState.None, InitData.Instance.state);
            Assert.Equal(0, Got(empty, "BaseConfig.txt"));
        }
    }

    [Fact]
    public void RetryFetchesTheServerListAndSetsTheAddresses()
    {
        Boot();
        string list = null;
        // The callback stores the first argument of InitServerList. Nulling the addresses and
        // setting status to -1 first means the later asserts can only pass if OnClickReTry fetched
        // the list and set them again.
        MonoManager.Ins.RegCallBack(o => list = (string)o[0], "InitServerList", true);
        AddressManager.ins.ChatSysPort = AddressManager.ins.securityDllDownloadAddr = null;
        AddressManager.ins.status = -1;
        GameObject.Find("Main").SendMessage("OnClickReTry", null);
        Assert.True(Scene.RunUntil(() => list != null));
        Assert.Contains("lobbyMembers", list);
        Assert.Equal(1, Got(S, "android4.lobby.example/getserverdatas?language=SIMPLIFIED_CHINESE"));
        Assert.Equal(S.ChatPort.ToString(), AddressManager.ins.ChatSysPort);
        Assert.Equal(S.GamePort, AddressManager.ins.ServerPort);
        Assert.EndsWith(S.HttpPort + "/SecurityDll.dll", AddressManager.ins.securityDllDownloadAddr);
        Assert.Equal(0, AddressManager.ins.status);
    }

    [Fact]
    public void CheckUpdateReadsOrDownloadsTheMainDllRetryingAFailedDownload()
    {
        Boot();
        // Info builds two entries, and the second, named main_dll, carries the md5 under test.
        // Given the local file's own md5, CheckUpdate reads the dll at once, since InitBase.Init
        // is asserted before any frame runs. The MainDll count therefore stays at 1, while
        // GameBaseConfig.zip reaches a second request.
        string md5 = GameTools.GetMD5(Streamed("MainDll.dll.bytes.core"));
        List<UpdateFileInfo> Info(string m) => new List<UpdateFileInfo> { new UpdateFileInfo(), new UpdateFileInfo { name = "main_dll", md5 = m, size = "1" } };
        ResourcesUpdateCheck.Ins.CheckUpdate(string.Empty, Info(md5));
        Assert.Contains("[MainDll] InitBase.Init", Scene.Logs());
        Assert.True(Scene.RunUntil(() => Scene.Logged("GameAdjust.GameStart") && Got(S, "GameBaseConfig.zip") == 2));
        Assert.Equal(1, Got(S, "MainDll.dll.bytes.core"));

        string dir = Scene.New();
        Boot();
        Scene.ClearLog();
        using (Server.GameServers cdn = Server.GameServers.Start(filesDir: dir))
        {
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + cdn.HttpPort); // the CDN's host, reached as all are
            // The md5 "0" never matches, so the main dll is downloaded through the proxy from the
            // empty cdn directory. That fails and is retried until a second request is seen.
            // Copying MainDll.dll into the directory then lets a later retry succeed, after which
            // each config zip is fetched once.
            ResourcesUpdateCheck.Ins.CheckUpdate(string.Empty, Info("0"));
            ResourcesUpdateCheck.Ins.CheckRandomNameWords();
            Assert.True(Scene.RunUntil(() => Got(cdn, "/dynamic/1.0.0/MainDll.dll.bytes.core") >= 2));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "MainDll.dll"), Path.Combine(dir, "MainDll.dll"));
            Assert.True(Scene.RunUntil(() => Scene.Logged("ClientGameWords.Init")));
            Assert.Contains("[MainDll] InitBase.Init", Scene.Logs());
            Assert.Equal(1, Got(cdn, "GameBaseConfig.zip"));
            Assert.Equal(1, Got(cdn, "GameWordsConfig.zip"));
        }
    }
}
