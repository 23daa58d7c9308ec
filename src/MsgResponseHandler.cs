/// <summary>
/// 发送消息时附带的应答回调
/// </summary>
public delegate void MsgResponseHandler(Message msg);
