/// <summary>
/// 客户端基础配置
/// </summary>
public class ClientBaseConfig
{
    private static ClientBaseConfig instance;

    public static ClientBaseConfig Instance
    {
        get
        {
            // Creates the single instance on first access and returns that same object afterwards.
            if (instance == null)
                instance = new ClientBaseConfig();
            return instance;
        }
    }

    public void Init()
    {
    }
}
