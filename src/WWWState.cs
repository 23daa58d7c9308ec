/// <summary>
/// WWW加载状态
/// </summary>
public enum WWWState
{
    OK,
    ERROR,
}
