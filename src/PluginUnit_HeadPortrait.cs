/*
 * Bridges Unity to an Android Java image plugin for choosing an avatar. IR finds or creates one
 * persistent instance. On Android, Init stores the output settings and asks the Java class to
 * initialize, and the Java class answers by calling InstanceEnd on the named object. InstanceEnd
 * fetches the Java instance and passes it those settings; only after that do OpenPhoto and
 * OpenCamera act. Picked files come back through ReciviceMessgae, which loads the image and hands
 * the texture and path to MonoManager. A base64 route does the same for iOS.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.GameLogic.LevelGame.CommonDataModel;
/// <summary>
/// --> 自定义获取头像插件接口脚本
/// </summary>
public class PluginUnit_HeadPortrait : MonoBehaviour
{

    AndroidJavaClass pluginClass;
    AndroidJavaObject pluginObj;

    static PluginUnit_HeadPortrait ir;

    /// <summary>
    /// Components are created through AddComponent, as IR does, not with this constructor.
    /// </summary>
    private PluginUnit_HeadPortrait() { }
    /// <summary>
    /// Returns the cached instance, else any instance already in the scene, else a new GameObject
    /// that is kept across scene loads.
    /// </summary>
    public static PluginUnit_HeadPortrait IR()
    {

        if (ir == null)
        {
            ir = FindObjectOfType<PluginUnit_HeadPortrait>();
            if (ir == null)
            {
                ir = new GameObject("PluginUnit_HeadPortrait").AddComponent<PluginUnit_HeadPortrait>();
                GameObject.DontDestroyOnLoad(ir.gameObject);
            }
        }

        return ir;
    }


    #region IOS相关逻辑
    public void OpenPhotoAlbumsForIOS(bool allowsEditing = false)
    {
        //IOS部分暂时留空
    }

    /// <summary>
    /// 当一切结束返回base64的过渡回调函数
    /// </summary>
    /// <param name="base64"></param>
    void PickImageCallBack_Base64(string base64)
    {
        // Decodes the base64 image and passes the texture to the iOS selection handler through
        // MonoManager.
        Texture2D tex2d = Base64StringToTexture2D(base64);
        MonoManager.Ins.CallMethod(tex2d, "SelectPhotoFinishCallBackForIOS");
        Debuger.Deb.LogError("从手机上获取头像成功!");
    }

    /// <summary>
    /// 将base64的字符串转化成Texture
    /// </summary>
    /// <param name="base64"></param>
    /// <returns></returns>
    public static Texture2D Base64StringToTexture2D(string base64)
    {
        // The 4×4 texture is a placeholder that LoadImage resizes to the decoded image. On bad
        // base64 the exception is logged and the 4×4 texture is still returned, so callers always
        // get a texture.
        Texture2D tex2d = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        try
        {
            byte[] bytes = System.Convert.FromBase64String(base64);
            tex2d.LoadImage(bytes);//LoadImage 载入jepg图片跟png图片
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.Message);
        }
        return tex2d;
    }

    #endregion



    /// <summary>
    /// Becomes true only in InstanceEnd, after the Java instance has received its settings.
    /// </summary>
    private bool isAlreadyInit = false;
    public bool IsAlreadyInit
    {
        get { return isAlreadyInit; }
    }
    string bundleName;
    string eventReciviceObjName;
    string eventReciviceMethodName;
    int outputX;
    int outputY;


     
    private OsType curOSType;
    public OsType CurOSType
    {
        get
        {
            return curOSType;
        }
        set
        {
            curOSType = value;
        }
    }


    /// <summary>
    /// Cached after the first successful read; if currentActivity was null, the next access fetches
    /// it again.
    /// </summary>
    private static AndroidJavaObject activityJo;
    public static AndroidJavaObject AppContext
    {
        get
        {
            if (activityJo == null)
            {
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                activityJo = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return activityJo;
        }
    }

    public void Init(int osType, string bundleName, string eventReciviceObjName, string eventReciviceMethodName, int outputX, int outputY)
    {
        // Blocks repeat calls only after InstanceEnd has succeeded; a second Init made before that
        // callback arrives still runs.
        if (isAlreadyInit)
        {
            Debuger.Deb.LogError("此 [头像图片插件] 已初始化过了,中止执行初始化");
            return;
        }


        // Non-Android types only record the OS type here.
        this.CurOSType = (OsType)osType;

        if (this.CurOSType == OsType.Android)
        {


            Debuger.Deb.LogError(string.Format("bName:{0},ObjName:{1},MethodName:{2},X:{3},Y:{4}", bundleName, eventReciviceObjName, eventReciviceMethodName, outputX, outputY));

            this.bundleName = bundleName;
            this.eventReciviceObjName = eventReciviceObjName;
            this.eventReciviceMethodName = eventReciviceMethodName;
            this.outputX = outputX;
            this.outputY = outputY;

            Debug.LogError("==> Init PluginUnit_HeadPortrait");

          

            pluginClass = new AndroidJavaClass("com.lorbevel.UnityTestActivity");

            if (pluginClass == null)
            {
                Debug.LogError("class==null");
            }
            else
            {
                Debug.LogError("class!=null");
            }
            
            // Passes the receiving object's name and the callback name "InstanceEnd", which
            // matches the method below, so renaming that method breaks the handshake.
            pluginClass.CallStatic("Init", AppContext, eventReciviceObjName, "InstanceEnd");

            Debug.LogError("step0");
        }
    }
    /// <summary>
    /// If the Java calls throw, the exception is logged and isAlreadyInit stays false, so Init can
    /// run again.
    /// </summary>
    void InstanceEnd(string msg)
    {
        Debuger.Deb.LogError("Init finish");
        try
        {
            // pluginObj is needed by OpenPhoto and OpenCamera. Until this succeeds, those calls
            // do nothing.
            pluginObj = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            if (pluginObj != null)
            {
                pluginObj.Call("InitImgPlugin", bundleName, eventReciviceObjName, eventReciviceMethodName, outputX, outputY);

                isAlreadyInit = true;
                Debug.LogError("pluginObj!=null");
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

    public void OpenPhoto()
    {
        // Does nothing until InstanceEnd has set pluginObj; the iOS branch is empty.
        if (this.CurOSType == OsType.Android)
        {
            if (pluginObj != null)
                pluginObj.Call("TakePhoto", "takeSave");
        }
        else if (this.CurOSType == OsType.IOS)
        {
        }
    }

    /// <summary>
    /// /该功能暂时不做 预留的接口
    /// </summary>
    public void OpenCamera()
    {
        // Same guard as OpenPhoto: it is ignored before pluginObj exists and on other platforms.
        if (this.CurOSType == OsType.Android)
        {
            if (pluginObj != null)
                pluginObj.Call("TakePhoto", "takePhoto");
        }
    }

    /// <summary>
    /// Receives the name of a file in the persistent data path and loads it on a coroutine.
    /// </summary>
    void ReciviceMessgae(string fileName)
    {

        StartCoroutine(LoadTexture(fileName));
    }

    IEnumerator LoadTexture(string fileName)
    {

        string path = "file://" + Application.persistentDataPath + "/" + fileName;


        // The empty-bodied loop waits on the main thread until the load completes, before the
        // coroutine yields.
        WWW www = new WWW(path);
        while (!www.isDone);
        yield return www;
        Texture2D texture = www.texture;

        if (texture != null)
        {
            // Sends both the texture and the full file path to the selection handler.
            MonoManager.Ins.CallMethod(texture, Application.persistentDataPath + "/" + fileName, "SelectPhotoFinishCallBack");
            Debuger.Deb.LogError("从手机上获取头像成功!");

        }
        else
        {
            Debuger.Deb.LogError("从手机上获取头像失败");
        }
        // Releases the request once the texture has been taken from it.
        www.Dispose();
        
    }
}
