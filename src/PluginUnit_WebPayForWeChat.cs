/*
 * Persistent MonoBehaviour bridging an Android web view plugin. Init on Android passes this
 * object's name and the callback InstanceEnd to the Java class. InstanceEnd fetches the Java
 * instance, and CallStartWebView then opens a URL through it. Init has no iOS branch, and Start
 * and Update are empty.
 */
using Assets.Scripts.GameLogic.LevelGame.CommonDataModel;
using UnityEngine;

public class PluginUnit_WebPayForWeChat : MonoBehaviour
{
    AndroidJavaClass pluginClass;
    AndroidJavaObject pluginObj;

    private static AndroidJavaObject actvityJo;
    private static PluginUnit_WebPayForWeChat ir;
    private string eventReciviceObjName = string.Empty;

    private PluginUnit_WebPayForWeChat() { }


    public static AndroidJavaObject AppContext
    {
        get
        {
            if (actvityJo == null)
            {
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                actvityJo = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return actvityJo;
        }
    }

    /// <summary>
    /// 获取实体
    /// </summary>
    /// <returns></returns>
    public static PluginUnit_WebPayForWeChat IR()
    {

        // Returns the cached instance, else one found in the scene, else a new persistent
        // GameObject.
        if (ir == null)
        {
            ir = FindObjectOfType<PluginUnit_WebPayForWeChat>();
            if (ir == null)
            {
                ir = new GameObject("PluginUnit_WebPayForWeChat").AddComponent<PluginUnit_WebPayForWeChat>();
                GameObject.DontDestroyOnLoad(ir.gameObject);
            }
        }

        return ir;
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="osType">操作系统 1 = Android,2 = IOS</param>
    public void Init(int osType)
    {
        // Other OS values do nothing at all here.
        if (osType == (int)OsType.Android)
        {
            eventReciviceObjName = gameObject.name;


            pluginClass = new AndroidJavaClass("com.zalvato.velrivex.WebViewMainActivity");

            if (pluginClass == null)
            {
                Debug.LogError("class==null");
            }
            else
            {
                Debug.LogError("class!=null");
            }



            pluginClass.CallStatic("Init", AppContext, eventReciviceObjName, "InstanceEnd");
        }
    }

    /// <summary>
    /// 安卓用 Init回调函数
    /// </summary>
    public void InstanceEnd(string msg)
    {
        Debug.LogError("[PluginUnit_WebView] Init finish");
        try
        {
            // This class asks for "GetInstance" with a capital G, unlike the "getInstance" of the
            // other units, and Java method lookup is case-sensitive.
            pluginObj = pluginClass.CallStatic<AndroidJavaObject>("GetInstance");
            if (pluginObj != null)
            {
                Debug.LogError("[PluginUnit_WebView] pluginObj!=null");
            }
            else
            {
                Debug.LogError("[PluginUnit_WebView] pluginObj==null");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[PluginUnit_WebView] InstanceEnd Exception:" + ex.ToString());
        }
    }

    /// <summary>
    /// 开启游戏内置浏览器功能
    /// </summary>
    /// <param name="url">需要打开的地址</param>
    public void CallStartWebView(string url)
    {
        // Needs pluginObj from InstanceEnd; before that it throws NullReferenceException.
        pluginObj.Call("StartWebView", url);
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
