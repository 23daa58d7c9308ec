/*
 * GameSocket variant whose connect callback raises its own new OnConnected. The chat manager
 * subscribes through a GameSocket_Chat reference, so it gets this event, and the base event is not
 * raised for this socket.
 */
using UnityEngine;
using System.Net.Sockets;
using System;

using Debuger;

public class GameSocket_Chat : GameSocket {

    public new event EventHandler<GameSocketOnConnectEvent> OnConnected; 

    //异步连接请求回调方法
    protected override void ConnectCallback(IAsyncResult ar)
    {
        try
        {
            client.EndConnect(ar);
            GameTools.LogError(" [聊天服] 套接字连接成功 !!!"); 
            if (OnConnected != null)
            {
                OnConnected(this, new GameSocketOnConnectEvent(client.RemoteEndPoint.ToString()));
            }
            curMsg = new Message();
            curMsg.workSocket = client;
            LaunchThread();
               
        }
        catch (Exception ex)
        {
            CheckException(SocketMsgType.ERROR, ex);
        }
    }
}
