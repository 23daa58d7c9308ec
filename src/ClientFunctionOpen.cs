/// <summary>
/// 客户端功能开启配置
/// </summary>
public class ClientFunctionOpen
{
    private static ClientFunctionOpen instance;

    public static ClientFunctionOpen Instance
    {
        get
        {
            // Creates the instance on first access; later accesses return that same object, whose
            // Init does nothing.
            if (instance == null)
                instance = new ClientFunctionOpen();
            return instance;
        }
    }

    public void Init()
    {
    }
}
