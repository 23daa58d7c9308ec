/// <summary>
/// 网络返回的错误类型
/// </summary>
public enum GameErrorType
{
    None,
}
