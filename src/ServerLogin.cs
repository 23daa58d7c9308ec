/*
 * Lazily created singleton holding a LoginCtrl field, which nothing here assigns, so it stays null
 * until other code sets it.
 */
using UnityEngine;

/// <summary>
/// 使用单例获取逻辑
/// </summary>
public class ServerLogin
{

    private static ServerLogin _instance;
    public LoginCtrl loginCtrl;
    public static ServerLogin Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ServerLogin();
            }

            return _instance;
        }
    }
}
