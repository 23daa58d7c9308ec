/*
 * Runs the client against the local game and chat servers, which are started once for the whole
 * class and held in S. Each test restarts the scene, clears both logs, then waits for a client log
 * line showing that the connections are up. Server log lines such as "game: got type N" show what
 * crossed the wire and are counted with Got; client lines are checked with Scene.Logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// Static, so one pair of servers is shared by all tests here. Start clears its log each time
    /// so counts don't carry over.
    /// </summary>
    static readonly Server.GameServers S = Server.GameServers.Start();
    static int Got(string text) { return S.Log.Count(l => l.Contains(text)); }
    static GameSocketManager Game { get { return GameSocketManager.Instance; } }
    static GameSocketManager_Chat Chat { get { return GameSocketManager_Chat.Instance; } }

    /// <summary>
    /// beforeFrames runs after the scene starts but before any frame, so callbacks and login fields
    /// are in place before the connect logic uses them. The until text doubles as the failure
    /// message.
    /// </summary>
    static void Start(string until, Action beforeFrames = null)
    {
        Scene.Start(S);
        Scene.ClearLog();
        S.ClearLog();
        beforeFrames?.Invoke();
        Assert.True(Scene.RunUntil(() => Scene.Logged(until)), until);
    }

    [Fact]
    public void GameConnectionBeatsAndPassesTime()
    {
        Start("[MainDll] connected: 127.0.0.1:" + S.GamePort);
        Assert.True(Scene.RunUntil(() => Game.receiveHeartCount >= 2));
        // After two heartbeat replies, pingTime must be at least 0 and under 1.5.
        Assert.True(Game.pingTime >= 0 && Game.pingTime < 1.5f);
        string time = null;
        MonoManager.Ins.RegCallBack(o => time = (string)o[0], "MsgCallBack_3", true);
        Game.SendMsg("{}", SocketMsgType.TIME);
        Assert.True(Scene.RunUntil(() => time != null));
        // The server's reply counts TIME requests, and this is the first one since the scene
        // started.
        Assert.Contains("\"count\":1", time);
        Assert.False(Scene.Logged("CastException"));
        // The private heartThread is read by reflection. It must be a background thread and must
        // end within two seconds once Scene.New tears the scene down.
        Thread beat = (Thread)typeof(GameSocketManager).GetField("heartThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        Assert.True(beat.IsBackground);
        Scene.New();
        Assert.True(beat.Join(2000));
    }

    [Fact]
    public void LoginSendsTheFrameAndJoinsTheChat()
    {
        string answer = null;
        Start("[聊天服] 启动心跳线程", () =>
        {
            MonoManager.Ins.RegCallBack(o => answer = (string)o[0], "MsgCallBack_5", true);
            // These fields are set before login. The payload at 372 shows the GPS string copied
            // into distance, and the country plus province mapped to "china;zhejiang".
            LoginLogicManager.Ins.mGPS = "113.21984,22.37033";
            LoginLogicManager.Ins.mCountry = "中国";
            LoginLogicManager.Ins.mProvice = "浙江省";
        });
        // Single requires exactly one login frame, with id 1.
        string sent = S.Log.Single(l => l.StartsWith("game: got type 5 id 1 payload"));
        Assert.Matches("\"jsessionId\":\"dev_\\d+\",\"username\":\"user_1\",\"password\":\"password_1\",\"deviceId\":\"device_1\",\"distance\":\"113.21984,22.37033\",\"country\":\"china;zhejiang\"", sent);
        Assert.Contains("\"result\":0", answer);
        Assert.True(Scene.Logged("LoginSuccessCallBack{\"result\":0"));
        List<string> got = new List<string>();
        Game.getMsgCallBack += m => got.Add(m.receiveData);
        Game.SendMsg("{}", SocketMsgType.MOVE);
        Assert.True(Scene.RunUntil(() => got.Count == 1));
        Scene.Frames(10);
        // Ten more frames must not fire a second LoginSuccessCallBack or open the chat connection
        // again.
        Assert.Equal(1, Scene.Logs().Count(l => l.StartsWith("LoginSuccessCallBack")));
        Assert.Equal(1, Got("chat: connected"));
    }

    [Fact]
    public void ChatConnectionBeatsEchoesAndCloses()
    {
        Start("[聊天服] 启动心跳线程");
        List<string> got = new List<string>();
        Chat.getMsgCallBack += m => got.Add(m.receiveData);
        Assert.True(Scene.RunUntil(() => Chat.receiveHeartCount >= 1));
        Chat.SendMsg("{\"a\":1}", SocketMsgType.KEEPALIVE);
        Chat.SendMsg("{}", SocketMsgType.CHATSERVER_TIME);
        // KEEPALIVE is echoed back to the callback. CHATSERVER_TIME reaches the server as type 102
        // but adds nothing to got, so exactly one message is expected.
        Assert.True(Scene.RunUntil(() => got.Count == 1 && Got("chat: got type 102") == 1));
        Assert.Equal("{\"echo\":{\"a\":1}}", got[0]);
        // Closing chat must leave the game socket connected.
        Chat.RequestDisConnect(null);
        Assert.True(Scene.RunUntil(() => !Chat.IsSocketConnected));
        Assert.True(Scene.Logged("[聊天服] ShutDownAndClose"));
        Assert.True(Game.IsSocketConnected);
        Assert.False(Scene.Logged("CastException"));
    }

    [Fact]
    public void HighPingReconnectsAndSendsTheSpecialHeartbeats()
    {
        Start("[聊天服] 启动心跳线程");
        // A baseline of three seconds at normal ping must pass with no reconnect.
        float connectedAt = Time.time;
        Assert.True(Scene.RunUntil(() => Time.time > connectedAt + 3));
        Assert.False(Scene.Logged("GameManager.ReConnect"));
        int chatBeats = Got("chat: got type 101");
        // A ping of 1500 triggers a reconnect. The game connects and logs in a second time while
        // chat heartbeats keep arriving.
        InitData.Instance.ping = 1500;
        Assert.True(Scene.RunUntil(() => Got("game: connected") == 2 && Got("game: got type 5") == 2));
        Assert.True(Scene.Logged("[MainDll] GameManager.ReConnect"));
        Assert.True(Got("chat: got type 101") > chatBeats);
        // The reconnect sends a "Ready Reconnect" payload at least once as type 2 with id -1, and
        // at least twice in total.
        Assert.True(Scene.RunUntil(() => Got("type 2 id -1 payload {\"msg\":\"Ready Reconnect\"}") >= 1 && Got("payload {\"msg\":\"Ready Reconnect\"}") >= 2));
    }

    [Fact]
    public void SplitAndMergedFramesComeWholeInOrderAndErrorAnswersAreDropped()
    {
        Start("[聊天服] 启动心跳线程");
        List<string> got = new List<string>();
        Game.getMsgCallBack += m => got.Add(m.receiveData);
        foreach (string cmd in new[] { "{\"cmd\":\"split\"}", "{\"cmd\":\"error\",\"code\":-3}", "{\"cmd\":\"merge\"}", "{\"cmd\":\"error\",\"code\":-7}", "{\"end\":1}" })
            Game.SendMsg(cmd, SocketMsgType.MOVE);
        Assert.True(Scene.RunUntil(() => got.Count >= 5));
        // The split reply arrives whole and merged replies arrive as separate messages, all in
        // send order. The -3 error answer never reaches the callback, while the -7 one does.
        Assert.Equal(new[] { "{\"cmd\":\"split\",\"ok\":1}", "{\"part\":1}", "{\"part\":2}", "{\"error\":-7}", "{\"echo\":{\"end\":1}}" }, got);
    }

    [Fact]
    public void MsgStopHoldsBackAllButHeartbeats()
    {
        Start("[聊天服] 启动心跳线程");
        // While MsgStop is set only the heartbeat types go out. Held messages are never sent, even
        // after the flag is cleared.
        InitData.Instance.MsgStop = true;
        Game.SendMsg("{\"held\":1}", SocketMsgType.MOVE);
        Game.SendMsg("{\"beat\":1}", SocketMsgType.HEART_BEAT);
        Chat.SendMsg("{\"held\":2}", SocketMsgType.KEEPALIVE);
        Chat.SendMsg("{\"beat\":2}", SocketMsgType.CHATSERVER_HEART_BEAT);
        InitData.Instance.MsgStop = false;
        Game.SendMsg("{\"end\":1}", SocketMsgType.MOVE);
        Chat.SendMsg("{\"end\":2}", SocketMsgType.KEEPALIVE);
        // The end markers prove that sending resumes once MsgStop is off.
        Assert.True(Scene.RunUntil(() => Got("{\"end\":1}") + Got("{\"end\":2}") == 2));
        Assert.Equal(2, Got("{\"beat\":"));
        Assert.Equal(0, Got("{\"held\":"));
    }

    [Fact]
    public void DisconnectedClosesTheSocketAndAReconnectReceivesAgain()
    {
        Start("[聊天服] 启动心跳线程");
        string bye = null;
        MonoManager.Ins.RegCallBack(o => bye = (string)o[0], "MsgCallBack_1", true);
        // The close command makes the server answer "bye" and drop the connection. The client then
        // disposes its socket, so reading Available throws.
        Game.SendMsg("{\"cmd\":\"close\"}", SocketMsgType.MOVE);
        Assert.True(Scene.RunUntil(() => !Game.IsSocketConnected));
        Assert.Equal("{\"msg\":\"bye\"}", bye);
        Assert.Throws<ObjectDisposedException>(() => Game.clientSocket.client.Available);
        Scene.Frames(20);
        // Twenty frames after the close must log no ObjectDisposed error from the disposed socket.
        Assert.False(Scene.Logged("ObjectDisposed"));
        // A high ping then drives a reconnect, which must end in a second login.
        InitData.Instance.ping = 1500;
        Assert.True(Scene.RunUntil(() => Scene.Logs().Count(l => l.StartsWith("LoginSuccessCallBack")) == 2));
    }

    [Fact]
    public void AResetConnectionReportsTheFailedReceiveAndSends()
    {
        Scene.New();
        // Reading Game first makes sure the manager singleton exists before a standalone
        // GameSocket is built.
        Assert.NotNull(Game);
        List<Exception> errors = new List<Exception>();
        GameSocket socket = new GameSocket();
        socket.OnError += (s, e) => { lock (errors) errors.Add(e.msg.exception); };
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        // The small buffers let twenty 20000-character sends fill them, so a send is still pending
        // when the peer resets.
        listener.Server.ReceiveBufferSize = 2048;
        listener.Start();
        foreach (string callback in new[] { "ReceiveCallback", "SendCallback" })
        {
            socket.curMsg = null;
            socket.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Socket peer = listener.AcceptSocket();
            // Waits for curMsg, which is cleared above and set again only after the connection
            // completes.
            Assert.True(Scene.RunUntil(() => socket.curMsg != null));
            socket.client.SendBufferSize = 2048;
            if (callback == "ReceiveCallback") socket.Receive(new Message { workSocket = socket.client, msgId = 1 });
            else for (int i = 0; i < 20; i++) socket.SendMsg(new string('a', 20000), SocketMsgType.MOVE, null);
            // Linger with a zero timeout makes Close reset the connection instead of closing it
            // normally, so the pending receive or send fails.
            peer.LingerState = new LingerOption(true, 0);
            peer.Close();
            // The error's stack trace must name the callback that was running. The list is locked
            // because OnError is raised off the test thread.
            Assert.True(Scene.RunUntil(() => { lock (errors) return errors.Any(e => e.StackTrace.Contains(callback)); }), callback);
        }
        listener.Stop();
        socket.ShutDownAndClose();
    }

    [Fact]
    public void GetNeedCountryMapsCountryAndProvince()
    {
        Scene.New();
        LoginLogicManager login = new GameObject("Login").AddComponent<LoginLogicManager>();
        // A local helper sets both fields and returns the mapped result.
        string Country(string country, string province) { login.mCountry = country; login.mProvice = province; return login.GetNeedCountry(); }
        Assert.Equal("china;beijing", Country("中国", "北京市"));
        Assert.Equal("china;shannxi", Country("中国", "陕西省"));
        Assert.Equal("china;xinjian", Country("中国", "新疆维吾尔自治区"));
        Assert.Equal("UnknownArea", Country("中国", "北京"));
        Assert.Equal("UnknownArea", Country("中国", null));
        Assert.Equal("UnknownArea", Country(string.Empty, "浙江省"));
        // Only exact province strings in the table are mapped. Other provinces, a null province or
        // an empty country give UnknownArea, and any other country is returned unchanged.
        Assert.Equal("Japan", Country("Japan", "浙江省"));
    }
}
