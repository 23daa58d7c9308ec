/// <summary>
/// 收到的数据相对一帧的完整性
/// </summary>
public enum MessageState
{
    Full,//正好一帧
    NotFull,//不足一帧
    More,//多于一帧
}
