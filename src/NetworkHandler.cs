/// <summary>
/// 热更代码的网络回调
/// </summary>
public delegate void NetworkHandler();
