/// <summary>
/// 游戏启动流程的状态 InitData.Update逐帧推进
/// </summary>
public enum GameState
{
    /// <summary>
    /// As the first member, None is 0, the enum's default value.
    /// </summary>
    None,
    GetSecretVal,
    GetSecurityDll,
    SecurityDll,
    CheckServerFileMd5,
    CheckMainDll,
    GetMainDll,
    CheckConfig,
    /// <summary>
    /// ProduAndConsManager sets this after it unpacks the base config.
    /// </summary>
    ProcessConfig,
    InitMainDll,
    LoadSDK,
    ConnectGame,
    LoginGame,
}
