/*
 * Persistent MonoBehaviour that starts an Android update plugin and forwards its results. On
 * Android, Init passes this GameObject's name and the callback name InstanceEnd to the Java class.
 * InstanceEnd fetches the Java instance and immediately queries for updates. Answers arrive at
 * SDKCallBack and go to MonoManager as ReceiveLeBianQueryUpdate. CallDownloadFullRes needs
 * pluginObj, so it works only after InstanceEnd has succeeded.
 */
using Assets.Scripts.GameLogic.LevelGame.CommonDataModel;
using UnityEngine;

/// <summary>
/// 乐变更新插件接口脚本
/// </summary>
public class PluginUnit_LeBianHotUpdate : MonoBehaviour
{
    AndroidJavaClass pluginClass;
    AndroidJavaObject pluginObj;
    private static AndroidJavaObject actvityJo;
    private static PluginUnit_LeBianHotUpdate ir;
    private string eventReciviceObjName = string.Empty;

    private PluginUnit_LeBianHotUpdate() { }


    /// <summary>
    /// Caches the current activity after the first non-null read.
    /// </summary>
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
    public static PluginUnit_LeBianHotUpdate IR()
    {

        // Returns the cached instance, else one found in the scene, else a new persistent
        // GameObject.
        if (ir == null)
        {
            ir = FindObjectOfType<PluginUnit_LeBianHotUpdate>();
            if (ir == null)
            {
                ir = new GameObject("PluginUnit_LeBianHotUpdate").AddComponent<PluginUnit_LeBianHotUpdate>();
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
        // Values other than Android and IOS do nothing, and the iOS branch is empty.
        if (osType == (int)OsType.Android)
        {
            // The Java side addresses this object by name; when IR creates it, the name is
            // "PluginUnit_LeBianHotUpdate".
            eventReciviceObjName = gameObject.name;


            pluginClass = new AndroidJavaClass("com.zalvato.velrivex.MainActivity");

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
        else if (osType == (int)OsType.IOS)
        {
            //IOS相关接口
        }
    }

    /// <summary>
    /// 安卓用 Init回调函数
    /// </summary>
    public void InstanceEnd(string msg)
    {
        // Exceptions from the Java calls are caught and logged, leaving pluginObj unset or null.
        Debuger.Deb.LogError("[PluginUnit_LeBianHotUpdate] Init finish");
        try
        {
            pluginObj = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            if (pluginObj != null)
            {
                Debug.LogError("pluginObj!=null");
                //执行查询更新 QueryUpdate
                CallQueryUpdate();
            }
            else
            {
                Debug.LogError("pluginObj==null");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[PluginUnit_LeBianHotUpdate] InstanceEnd Exception:" + ex.ToString());
        }
    }

    /// <summary> 
    /// 查询更新
    /// </summary>
    public void CallQueryUpdate()
    {
        // Called from InstanceEnd; calling it earlier dereferences a null pluginObj and throws
        // NullReferenceException.
        Debuger.Deb.LogError("Start 查询更新接口 QueryUpdate");
        pluginObj.Call("QueryUpdate");
        Debuger.Deb.LogError("End 查询更新接口 QueryUpdate");
    }

    /// <summary>
    /// 强制更新
    /// </summary>
    public void CallDownloadFullRes()
    {
        Debuger.Deb.LogError("Start 下载完整资源接口 DownloadFullRes");
        // Has the same pluginObj precondition as CallQueryUpdate.
        pluginObj.Call("DownloadFullRes");
        Debuger.Deb.LogError("End 下载完整资源接口 DownloadFullRes");
    }

    /// <summary>
    /// Sdk callback.
    /// </summary>
    /// <param name="msg">Message.</param>
    public void SDKCallBack(string msg)
    {
        // Forwards the raw message unchanged to the game UI through MonoManager.
        Debug.LogError("--> Back 乐变检测更新 Msg:" + msg);

        //发往游戏UI乐变检测更新
        MonoManager.Ins.CallMethod(msg, "ReceiveLeBianQueryUpdate");
    }
}
