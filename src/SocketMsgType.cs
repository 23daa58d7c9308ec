/// <summary>
/// 消息类型 帧头里的Int16类型码，游戏服与聊天服共用
/// </summary>
public enum SocketMsgType : short
{
    ERROR = -1,
    CONNECTION = 0,
    DISCONNECTED = 1,
    HEART_BEAT = 2,
    TIME = 3,
    KEEPALIVE = 4,
    LOGIN = 5,
    MOVE = 6,
    /// <summary>
    /// Chat-server codes begin at 101, apart from the game-server codes 0 to 6, in the same Int16
    /// field.
    /// </summary>
    CHATSERVER_HEART_BEAT = 101,
    CHATSERVER_TIME = 102,
    CHATSERVER_DISCONNECTED_CHAT = 103,
}
