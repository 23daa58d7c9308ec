/*
 * Persistent MonoBehaviour bridging an Android device-info plugin. Init on Android passes this
 * object's name and the callback InstanceEnd to the Java class. InstanceEnd fetches the Java
 * instance and asks it to generate a GUID, naming this object as the receiver. The GUID arrives at
 * SDKCallBack and is forwarded through MonoManager as ReceiveDeviceInfo.
 */
using Assets.Scripts.GameLogic.LevelGame.CommonDataModel;
using UnityEngine;

/// <summary>
/// 手机设备信息管理插件接口脚本
/// </summary>
public class PluginUnit_PhoneDeviceMgr : MonoBehaviour
{
    AndroidJavaClass pluginClass;
    AndroidJavaObject pluginObj;
    private static AndroidJavaObject actvityJo;
    private static PluginUnit_PhoneDeviceMgr ir;
    private string eventReciviceObjName = string.Empty;
    private PluginUnit_PhoneDeviceMgr() { }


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
    public static PluginUnit_PhoneDeviceMgr IR()
    {

        // Returns the cached instance, else one found in the scene, else a new persistent
        // GameObject.
        if (ir == null)
        {
            ir = FindObjectOfType<PluginUnit_PhoneDeviceMgr>();
            if (ir == null)
            {
                ir = new GameObject("PluginUnit_PhoneDeviceMgr").AddComponent<PluginUnit_PhoneDeviceMgr>();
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
        // Values other than Android do nothing here; the iOS branch is empty.
        if (osType == (int)OsType.Android)
        {
            // The Java side addresses this object by name; when IR creates it, the name is
            // "PluginUnit_PhoneDeviceMgr".
            eventReciviceObjName = gameObject.name;


            pluginClass = new AndroidJavaClass("com.melreria.phoneinfomgr.BaseManager");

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
    void InstanceEnd(string msg)
    {
        // Exceptions from the Java calls are logged, and in that case no GUID request is sent.
        Debuger.Deb.LogError("PluginUnit_PhoneDeviceMgr Init finish");
        try
        {
            pluginObj = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            if (pluginObj != null)
            {
                Debug.LogError("pluginObj!=null");

                // Passes the receiver name so the GUID result is sent back to this object.
                pluginObj.Call("GenerateGUID", eventReciviceObjName);
            }
            else
            {
                Debug.LogError("pluginObj==null");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Sdk callback.
    /// </summary>
    /// <param name="msg">Message.</param>
    public void SDKCallBack(string msg)
    {
        Debug.LogError("--> Back 设备信息 GUID:" + msg);

        // Forwards the GUID string as it arrived.
        MonoManager.Ins.CallMethod(msg,
                "ReceiveDeviceInfo");
    }

}
