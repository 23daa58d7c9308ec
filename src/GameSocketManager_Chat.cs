/*
 * A second manager of the same design, for a chat server connection. It has its own singleton kept
 * across scene loads, a GameSocket_Chat socket, chat-specific heartbeat, disconnect and time
 * types, and a 3-second heartbeat. clientSocket, getMsgCallBack and sendHeartInterval are
 * redeclared with new, so every member that must see the chat versions is overridden or redeclared
 * here; inherited code using those names still sees the base fields. Frames from the chat socket
 * are still parsed and counted through GameSocketManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

using Debuger;

public class GameSocketManager_Chat : GameSocketManager
{
    public new event GetMsgCallBack getMsgCallBack;
    private static GameSocketManager_Chat _ins = null;
    public static GameSocketManager_Chat Instance
    {
        get
        {
            if (_ins == null)
            {
                GameObject ob = new GameObject("GameSocketManager_Chat");
                _ins = ob.AddComponent<GameSocketManager_Chat>();
                // Unlike the base singleton, this object survives scene loads.
                DontDestroyOnLoad(ob);
            }
            return _ins;
        }
    }

    /// <summary>
    /// Hides the base field; Init assigns only this one.
    /// </summary>
    public new GameSocket_Chat clientSocket;
    //每隔一段时间向服务器发送心跳包
    new protected const int sendHeartInterval = 3000;

    void Awake()
    {
        // Unlike the base Awake, this neither launches GameThread nor sets path.
        isSocketConnected = false;
        Init();
    }

    public override void Init()
    {
        clientSocket = new GameSocket_Chat();
        clientSocket.OnConnected += new EventHandler<GameSocketOnConnectEvent>(HandleOnConnected);
        clientSocket.OnDisConnected += new EventHandler<GameSocketOnDisConnectEvent>(HandleOnDisConnected);
        clientSocket.OnSendData += new EventHandler<GameSocketOnSendEvent>(HandleOnSendData);
        clientSocket.OnReceiveData += new EventHandler<GameSocketOnReceiveDataEvent>(HandleOnReceiveData);
        clientSocket.OnError += new EventHandler<GameSocketOnErrorEvent>(HandleOnError);
    }

    protected override void AddReceiveMsg(Message msg)
    {
        arg1++;
        receiveMsgList.Add(msg);
        // Ping is measured on CHATSERVER_HEART_BEAT replies here instead of HEART_BEAT.
        if (msg.msgType == SocketMsgType.CHATSERVER_HEART_BEAT)
        {
            receiveTime = GameThread.Instance.CurTime;
            pingTime = receiveTime - sendTime;
            tempAddTime = 0;
        }

    }

    /// <summary>
    /// 连接服务器
    /// </summary>
    public override void Connect()
    {
        if (clientSocket != null)
        {
            Deb.LogError(" 新的 开始Connect [聊天服] URL:" + AddressManager.ins.ChatSysURL + " , Port:" + AddressManager.ins.ChatSysPort);
            // ChatSysPort is text; int.Parse throws FormatException on a non-numeric port before
            // any socket call.
            clientSocket.Connect(AddressManager.ins.ChatSysURL, int.Parse(AddressManager.ins.ChatSysPort));
        }
        else
        {
            Debuger.Deb.LogError("聊天服套接字为空");
        }
    }

    /// <summary>
    /// 请求断开连接
    /// </summary>
    public override void RequestDisConnect(MsgResponseHandler handler)
    {
        // Uses the handler overload, which has no MsgStop check, so the request goes out even
        // while requests are blocked.
        SendMsg(string.Empty, SocketMsgType.CHATSERVER_DISCONNECTED_CHAT, handler);
    }

    public override void SendMsg(string data, SocketMsgType msgType)
    {
        //睡眠屏蔽数据请求。但是心跳、大厅接口、登录接口可通过
        if (InitData.Instance.MsgStop && msgType != SocketMsgType.CHATSERVER_HEART_BEAT)
        {
            return;
        }
        clientSocket.SendMsg(data, msgType, null);
    }

    /// <summary>
    /// Declared new, so a call through a GameSocketManager reference runs the base method with the
    /// base clientSocket.
    /// </summary>
    virtual new public void SendMsg(string data, SocketMsgType msgType, MsgResponseHandler handler)
    {
        clientSocket.SendMsg(data, msgType, handler);
    }

    public override void ShutDownAndClose()
    {
        clientSocket.ShutDownAndClose();
    }

    protected override void SendHeartMsg()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("msg", "aa");
        string message = JsonUtil.SerializeObject(dic);
        // Sent on the chat socket with the chat heartbeat type, so GameSocket.SendCallback does
        // not count it.
        clientSocket.SendMsg(message, SocketMsgType.CHATSERVER_HEART_BEAT, null);
        heartDelay = System.DateTime.Now.Millisecond;
    }

    //立即心跳
    override public void SendSpecHeartMsg()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("msg", "Ready Reconnect");
        string message = JsonUtil.SerializeObject(dic);
        clientSocket.SendMsg(message, SocketMsgType.CHATSERVER_HEART_BEAT, null);
        heartDelay = System.DateTime.Now.Millisecond;
    }

    override protected void SendHeartThread()
    {
        while (heartThread != null)
        {
            if (isSocketConnected)
            {
                SendHeartMsg();
            }

            sendTime = GameThread.Instance.CurTime;
            tempAddTime++;
            // Resolves to this class's 3000 ms constant.
            Thread.Sleep(sendHeartInterval);
        }
    }

    protected override void LaunchHeartThread()
    {
        base.LaunchHeartThread();
    }

    protected override void CheckReceiveMsg(Message msg)
    {

        if (msg != null && msg.receiveData != null && msg.receiveData.Length > 0)
        {

            arg4++;
            byte[] receiveMsgByte = msg.buffer;

            if (receiveMsgByte.Length >= 8)
            {
                if (msg.receiveData.Length >= 11 && msg.receiveData.Length <= 12 && msg.receiveData.Contains("error"))
                {

                    //不为空。可能是错误码
                    Dictionary<string, int> erroDic = JsonUtil.DeserializeObject<Dictionary<string, int>>(msg.receiveData);
                    if (erroDic.ContainsKey("error"))
                    {

                        switch (erroDic["error"])
                        {
                            case -6:
                            case -5:
                            case -4:
                            case -2:
                            case -1:
                                return;
                            case -3:
                                return;
                        }
                    }
                }

                // Same dispatch as the base; CONNECTION and ERROR keep the shared types because
                // GameSocket raises those for every socket.
                MonoManager.Ins.CallMethod(new object[] { msg.receiveData, "MsgCallBack_" + ((int)msg.msgType).ToString() });

                switch (msg.msgType)
                {
                    case SocketMsgType.CONNECTION:
                        LaunchHeartThread();
                        Deb.Log("[聊天服] 启动心跳线程");
                        break;
                    case SocketMsgType.CHATSERVER_TIME:
                        CheckTimer(msg.receiveData);
                        break;
                    case SocketMsgType.CHATSERVER_HEART_BEAT:
                        ReceiveHeartMsg(msg.receiveData);
                        heart = true;
                        receiveHeartCount++;
                        break;
                    case SocketMsgType.CHATSERVER_DISCONNECTED_CHAT:
                        Deb.LogError("[聊天服] ShutDownAndClose");
                        ShutDownAndClose();
                        break;
                    case SocketMsgType.ERROR:
                        isSocketConnected = false;
                        Deb.Log("[聊天服] 断开连接");
                        break;

                    // MOVE messages stop here without reaching getMsgCallBack.
                    case SocketMsgType.MOVE:
                        break;
                    default:
                        if (getMsgCallBack != null)
                        {
                            // Raises this class's event; handlers added to the base event are not
                            // called.
                            getMsgCallBack(msg);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same calculation as the base, but reading the times from the chat socket, which the base
    /// version cannot reach.
    /// </summary>
    protected override void CheckTimer(string res)
    {
        if (res == null) return;
        TimerChecker checker = JsonUtil.DeserializeObject<TimerChecker>(res);
        if (checker.getCount() <= 0)
        {
            checker.setCount(1);
            checker.setReadClient(clientSocket.firstReadTime);
        }
        else
        {
            checker.setCount(2);
            long readServer = checker.getReadServer();
            long writeClient = clientSocket.firstWriteTime;
            long readClient = clientSocket.firstReadTime;
            long writeServer = checker.getWriteServer();

            long timerIntervalP = ((readServer - writeClient) + (readClient - writeServer)) / 2;
            long timerIntervalN = ((readServer - writeClient + writeServer - readClient) / 2);
        }
    }
}
