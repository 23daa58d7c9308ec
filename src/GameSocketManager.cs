/*
 * Unity component that owns one GameSocket, queues its background-thread events and drains the
 * queue on the main thread. Socket handlers call AddReceiveMsg. Update hands each queued Message
 * to CheckReceiveMsg and then clears the list. CheckReceiveMsg drops short error replies, passes
 * the payload to MonoManager under a name built from the type, then acts on the type. A CONNECTION
 * message starts a heartbeat thread that sends once a second while connected, and heartbeat
 * replies update pingTime; GameSocket itself calls back into Instance to parse frames with GetMsg
 * and to bump counters.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using UnityEngine;

public class GameSocketManager : MonoBehaviour
{
     
    public delegate void GetMsgCallBack(Message msg);
    public event GetMsgCallBack getMsgCallBack; 
    private static GameSocketManager _ins = null;
    /// <summary>
    /// Created lazily on a new GameObject the first time it is read; AddComponent runs Awake at
    /// once, so clientSocket exists by the time Instance returns.
    /// </summary>
    public static GameSocketManager Instance
    {
        get
        {
            if (_ins == null)
            {
                GameObject go = new GameObject("ClientSocketManager");
                _ins = go.AddComponent<GameSocketManager>();
            }
            return _ins;
        }
    }
    public GameSocket clientSocket;
	//每隔一段时间向服务器发送心跳包
	protected const int sendHeartInterval = 1000;
	protected Thread heartThread;
    /// <summary>
    /// Filled by socket-thread handlers through AddReceiveMsg and emptied by Update each frame.
    /// </summary>
    public List<Message> receiveMsgList = new List<Message>();
    public List<Message> sendMsgList = new List<Message>();
    private Dictionary<int, Message> sendMsgDic = new Dictionary<int, Message>();

    public string path = string.Empty;// 自己可以定义任何路径

    public bool IsSocketConnected
    {
        get
        {
            return isSocketConnected;
        }
    }

	/// <summary>
	/// Set in HandleOnConnected and cleared on disconnect, on disable and by ERROR messages; the
	/// heartbeat thread sends only while it is true.
	/// </summary>
	protected bool isSocketConnected = false;//是否成功连接服务器

    /// <summary>
    /// sendHeartCount is raised by GameSocket.SendCallback for HEART_BEAT sends, receiveHeartCount
    /// by CheckReceiveMsg.
    /// </summary>
    public int sendHeartCount = 0;
    public int receiveHeartCount = 0;

    public int sendMoveCount = 0;
    public int receiveMoveCount = 0;

    public int sendAttackCount = 0;
    public int receiveAttackCount = 0;

    /// <summary>
    /// Receive completions, raised frames, and chunks parked in GameSocket's reorder dictionary, in
    /// that order.
    /// </summary>
    public int allReceiveCount = 0;
    public int allProcessCount = 0;
    public int leftNeedProcessMessageCount = 0;

	void Awake()
	{
        GameThread.Instance.LaunchThread();
        isSocketConnected = false;
		Init();

        path = Application.dataPath;
	}

	void Start()
	{

	}
     
    public int arg2=0;

	virtual public void Init()
	{
		clientSocket = new GameSocket();
		clientSocket.OnConnected+= new EventHandler<GameSocketOnConnectEvent>(HandleOnConnected);
		clientSocket.OnDisConnected += new EventHandler<GameSocketOnDisConnectEvent>(HandleOnDisConnected);
		clientSocket.OnSendData += new EventHandler<GameSocketOnSendEvent>(HandleOnSendData);
		clientSocket.OnReceiveData += new EventHandler<GameSocketOnReceiveDataEvent>(HandleOnReceiveData);
		clientSocket.OnError += new EventHandler<GameSocketOnErrorEvent>(HandleOnError);
	}

    public bool heart = true;
    public int arg3=0;
    public int arg1=0;

	//处理收到的服务器返回的消息
	void Update()
	{
        // The count is re-read on each pass, and the whole list is cleared after the loop.
        for (int i = 0; i < receiveMsgList.Count; i++)
        {
            Message msg = receiveMsgList[i];
            // arg2 and arg3 bracket each CheckReceiveMsg call, so they differ only when a call
            // throws.
            arg2++;
            CheckReceiveMsg(msg);
            arg3++;
        }
        receiveMsgList.Clear();
	}
     
	void OnDisable()
	{
		isSocketConnected = false;
        Debug.Log("断开连接");
	}

    void OnDestroy()
    {
        // Nulling heartThread is the stop signal: SendHeartThread checks it each loop and exits
        // after its current sleep.
        heartThread = null;
    }

    public float sendTime;
    public float tempAddTime = 0;
    public float receiveTime;
    public float pingTime = 0;
    virtual protected void AddReceiveMsg(Message msg)
    {
        arg1++;
        receiveMsgList.Add(msg);
        // For a heartbeat reply, pingTime is the time since the heartbeat loop last stored
        // sendTime, and tempAddTime, which that loop increments each tick, returns to 0. Example:
        // sendTime 10.0 and a reply at 10.08 give pingTime 0.08.
        if (msg.msgType == SocketMsgType.HEART_BEAT)
        {
            receiveTime = GameThread.Instance.CurTime;
            pingTime = receiveTime - sendTime;
            tempAddTime = 0;
        }
    }

    private void AddSendMsg(Message msg)
    {
        // Keeps the first message per id; a later one with the same id is ignored.
        if (!sendMsgDic.ContainsKey(msg.msgId))
        {
            sendMsgDic.Add(msg.msgId, msg);
        }
    }

	/// <summary>
	/// 连接服务器
	/// </summary>
    virtual public void Connect()
    {
        if (clientSocket != null)
        {
            Debug.LogError("套接字不为空:" + AddressManager.ins.ServerAddress + " , Port:" + AddressManager.ins.ServerPort);
            // The outcome arrives later through HandleOnConnected or HandleOnError.
            clientSocket.Connect(AddressManager.ins.ServerAddress, AddressManager.ins.ServerPort);
        }    
        else
        {
            Debug.LogError("套接字为空");
        }
    }


    void Reconnect()
    {
        if (Application.isPlaying) 
        {
            Connect();
        }
    }
	/// <summary>
	/// 请求断开连接
	/// </summary>
    virtual public void RequestDisConnect(MsgResponseHandler handler)
    {
        // Goes through the handler overload, which has no MsgStop check, so the request is sent
        // even while other requests are blocked.
        SendMsg(string.Empty, SocketMsgType.DISCONNECTED, handler);
    }

    virtual public void ShutDownAndClose()
    {
        clientSocket.ShutDownAndClose();
    }

    /// <summary>
    /// Only this overload honours MsgStop; calls that pass a handler skip it.
    /// </summary>
    virtual public void SendMsg(string data, SocketMsgType msgType)
    {
        //睡眠屏蔽数据请求。但是心跳、大厅接口、登录接口可通过
        if (InitData.Instance.MsgStop && msgType != SocketMsgType.HEART_BEAT)
        {
            return;
        }
        clientSocket.SendMsg(data, msgType, null);
    }

    virtual public void SendMsg(string data, SocketMsgType msgType, MsgResponseHandler handler)
    {
        clientSocket.SendMsg(data, msgType, handler);
    }

    protected void HandleOnConnected(object sender, GameSocketOnConnectEvent e)
    {
        isSocketConnected = true;
        // Clearing before queueing drops anything left from an earlier connection, so the
        // CONNECTION message comes first.
        sendMsgDic.Clear();
        receiveMsgList.Clear();
        AddReceiveMsg(e.msg);
    }

    protected void HandleOnDisConnected(object sender, GameSocketOnDisConnectEvent e)
    {
        isSocketConnected = false;
        Debug.Log("断开连接");
    }

    protected void HandleOnSendData(object sender, GameSocketOnSendEvent e)
    {
        AddSendMsg(e.msg);
    }

    protected void HandleOnReceiveData(object sender, GameSocketOnReceiveDataEvent e)
    {
        AddReceiveMsg(e.msg);
    }

    protected void HandleOnError(object sender, GameSocketOnErrorEvent e)
    {
        // Errors are queued like data; a send failure keeps the request's type, so it reaches that
        // type's case or getMsgCallBack rather than the ERROR case.
        AddReceiveMsg(e.msg);
    }

    protected void HandleConfirm()
    {
        Reconnect();
    }
	//每隔一段时间向服务器发送心跳包
	protected virtual void LaunchHeartThread()
	{
        // Both times start equal, so the first pingTime is measured from this moment.
        sendTime = receiveTime = GameThread.Instance.CurTime;
        // Only the first CONNECTION starts the thread; later connections reuse it because
        // heartThread stays set.
        if (heartThread == null)
        {
            heartThread = new Thread(SendHeartThread);
            heartThread.IsBackground = true;
            heartThread.Start();
        }
	}

    protected virtual void SendHeartThread()
    {
        while (heartThread != null)
        {
            if (isSocketConnected)
            {
                SendHeartMsg();
            }

            sendTime = GameThread.Instance.CurTime;
            tempAddTime++;
            Thread.Sleep(sendHeartInterval);
        }
    }

    protected virtual void SendHeartMsg()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("msg", "aa");
        string message = JsonUtil.SerializeObject(dic);
        clientSocket.SendMsg(message, SocketMsgType.HEART_BEAT, null);
        heartDelay = System.DateTime.Now.Millisecond;
    }

    //立即心跳
    virtual public void SendSpecHeartMsg()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("msg", "Ready Reconnect");
        string message = JsonUtil.SerializeObject(dic);
        clientSocket.SendMsg(message, SocketMsgType.HEART_BEAT, null);
        heartDelay = System.DateTime.Now.Millisecond;
    }

	protected void ReceiveHeartMsg (string content)
    {
    }

	protected virtual void CheckReceiveMsg(Message msg)
	{
        
		if (msg != null && msg.receiveData != null && msg.receiveData.Length > 0)
		{
            arg4++;
            byte[] receiveMsgByte = msg.buffer;

            // buffer is the raw frame for received data and the default 1024 bytes for connect and
            // error notifications, so both pass.
            if (receiveMsgByte.Length >= 8)
			{	 
                // A payload of 11 or 12 characters containing "error" is read as a map of ints.
                // Example: {"error":-3} has 12 characters, and codes -1 to -6 end processing here
                // before any callback; other codes continue.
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
                // The method name is "MsgCallBack_" plus the numeric type, e.g. type 5 gives
                // "MsgCallBack_5"; this runs for every type before the switch.
                MonoManager.Ins.CallMethod(new object[] { msg.receiveData, "MsgCallBack_" + ((int)msg.msgType).ToString() });


                switch (msg.msgType)
                {
                    case SocketMsgType.CONNECTION:
                        LaunchHeartThread();
                        Debug.Log("开始心跳");
                        break;
                    case SocketMsgType.TIME:
                        CheckTimer(msg.receiveData);
                        break;
                    case SocketMsgType.HEART_BEAT:
                        ReceiveHeartMsg(msg.receiveData);
                        heart = true;
                        receiveHeartCount++;
                        break;
                    case SocketMsgType.DISCONNECTED:
                        UnityEngine.Debug.LogError("ShutDownAndClose");
                        // Closing raises OnDisConnected and ends the receive thread.
                        ShutDownAndClose();
                        break;
                    case SocketMsgType.ERROR:
                        // Pauses heartbeat sends; the socket itself stays open.
                        isSocketConnected = false;
                        Debug.Log("断开连接");
                        
                        break;
					default:
                        if (getMsgCallBack != null)
                        {
                            getMsgCallBack(msg);
                        }
                        break;
                }
            }
		}
	}

	//解析消息包
	public Message GetMsg(byte[] bytes)
	{
        // Reads the 8-byte header (length, type, id) and decodes bytes 8 to the end as UTF-8.
        // Example: an 11-byte frame with length 9 yields a 3-byte payload; a length of 0 or less
        // leaves receiveData null.
        Message msg = new Message();
		ByteBuffer buffer = new ByteBuffer(bytes.Length);
		buffer.PushByteArray (bytes);
        msg.msgLength = buffer.PopInt16();
        msg.msgType = (SocketMsgType)buffer.PopInt16();
        msg.msgId = buffer.PopInt();
		if(msg.msgLength > 0)
		{
			byte[] buffBytes = GameTools.Instance.SplitArray (bytes, 8, buffer.Length - 1);
            msg.receiveData = Encoding.UTF8.GetString (buffBytes);
		}
        else
        {
            msg.receiveData = null;
        }
		return msg;
	}

	protected virtual void CheckTimer(string res)
	{
		if(res == null) return;
		TimerChecker checker = JsonUtil.DeserializeObject<TimerChecker>(res);
		// A count of 0 or less marks a first exchange: count becomes 1 and the client read time is
		// filled in.
		if (checker.getCount() <= 0) {
			checker.setCount(1);
			checker.setReadClient(clientSocket.firstReadTime);
		} else {
            checker.setCount(2);
            long readServer = checker.getReadServer();
            long writeClient = clientSocket.firstWriteTime;
            long readClient = clientSocket.firstReadTime;
            long writeServer = checker.getWriteServer();
            // Example: readServer 160, writeClient 100, writeServer 170, readClient 130 give P =
            // (60 - 40) / 2 = 10, half the round trip less the server's hold time, and N = (60 +
            // 40) / 2 = 50, the server clock's offset.
            long timerIntervalP = ((readServer - writeClient) + (readClient - writeServer)) / 2;
            long timerIntervalN = ((readServer - writeClient + writeServer - readClient) / 2);
		}
	}
    public int arg4 = 0;
    protected long heartDelay;
}
