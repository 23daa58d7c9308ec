/*
 * Drives each native plug-in wrapper the way game code would and stands in for the Java side.
 * Every Java call the wrappers make goes into the shared AndroidJavaObject.CallLog. JavaAnswers
 * replies by sending a Unity message to the wrapper's GameObject. Listen collects what MonoManager
 * then raises on an event key. The order in each test matters: a wrapper only sends its Java setup
 * calls after the InstanceEnd answer, so asserting before that answer sees just the Init call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZXing;

/// <summary>The plug-in jobs, called as the hot-update code calls them; the test answers as the Java side would.</summary>
public class PluginsTests
{
    /// <summary>A new scene with MonoManager; every later call the Java side gets is in the returned log.</summary>
    static MonoManager NewScene()
    {
        // Scene.New resets the scene. The shared call log is cleared under the same lock its
        // readers use, so calls from an earlier test never leak into this one's assertions.
        Scene.New();
        lock (AndroidJavaObject.CallLog) AndroidJavaObject.CallLog.Clear();
        return new GameObject("Main").AddComponent<MonoManager>();
    }

    /// <summary>The calls on one Java class, as "Member(args)".</summary>
    static List<string> Calls(string className)
    {
        // Constructor entries ("new") are dropped. Object arguments print as their Java class
        // name, so a passed activity appears as the Activity constant.
        lock (AndroidJavaObject.CallLog)
            return AndroidJavaObject.CallLog.Where(c => c.ClassName == className && c.Member != "new")
                .Select(c => c.Member + "(" + string.Join(",", c.Args.Select(a => a is AndroidJavaObject o ? o.ClassName : a)) + ")").ToList();
    }

    /// <summary>What the hot-update code would get on the event key.</summary>
    static List<object[]> Listen(MonoManager mono, string key)
    {
        List<object[]> got = new List<object[]>();
        // The callback only appends, so the list grows by one object[] each time the key is
        // raised, and tests read it after triggering the answer.
        mono.RegCallBack(objs => got.Add(objs), key, true);
        return got;
    }

    static void JavaAnswers(string objectName, string method, string message)
    {
        // Finds the wrapper by GameObject name, so the name a wrapper gave Java in its Init call
        // must match its own object's name.
        GameObject.Find(objectName).SendMessage(method, message);
    }

    /// <summary>
    /// The class name the current activity reports, as it appears in formatted call arguments.
    /// </summary>
    const string Activity = "com.unity3d.player.UnityPlayer";

    [Fact]
    public void HeadPortraitInitsThroughThePluginOpensPhotosAndHandsPickedImagesOn()
    {
        MonoManager mono = NewScene();
        List<object[]> picked = Listen(mono, "SelectPhotoFinishCallBack"), ios = Listen(mono, "SelectPhotoFinishCallBackForIOS");
        PluginUnit_HeadPortrait head = PluginUnit_HeadPortrait.IR();
        head.Init(1, "com.game", "PluginUnit_HeadPortrait", "ReciviceMessgae", 200, 100);
        const string cls = "com.lorbevel.UnityTestActivity";
        // Before any answer, Init sends only one call to Java, and the wrapper still counts as not
        // ready.
        Assert.Equal(new[] { "Init(" + Activity + ",PluginUnit_HeadPortrait,InstanceEnd)" }, Calls(cls));
        Assert.False(head.IsAlreadyInit);

        JavaAnswers("PluginUnit_HeadPortrait", "InstanceEnd", "ok");
        Assert.True(head.IsAlreadyInit);
        // The second Init after the plug-in is ready must change nothing; the InitImgPlugin call
        // below still carries the first Init's package, object, method and size.
        head.Init(1, "other", "other", "other", 1, 1);
        head.OpenPhoto();
        head.OpenCamera();
        // Skip(1) leaves out the Init call asserted earlier. The InstanceEnd answer alone causes
        // getInstance and InitImgPlugin, and then the two open calls map to TakePhoto with
        // takeSave and takePhoto.
        Assert.Equal(new[] { "getInstance()", "InitImgPlugin(com.game,PluginUnit_HeadPortrait,ReciviceMessgae,200,100)",
            "TakePhoto(takeSave)", "TakePhoto(takePhoto)" }, Calls(cls).Skip(1));

        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "head.png"), new Texture2D(6, 3).EncodeToPNG());
        JavaAnswers("PluginUnit_HeadPortrait", "ReciviceMessgae", "head.png");
        // The picked file is loaded from persistentDataPath and raised later, so the test runs
        // frames until the event arrives. Its payload is the texture followed by the joined path.
        Assert.True(Scene.RunUntil(() => picked.Count == 1, 5));
        Assert.Equal(6, ((Texture2D)picked[0][0]).width);
        Assert.Equal(Application.persistentDataPath + "/head.png", picked[0][1]);

        JavaAnswers("PluginUnit_HeadPortrait", "PickImageCallBack_Base64", Convert.ToBase64String(new Texture2D(5, 7).EncodeToPNG()));
        // The base64 answer is decoded straight into a texture and raised on the separate iOS key,
        // so a 5x7 PNG gives height 7.
        Assert.Equal(7, ((Texture2D)ios.Single()[0]).height);
    }

    [Fact]
    public void HeadPortraitBadBase64GivesTheBlankTextureAndLogsTheError()
    {
        NewScene();
        List<string> errors = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            Texture2D tex = PluginUnit_HeadPortrait.Base64StringToTexture2D("not base64!");
            // On undecodable input, the caller still gets the 4x4 texture created before decoding,
            // and the FormatException text is logged as an error.
            Assert.Equal(new[] { 4, 4 }, new[] { tex.width, tex.height });
            Assert.Contains(errors, e => e.Contains("Base-64"));
        }
        finally { Application.logMessageReceived -= log; }
    }

    [Fact]
    public void LeBianQueriesForAnUpdateOnceReadyAndPassesTheAnswerOn()
    {
        MonoManager mono = NewScene();
        List<object[]> got = Listen(mono, "ReceiveLeBianQueryUpdate");
        PluginUnit_LeBianHotUpdate.IR().Init(1);
        JavaAnswers("PluginUnit_LeBianHotUpdate", "InstanceEnd", "ok");
        PluginUnit_LeBianHotUpdate.IR().CallDownloadFullRes();
        // After InstanceEnd, the wrapper calls getInstance and QueryUpdate by itself;
        // DownloadFullRes follows only when asked.
        Assert.Equal(new[] { "Init(" + Activity + ",PluginUnit_LeBianHotUpdate,InstanceEnd)", "getInstance()", "QueryUpdate()", "DownloadFullRes()" },
            Calls("com.zalvato.velrivex.MainActivity"));
        JavaAnswers("PluginUnit_LeBianHotUpdate", "SDKCallBack", "{\"update\":0}");
        // The SDK's JSON reply is handed on as the raw string, not parsed.
        Assert.Equal("{\"update\":0}", got.Single()[0]);
    }

    [Fact]
    public void PhoneDeviceMgrAsksForTheGuidAndPassesItOn()
    {
        MonoManager mono = NewScene();
        List<object[]> got = Listen(mono, "ReceiveDeviceInfo");
        PluginUnit_PhoneDeviceMgr.IR().Init(1);
        JavaAnswers("PluginUnit_PhoneDeviceMgr", "InstanceEnd", "ok");
        // GenerateGUID passes the wrapper's own object name, so Java knows where to send the
        // SDKCallBack answer.
        Assert.Equal(new[] { "Init(" + Activity + ",PluginUnit_PhoneDeviceMgr,InstanceEnd)", "getInstance()", "GenerateGUID(PluginUnit_PhoneDeviceMgr)" },
            Calls("com.melreria.phoneinfomgr.BaseManager"));
        JavaAnswers("PluginUnit_PhoneDeviceMgr", "SDKCallBack", "guid-1");
        Assert.Equal("guid-1", got.Single()[0]);
    }

    [Fact]
    public void WebViewOpensTheUrlOnceReady()
    {
        NewScene();
        PluginUnit_WebPayForWeChat.IR().Init(1);
        JavaAnswers("PluginUnit_WebPayForWeChat", "InstanceEnd", "ok");
        PluginUnit_WebPayForWeChat.IR().CallStartWebView("http://pay.example/order");
        // This plug-in's singleton accessor is GetInstance with a capital G, unlike the others.
        Assert.Equal(new[] { "Init(" + Activity + ",PluginUnit_WebPayForWeChat,InstanceEnd)", "GetInstance()", "StartWebView(http://pay.example/order)" },
            Calls("com.zalvato.velrivex.WebViewMainActivity"));
    }

    [Fact]
    public void ProfilerFindsOrMakesItsObjectAndLogsMonitoring()
    {
        NewScene();
        PluginUnit_ProfilerMgr placed = new GameObject("Profiler").AddComponent<PluginUnit_ProfilerMgr>();
        // IR returns a profiler already present in the scene instead of making a new one.
        Assert.Same(placed, PluginUnit_ProfilerMgr.IR());
        NewScene();
        List<string> logs = new List<string>();
        Application.LogCallback log = (text, stack, type) => logs.Add(text);
        Application.logMessageReceived += log;
        try
        {
            // In a fresh scene with no profiler, IR creates a GameObject named after the class.
            PluginUnit_ProfilerMgr made = PluginUnit_ProfilerMgr.IR();
            Assert.Equal("PluginUnit_ProfilerMgr", made.gameObject.name);
            made.StartMonitor("battle");
            made.EndMonitor();
            // Only the method names are logged; the label passed to StartMonitor does not appear.
            Assert.Equal(new[] { "StartMonitor", "EndMonitor" }, logs);
        }
        finally { Application.logMessageReceived -= log; }
    }

    [Fact]
    public void QrCodeIsReadBackAndOnAndroidSavedToTheAlbumWithATip()
    {
        MonoManager mono = NewScene();
        // The QR and album path needs the loaded MainDll, a GameobjectManager and a UI Root with
        // GameUIManager, because the save shows a tip under that root.
        mono.InitDll(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "MainDll.dll")));
        mono.gameObject.AddComponent<GameobjectManager>();
        GameObject uiRoot = new GameObject("UI Root");
        uiRoot.AddComponent<GameUIManager>().uiRoot = uiRoot;

        // Besides returning the texture, GetErWeiMa writes it as PNG under persistentDataPath with
        // the given file name.
        Texture2D qr = CommonTools.mInstance.GetErWeiMa("坦克大战 邀请码 42", 256, 256, "qr.png");
        Assert.Equal(256, qr.width);
        byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "qr.png"));
        Texture2D read = new Texture2D(2, 2);
        Assert.True(read.LoadImage(png));
        Color32[] px = read.GetPixels32();
        byte[] rgba = new byte[px.Length * 4];
        for (int y = 0; y < read.height; y++)
            for (int x = 0; x < read.width; x++)
            {
                // GetPixels32 starts at the bottom row, while the decoder expects rows from the
                // top, so row y reads source row height-1-y. With height 256, y=0 takes row 255.
                Color32 c = px[(read.height - 1 - y) * read.width + x];
                // Four bytes per pixel in RGBA32 order. For example, pixel (x=2, y=1) at width 256
                // starts at byte (256+2)*4 = 1032.
                int o = (y * read.width + x) * 4;
                rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
            }
        Result result = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(rgba, read.width, read.height, RGBLuminanceSource.BitmapFormat.RGBA32));
        // result?.Text turns a failed decode (null result) into an assertion failure rather than
        // an exception.
        Assert.Equal("坦克大战 邀请码 42", result?.Text);

        const string album = "/sdcard/DCIM/ARphoto/Screenshot.png";
        bool hadSdcard = Directory.Exists("/sdcard");
        RuntimePlatform platform = Application.PlatformSetting;
        // Saving to the album only happens when the platform reads as Android, so the setting is
        // swapped and restored in finally.
        Application.PlatformSetting = RuntimePlatform.Android;
        try
        {
            CommonTools.mInstance.DealWithSaveToAlbums();
            // The album copy must be byte-for-byte the PNG written by GetErWeiMa.
            Assert.Equal(png, File.ReadAllBytes(album));
            GameObject tip = GameobjectManager.Ins.MessageTipObj;
            Assert.Same(uiRoot.transform, tip.transform.parent);
            Assert.Equal("二维码已保存到相册", tip.transform.Find("BgCenter/TextShow").GetComponent<UILabel>().text);
        }
        finally
        {
            Application.PlatformSetting = platform;
            // If /sdcard already existed, only the copied file is removed. Otherwise the whole
            // directory the save created is deleted.
            if (hadSdcard) File.Delete(album); else if (Directory.Exists("/sdcard")) Directory.Delete("/sdcard", true);
        }
    }

    [Fact]
    public void CopyToClipboardHandsTheTextAndActivityToThePlugin()
    {
        NewScene();
        CommonTools.mInstance.CopyToClipboard("invite code 42");
        // The plug-in gets the current activity along with the text in one static call.
        Assert.Equal(new[] { "copyTextToClipboard(" + Activity + ",invite code 42)" }, Calls("com.zalvato.velrivex.ClipboardTools"));
    }

    [Fact]
    public void ShareImageIsWrittenOnAndroidOnlyOnce()
    {
        NewScene();
        string path = Path.Combine(Application.persistentDataPath, "test.png");
        RuntimePlatform platform = Application.PlatformSetting;
        try
        {
            CommonTools.mInstance.WriteShareImg();
            // Off Android, nothing is written.
            Assert.False(File.Exists(path));
            Application.PlatformSetting = RuntimePlatform.Android;
            CommonTools.mInstance.WriteShareImg();
            Texture2D shared = new Texture2D(2, 2);
            Assert.True(shared.LoadImage(File.ReadAllBytes(path)));
            Assert.Equal(16, shared.width);
            File.WriteAllBytes(path, new byte[] { 1 });
            CommonTools.mInstance.WriteShareImg();
            // An existing share image is never overwritten: the one-byte marker survives the third
            // call.
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(path));
        }
        finally { Application.PlatformSetting = platform; }
    }

    [Fact]
    public void VideoEngineIsLoadedOnceAtStart()
    {
        NewScene();
        int before = HelloUnityVideo.EngineLoads;
        // The engine is loaded in Start, which runs on the next frame.
        VideoManager video = new GameObject("Main").AddComponent<VideoManager>();
        Scene.Frames(1);
        Assert.True(video.app.IsEngineLoaded);
        VideoManager.ins.Init();
        VideoManager.ins.Init();
        // Two extra Init calls after Start leave the load count at one above the count taken
        // before.
        Assert.Equal(before + 1, HelloUnityVideo.EngineLoads);
    }

    [Fact]
    public void AvatarsAreDownloadedThroughTheProxyByGetAndByPost()
    {
        string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
        using (Server.GameServers servers = Server.GameServers.Start())
        {
            try
            {
                NewScene();
                // The proxy variable routes the component's requests to the local test server,
                // which logs every request line.
                Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + servers.HttpPort);
                li avatars = new GameObject("li").AddComponent<li>();
                // t and t2 are private, so reflection is the only way to read the downloaded
                // textures.
                var t = typeof(li).GetField("t", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var t2 = typeof(li).GetField("t2", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.True(Scene.RunUntil(() => t.GetValue(avatars) != null, 5));
                // t is filled from the GET download; the server's image is 8 pixels wide.
                Assert.Equal(8, ((Texture)t.GetValue(avatars)).width);
                Assert.True(servers.WaitForLog("GET http://wx.qlogo.cn/mmhead/"));
                Assert.True(servers.WaitForLog("POST http://q.qlogo.cn/qqapp/"));
                // t2 is filled after the POST download.
                Assert.True(Scene.RunUntil(() => t2.GetValue(avatars) != null, 5));
            }
            finally { Environment.SetEnvironmentVariable("HTTP_PROXY", proxy); }
        }
    }
}
