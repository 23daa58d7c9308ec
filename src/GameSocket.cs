/*
 * Wraps one TCP socket that sends length-prefixed frames and turns received bytes back into
 * frames, reporting every outcome through events. Connect starts an async connect. On success,
 * ConnectCallback raises OnConnected and starts a background thread that polls for buffered bytes
 * and issues a 1024-byte BeginReceive per poll, tagging each with an increasing id.
 * ReceiveCallback, under a lock, stores each chunk by id and appends consecutive chunks to
 * nowBytes in id order; ProcessMsg then cuts complete frames off the front and raises
 * OnReceiveData. A frame is a 2-byte length, a 2-byte type, a 4-byte id and a UTF-8 payload, where
 * the length counts everything after itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine.Events;

public class GameSocket
{
    /// <summary>
    /// These events fire from async socket callbacks or the receive thread, so handlers run off the
    /// thread that called Connect.
    /// </summary>
    public event EventHandler<GameSocketOnConnectEvent> OnConnected; 
    public event EventHandler<GameSocketOnDisConnectEvent> OnDisConnected;
    public event EventHandler<GameSocketOnErrorEvent> OnError;
    public event EventHandler<GameSocketOnSendEvent> OnSendData;
    public event EventHandler<GameSocketOnReceiveDataEvent> OnReceiveData;
    public event EventHandler<GameSocketOnStateChangedEvent> OnStateChanged;

    /// <summary>
    /// Replaced on every Connect; the receive thread reads this field on each pass, so after a
    /// reconnect it polls the new socket.
    /// </summary>
    public Socket client;
    /// <summary>
    /// Set once, on the first Receive call, and not reset by ClearSocketMsg; the managers'
    /// CheckTimer reads it.
    /// </summary>
    public long firstReadTime;
    public long firstWriteTime;
    private Thread receiveDataThread;
    /// <summary>
    /// Overwritten by ConnectCallback and by each poll; each receive gets its Message as async
    /// state, so callbacks do not read this field.
    /// </summary>
    public Message curMsg;
    /// <summary>
    /// Outgoing id counter, reset to 0 by Connect; only non-heartbeat sends advance it.
    /// </summary>
    private int msgId = 0;
    /// <summary>
    /// Incoming chunk counter; the first chunk gets id 1, matching nowMsgId's starting value, and
    /// ClearSocketMsg resets both together.
    /// </summary>
    private int receiveCount;
    public bool beLock;
    private long processMsgTime;

    /// <summary>
    /// Struct fields are laid out in declaration order, so SetKeepAlive's byte copy holds these
    /// four uints in this order, 16 bytes in all.
    /// </summary>
    struct TcpKeepAlive
    {
        public uint onOrOff;
        public uint keepAliveTimeOut;
        public uint keepAliveInterval;
        public uint keepAliveSendMaxCount;
    }

    /// <summary>
    /// Copied into the keep-alive struct by SetKeepAlive together with the probe interval below.
    /// </summary>
    protected uint keepAliveTimeOut = 500;
    protected uint KeepAliveInterval = 100;

    public void Connect(string ip, int port)
    {
        // Resetting here makes the first non-heartbeat frame on each connection carry id 1.
        msgId = 0;
        // Parse runs before the try, so a malformed ip throws to the caller instead of raising
        // OnError; socket creation and BeginConnect failures go to OnError as ERROR.
        IPAddress address = IPAddress.Parse(ip);
        IPEndPoint iPEndPoint = new IPEndPoint(address, port);
        try
        {
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Message msg = new Message();
            msg.workSocket = client;
            msg.handler = null;
            msg.msgId = msgId;
            //开始异步连接
            client.BeginConnect(iPEndPoint, new System.AsyncCallback(ConnectCallback), msg);
        }
        catch (System.Exception e)
        {
            CheckException(SocketMsgType.ERROR, e);
        }
    }

    //异步连接请求回调方法
    protected virtual void ConnectCallback(IAsyncResult ar)
    {
        try
        {
            // EndConnect rethrows a failed connect, so a refused connect lands in the catch,
            // raises OnError, and no receive thread starts.
            client.EndConnect(ar);
            GameTools.LogError(" 连接成功 !!!"); 
            if (OnConnected != null)
            {
                // The event's Message has type CONNECTION and the remote endpoint text as
                // receiveData; the manager's handling of that message starts heartbeats.
                OnConnected(this, new GameSocketOnConnectEvent(client.RemoteEndPoint.ToString()));
            }
            curMsg = new Message();
            curMsg.workSocket = client;
            // The receive thread starts only after the OnConnected handlers have returned.
            LaunchThread();
        }
        catch (Exception ex)
        {
            CheckException(SocketMsgType.ERROR, ex);
        }
    }

    private List<Message> msgs = new List<Message>();
    private List<ByteBuffer> buffs = new List<ByteBuffer>();

    protected void LaunchThread()
    {
        // A new thread is made only when none is alive, so there is one poller per GameSocket
        // across reconnects, and a surviving thread simply picks up the new client.
        if (receiveDataThread == null || !receiveDataThread.IsAlive)
        {
            receiveDataThread = new Thread(ThreadStart);
            // Background, so it does not keep the process alive at exit.
            receiveDataThread.IsBackground = true;
            receiveDataThread.Start();
        }
    }

    private void ThreadStart()
    {
        // Closing the socket makes Available throw ObjectDisposedException, which is the only
        // exception this loop catches and the way it normally ends.
        try
        {
            while (true)
            {
                // Available is what the OS has already buffered; while it stays positive, each 1
                // ms pass issues another BeginReceive, so several receives can be pending at once
                // and their ids restore the order.
                if (client.Available > 0)
                {
                    curMsg = new Message();
                    curMsg.workSocket = client;
                    // Pre-increment yields 1, 2, 3 and so on, so the first chunk matches
                    // nowMsgId's initial 1.
                    curMsg.msgId = ++receiveCount;
                    Receive(curMsg);
                }
                Thread.Sleep(1);
            }
        }
        catch (ObjectDisposedException)
        {
            //套接字已关闭 接收线程结束
        }
    }

    /// <summary>
    /// Serialises ReceiveCallback, so datas, nowBytes and nowMsgId are touched by one completion at
    /// a time.
    /// </summary>
    private object thisLock = new object();

     
    public void SendMsg(string data, SocketMsgType msgType,MsgResponseHandler handler)
    {
        Send(client, data,msgType,handler);
    }

    /// <summary>
    /// Only forces a garbage collection; the socket and the reassembly state are untouched
    /// (ClearSocketMsg resets those).
    /// </summary>
    public void Clear()
    {
        GC.Collect();
    }

    //发送消息
    private void Send(Socket client, string data,SocketMsgType msgType, MsgResponseHandler handler) 
    {
        Message msg = new Message();
        msg.workSocket = client;
        msg.handler = handler;
        msg.sendData = data;
        msg.msgType = msgType;

        // msgLength counts the type (2), the id (4) and the UTF-8 payload, but not the 2-byte
        // length field. Example: data "abc" gives msgLength 9 and an 11-byte frame.
        byte[] dataBytes = Encoding.UTF8.GetBytes(data);
        int msgLength = 6 + dataBytes.Length;
        // Capacity msgLength + 2 holds the whole frame exactly.
        ByteBuffer buffer = new ByteBuffer(msgLength + sizeof(short));
        // The short cast limits msgLength to 32767, so a payload above 32761 bytes does not fit
        // the length field.
        buffer.PushInt16((short)msgLength);
        buffer.PushInt16((short)msgType);
        // Heartbeats go out with id -1 and leave msgId alone, so requests stay consecutive:
        // heartbeat, request, heartbeat, request gives the requests ids 1 and 2.
        if (msgType == SocketMsgType.HEART_BEAT)
        {
            buffer.PushInt(-1);
            msg.msgId = -1;
        }
        else
        {
            msgId++;
            buffer.PushInt(msgId);
            msg.msgId = msgId;
        }
        buffer.PushByteArray(dataBytes);
        try
        {
            SocketError errcode;
            // The Message travels as async state so SendCallback can tell heartbeats apart.
            client.BeginSend(buffer.ToByteArray(), 0, buffer.ToByteArray().Length, SocketFlags.None, out errcode, new System.AsyncCallback(SendCallback), msg);
        }
        catch (System.Exception ex)
        {
            // Send failures raise OnError with the message's own type rather than ERROR.
            CheckException(msgType, ex);
        }
    }

    private void SendCallback(IAsyncResult ar)
    {
        try
        {
            Message sendMsg = (Message)ar.AsyncState;
            sendMsg.workSocket.EndSend(ar);
            if (sendMsg.msgType == SocketMsgType.HEART_BEAT)
            {
                // Counts completed HEART_BEAT sends on the main manager singleton, whichever
                // GameSocket sent them; CHATSERVER_HEART_BEAT sends are not counted.
                GameSocketManager.Instance.sendHeartCount++;
            }
        }
        catch (Exception ex)
        {
            CheckException(SocketMsgType.ERROR, ex);
        }
    }

    public void Receive(Message msg)
    {
        try
        {
            if (firstReadTime == 0)
            {
                firstReadTime = GameTools.Instance.GetCurTime();
            }

            // Reads at most Message.BufferSize (1024) bytes; longer frames arrive as several
            // chunks and are joined in ReceiveCallback.
            client.BeginReceive(msg.buffer, 0, Message.BufferSize, SocketFlags.None, new System.AsyncCallback(ReceiveCallback), msg);
        }
        catch (Exception ex)
        {
            // Failures here are only logged, not raised through OnError.
            GameTools._Log(ex.ToString());
        }
    }

    /// <summary>
    /// Returns a new array holding First then Second, leaving both inputs as they were. Example:
    /// [1,2] and [3] give [1,2,3].
    /// </summary>
    public byte[] MergerArray(byte[] First, byte[] Second)
    {
        byte[] ret = new byte[First.Length + Second.Length];
        First.CopyTo(ret, 0);
        Second.CopyTo(ret, First.Length);
        return ret;
    }

    /// <summary>
    /// Id of the next chunk that may be appended to nowBytes; chunks with higher ids wait in datas
    /// until it catches up.
    /// </summary>
    int nowMsgId = 1;
    //数据包字典
    Dictionary<int, byte[]> datas = new Dictionary<int, byte[]>();
    //当前要处理的数据包
    byte[] nowBytes = new byte[0];
    //用于临时计算的数据包
    byte[] tempBytes = new byte[0];

    /// <summary>
    /// Resets chunk ordering and receiveCount together, so the next chunk id (1) matches nowMsgId
    /// again; resetting only one would leave every later chunk parked in datas.
    /// </summary>
    public void ClearSocketMsg()
    {
        nowMsgId = 1;
        receiveCount = 0;
        datas = new Dictionary<int, byte[]>();
        nowBytes = new byte[0];
    }

    //异步接收回调方法
    private void ReceiveCallback(IAsyncResult ar)
    {
        GameSocketManager.Instance.allReceiveCount++;
        lock (thisLock)
        {
            processMsgTime = System.DateTime.Now.Millisecond;
            Message msg = (Message)ar.AsyncState;
            int byteCount;
            try
            {
                // A failed EndReceive raises OnError and returns before the chunk is stored.
                byteCount = msg.workSocket.EndReceive(ar);
            }
            catch (Exception ex)
            {
                CheckException(SocketMsgType.ERROR, ex);
                return;
            }
            // Trims the 1024-byte buffer to the bytes actually read, passing byteCount - 1 as the
            // last index.
            msg.buffer = GameTools.Instance.SplitArray(msg.buffer, 0, byteCount - 1);
            // Keyed by the id ThreadStart assigned, so chunks completing out of order still join
            // in issue order; Add throws if an id repeats.
            datas.Add(msg.msgId, msg.buffer);
            GameSocketManager.Instance.leftNeedProcessMessageCount = datas.Count;
            // A chunk that arrives before an earlier one is parked here. Example: nowMsgId is 3
            // and chunk 4 arrives first and waits; chunk 3's callback then merges 3 and 4 and
            // leaves nowMsgId at 5.
            if (msg.msgId > nowMsgId)
            {
                //丢包
                return;
            }

            while (datas.ContainsKey(nowMsgId))
            {
                try
                {
                    nowBytes = MergerArray(nowBytes, datas[nowMsgId]);
                }
                catch
                {
                    GameTools.Instance.GameDebug("error", "MergerArray Error");
                }
                datas.Remove(nowMsgId);
                GameSocketManager.Instance.leftNeedProcessMessageCount = datas.Count;
                nowMsgId++;
            }
            // ProcessMsg runs inside the lock, so OnReceiveData handlers run while other receive
            // completions wait.
            ProcessMsg();
        }
    }

    /// <summary>
    /// Consumes frames from the front of nowBytes: a buffer that is exactly one frame, a frame
    /// followed by more bytes (then recurses on the rest), or too few bytes (kept for the next
    /// chunk).
    /// </summary>
    private void ProcessMsg()
    {
        int length = 0;
        MessageState state = CheckFullMessageState(nowBytes, ref length);
        // A declared total below the 8-byte header means the bytes are dropped whole and OnError
        // fires. Example: length field 3 gives total 5 and is rejected. Passing this check means
        // the field is at least 6, so GetMsg always sets receiveData.
        if (state != MessageState.NotFull && length < 8)
        {
            nowBytes = new byte[0];
            CheckException(SocketMsgType.ERROR, new FormatException("Invalid message length: " + length));
            return;
        }
        switch (state)
        {
            case MessageState.Full:
                // GetMsg reads the header and payload from the whole buffer, which here is exactly
                // one frame.
                Message msg = GameSocketManager.Instance.GetMsg(nowBytes);
                msg.buffer = nowBytes;
                nowBytes = GameTools.Instance.SplitArray(nowBytes, length, nowBytes.Length - 1);
                // Only a message with a non-empty payload is raised and counted.
                if (OnReceiveData != null && msg.receiveData.Length > 0)
                {
                    OnReceiveData(this, new GameSocketOnReceiveDataEvent(msg));
                    GameSocketManager.Instance.allProcessCount++;
                    nowBytes = new byte[0];
                }
                break;
            case MessageState.NotFull:
                break;
            case MessageState.More:
                // The first length bytes form one frame. Example: 16 bytes whose length field is 9
                // give an 11-byte frame and 5 leftover bytes.
                byte[] temp = GameTools.Instance.SplitArray(nowBytes, 0, length - 1);
                Message nowMsg = GameSocketManager.Instance.GetMsg(temp);
                nowMsg.buffer = temp;
                nowBytes = GameTools.Instance.SplitArray(nowBytes, length, nowBytes.Length - 1);
                if (OnReceiveData != null && nowMsg.receiveData.Length > 0)
                {
                    OnReceiveData(this, new GameSocketOnReceiveDataEvent(nowMsg));
                    GameSocketManager.Instance.allProcessCount++;
                }
                // Each level removes one frame, until the remainder is a single frame or
                // incomplete.
                ProcessMsg();
                break;
        }
    }

    //检查当前接收到的消息(用于解决粘包)
    private void CheckCurrentReceiveMessage(Message msg, int byteCount)
    {
        try
        {
            tempBytes = MergerArray(tempBytes, GameTools.Instance.SplitArray(msg.buffer, 0, byteCount - 1));
            int length = 0;

            MessageState state = CheckFullMessageState(tempBytes, ref length);
            if (state != MessageState.NotFull && length < 8)
            {
                tempBytes = new byte[0];
                throw new FormatException("Invalid message length: " + length);
            }
            switch (state)
            {
                case MessageState.Full:
                    Message fullMsg = GameSocketManager.Instance.GetMsg(tempBytes);
                    fullMsg.buffer = tempBytes;
                    tempBytes = new byte[0];
                    if (OnReceiveData != null && fullMsg.receiveData.Length > 0)
                    {
                        OnReceiveData(this, new GameSocketOnReceiveDataEvent(fullMsg));
                    }
                    curMsg = new Message();
                    curMsg.workSocket = client;
                    break;
                case MessageState.NotFull:
                    break;
                case MessageState.More:
                    int partLength = GetMessageLength(tempBytes);
                    byte[] leftBytes = GameTools.Instance.SplitArray(tempBytes, partLength, tempBytes.Length - 1);
                    tempBytes = GameTools.Instance.SplitArray(tempBytes, 0, partLength - 1);
                    Message nowMsg = GameSocketManager.Instance.GetMsg(tempBytes);
                    nowMsg.buffer = tempBytes;
                    tempBytes = new byte[0];

                    if (OnReceiveData != null && nowMsg.receiveData.Length > 0)
                    {
                        OnReceiveData(this, new GameSocketOnReceiveDataEvent(nowMsg));
                    }
                    curMsg = new Message();
                    curMsg.workSocket = client;
                    msg.buffer = leftBytes;
                    CheckCurrentReceiveMessage(msg, msg.buffer.Length);
                    break;
            }

            beLock = false;
            if (byteCount <= 0)
            {
                //超时
                CheckException(SocketMsgType.ERROR, new System.TimeoutException());
            }
        }
        catch (Exception ex)
        {
            CheckException(SocketMsgType.ERROR, ex);
        }
    }

    private void CreateNewMessage(byte[] bytes)
    {
        

    }

    private int GetMessageLength(byte[] bytes)
    {
        if (bytes.Length >= 2)
        {
            byte[] messageLength = GameTools.Instance.SplitArray(bytes, 0, 1);
            ByteBuffer buffer = new ByteBuffer(sizeof(short));
            buffer.PushByteArray(messageLength);
            int length = buffer.PopInt16();
            return length + 2;
        }
        return 0;
    }

    //检查消息完整性
    private MessageState CheckFullMessageState(byte[] bytes, ref int _length)
    {
        // Reads the first two bytes as the length field and sets _length to that plus 2, the full
        // frame size. The result is Full when that equals the buffer length, More when the buffer
        // is longer, and NotFull when shorter. Example: field 9 with 11 bytes is Full, with 16 is
        // More, with 7 is NotFull.
        if (bytes.Length >= 2)
        {
            byte[] messageLength = GameTools.Instance.SplitArray(bytes, 0, 1);
            ByteBuffer buffer = new ByteBuffer(sizeof(short));
            buffer.PushByteArray(messageLength);
            int length = buffer.PopInt16();
            // With fewer than 2 bytes _length is left as passed in, which callers set to 0.
            _length = length + 2;
            if (length + 2 == bytes.Length)
            {
                return MessageState.Full;
            }
            else if (length + 2 < bytes.Length)
            {
                return MessageState.More;
            }
        }
        else
        {
            //消息没有读完
            return MessageState.NotFull;
        }
        return MessageState.NotFull;
    }

    //关闭socket
    public void ShutDownAndClose()
    {
        try
        {
            // Closing makes the receive thread's next Available read throw
            // ObjectDisposedException, ending that thread.
            client.Shutdown(SocketShutdown.Both);
            client.Close();
            if (OnDisConnected != null)
            {
                // Fires only when both calls succeed; if Shutdown throws, for example on a socket
                // that never connected, the catch closes the socket and raises OnError instead.
                OnDisConnected(this, new GameSocketOnDisConnectEvent());
            }
        }
        catch (Exception ex)
        {
            // client is null only when Connect was never called.
            if (client != null)
            {
                client.Close();
            }
            CheckException(SocketMsgType.ERROR, ex);
        }
    }

    //设置KeepAlive
    public void SetKeepAlive()
    {
        try
        {
            // The struct is copied to unmanaged memory and back into a byte array because
            // IOControl takes the option as raw bytes; the fourth field stays 0.
            TcpKeepAlive kainfo = new TcpKeepAlive();
            kainfo.onOrOff = 1;
            kainfo.keepAliveTimeOut = keepAliveTimeOut;
            kainfo.keepAliveInterval = KeepAliveInterval;        //探测时间间隔100ms 
            IntPtr ptr_struct = Marshal.AllocHGlobal(Marshal.SizeOf(kainfo));
            Marshal.StructureToPtr(kainfo, ptr_struct, true);
            byte[] in_bytes = new byte[Marshal.SizeOf(kainfo)];
            Marshal.Copy(ptr_struct, in_bytes, 0, in_bytes.Length);
            Marshal.FreeHGlobal(ptr_struct);
            // A 4-byte output buffer for IOControl.
            byte[] outBytes = BitConverter.GetBytes(0);
            client.IOControl(IOControlCode.KeepAliveValues, in_bytes, outBytes);
        }
        catch (Exception ex)
        {
            // Reported as KEEPALIVE, so listeners can tell these failures apart from connection
            // errors.
            CheckException(SocketMsgType.KEEPALIVE, ex);
        }
    }

    /// <summary>
    /// Every failure ends here as a GameSocketOnErrorEvent carrying type, exception and its text;
    /// with no OnError subscriber the error is dropped.
    /// </summary>
    protected void CheckException(SocketMsgType type, Exception e)
    {
        if (OnError != null)
        {
            OnError(this, new GameSocketOnErrorEvent(type, e));
        }
    }

}

/// <summary>
/// Carrier for frames in both directions and for the connect, disconnect and error notifications
/// built below.
/// </summary>
public class Message
{
    public Socket workSocket;
    /// <summary>
    /// Size of each receive read; frames longer than this span several chunks.
    /// </summary>
    public const int BufferSize = 1024;
    /// <summary>
    /// Starts as 1024 bytes, so a Message built without received data still has buffer.Length &gt;=
    /// 8 and passes the manager's length check.
    /// </summary>
    public byte[] buffer = new byte[BufferSize];
    public string receiveData = string.Empty;

    public SocketMsgType msgType;
    public MsgResponseHandler handler;

    public string sendData;
    public int msgLength;
    /// <summary>
    /// Stays -1 until set; heartbeats also carry -1 on the wire.
    /// </summary>
    public int msgId = -1;

    public System.Exception exception;

    public Message()
    {
        
    }

    public override string ToString()
    {
        return "type:" + msgType + " msgId:" + msgId + " length:" + msgLength + "  content:" + receiveData;
    }

}

/// <summary>
/// receiveData holds the remote endpoint text, and the default 1024-byte buffer lets the manager's
/// CheckReceiveMsg accept this message.
/// </summary>
public class GameSocketOnConnectEvent : EventArgs
{
    public Message msg;
    public GameSocketOnConnectEvent(string serverAddress)
    {
        msg = new Message();
        msg.msgType = SocketMsgType.CONNECTION;
        msg.receiveData = serverAddress;
    }
}
public class GameSocketOnDisConnectEvent : EventArgs
{
    public Message msg;
    public GameSocketOnDisConnectEvent()
    {
        msg = new Message();
        msg.msgType = SocketMsgType.DISCONNECTED;
        msg.receiveData = "Success Disconnect";
    }
}
/// <summary>
/// e.Message becomes receiveData, so an exception with empty text is skipped by the manager's
/// non-empty check.
/// </summary>
public class GameSocketOnErrorEvent : EventArgs
{
    public Message msg;
    public GameSocketOnErrorEvent(SocketMsgType type, Exception e)
    {
        msg = new Message();
        msg.msgType = type;
        msg.exception = e;
        msg.receiveData = e.Message;
    }
}

public class GameSocketOnSendEvent : EventArgs
{
    public Message msg;
    public GameSocketOnSendEvent(Message msg)
    {
        this.msg = msg;
    }
}
public class GameSocketOnReceiveDataEvent : EventArgs
{
    public Message msg;
    public GameSocketOnReceiveDataEvent(Message msg)
    {
        this.msg = msg;
    }
}
public class GameSocketOnStateChangedEvent : EventArgs
{
    public GameSocketOnStateChangedEvent()
    {

    }
}
