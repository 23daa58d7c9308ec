/// <summary>
/// 热更代码的线程回调
/// </summary>
public delegate void ThreadHandler();
