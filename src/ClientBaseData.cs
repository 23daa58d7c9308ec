/// <summary>
/// 客户端配置数据 由InitData.LoadConfigData逐个初始化
/// </summary>
public class ClientBaseData
{
    public virtual void InitConfigData()
    {
    }
}
