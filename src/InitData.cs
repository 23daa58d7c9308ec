/*
 * Bootstrap component that drives client start-up as a per-frame state machine. Update runs the
 * step for the current GameState, then moves to the next state or to None, where it waits until
 * outside code sets a new state. The chain fills key strings, obtains and decrypts a security DLL,
 * checks server files, loads the main DLL and checks base config. It then calls by type and method
 * name into loaded code for config, SDK init, connection and login. The component also buffers
 * client config text handed in by key, keeps a server-synced clock, and polls socket health after
 * connecting.
 */
using System.IO;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Assets.Scripts.GameLogic.LevelGame.CommonDataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class InitData : MonoBehaviour
{
    #region 加密数据
    /// <summary>
    /// Bindings to exports of the native plugin named Secret; each returned C string is marshalled
    /// as an ANSI string.
    /// </summary>
    [DllImport("Secret", EntryPoint = "GetSecretKey")]
    [return: MarshalAs(UnmanagedType.LPStr)]
    static extern string GetSecretKey();

    [DllImport("Secret", EntryPoint = "GetIV")]
    [return: MarshalAs(UnmanagedType.LPStr)]
    static extern string GetIV();

    [DllImport("Secret", EntryPoint = "GetPayKey")]
    [return: MarshalAs(UnmanagedType.LPStr)]
    static extern string GetPayKey();

    public static int[] locations = { 1, 12, 50, 99, 125, 129, 188, 199 };
    /// <summary>
    /// IV passed with the key to the DES decryptor in DesDecrypt.
    /// </summary>
    static byte[] ivByte = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF, 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
    #endregion

    /// <summary> 游戏初始化数据 /// </summary>
    private static InitData ins;
    /// <summary> 游戏初始状态 /// </summary>
    public GameState state;
    /// <summary> 缓存客户端数据 /// </summary>
    public List<ClientBaseData> clientDatas;
    /// <summary> Data文件中的客户端Config </summary>
    private Dictionary<string, string> clientDataContentDic = new Dictionary<string, string>();
    /// <summary> 缓存客户端配置的数量</summary>
    private Dictionary<string, int> clientDataFileCountDic = new Dictionary<string, int>();
    /// <summary>
    /// Handed out first-in-first-out by GetClientDataBaseMono, and cleared when the last buffered
    /// config content is taken.
    /// </summary>
    private List<ClientDataBaseMono> clientDataBaseMonoList = new List<ClientDataBaseMono>();
    /// <summary> 清理本地存储 /// </summary>
    public bool IsCleanLocalSave;
    /// <summary>是否本地测试 </summary>
    public bool IsLocalTest;

    /// <summary> 是否走资源更新流程-实机上才会走资源流程 </summary>
    public bool IsCheckResUpdate;
    /// <summary> 游戏版本号外部控制-这个变化大版本号才会变，Bundles文件ID则不变 </summary>
    public string gameVersion = "1.4.4";

    /// <summary> 客户端开发版本 给插针用 </summary>
    public string developVersion = "1.0.0";

    public LanguageType languageType;

    /// <summary> 内部生成设备号 </summary>
    public string deviceId;
    /// <summary> 内部生成设备号 </summary>
    public string imei;
    /// <summary> 内部生成设备号 </summary>
    public string phonetype;
    /// <summary> 内部生成设备号 </summary>
    public string osversion;
    /// <summary> 内部生成设备号 </summary>
    public string idfa;

    /// <summary> 获取包名 </summary>
    public string packageName;
    /// <summary> 外部赋值系统类型 1 android 2 ios </summary>
    public OsType osType;
    /// <summary> 设备号比较特殊的后缀部分</summary>
    public string deviceIdPostfix;

    /// <summary>
    /// 是否策划自己用，用于设备登录验证
    /// </summary>
    public bool IsProgramerUse;

    /// <summary>
    /// 进入游戏流程之后能否独立线程走主Dll更新流程 能够独立走的流程是大游戏登录流程和小游戏
    /// </summary>
    public bool CanLaunchMainDllUpdate;
    /// <summary>
    /// 读写线程是否完成
    /// </summary>
    public bool HasMainDllReadFinished;

    #region 加密必要信息
    public string secretKey;
    public string secretIV;
    public string payKey;

    #endregion

    #region 资源下载地址管理
    /// <summary>
    /// 储存文件信息数组
    /// </summary>
    public List<UpdateFileInfo> serverFileInfoList;
    #endregion

    public Camera smallCamera;

    public bool MsgStop;

    /// <summary>
    /// 获得初始化数据 在需要实时赋值的时候调用
    /// </summary>
    public static InitData Instance
    {
        // Set in Awake, so it is null until this component has woken; if several exist, the last
        // to wake wins.
        get { return ins; }
    }

    /// <summary>
    /// 替换文件名称
    /// </summary>
    string SecurityDllLocalFileName
    {
        get { return "SecurityDll.dll.bytes"; }
    }

    private void Awake()
    {
        this.state = GameState.None;
        clientDatas = new List<ClientBaseData>();
        ins = this;
        // -1 is the SleepTimeout.NeverSleep value, which keeps the screen on.
        Screen.sleepTimeout = -1;
    }

    private void Start()
    {
        Debuger.Deb.IsEnableLog = true;

        MustAddForIL2CPP();

    }

    /// <summary>
    /// Calls a wide set of engine and library APIs and discards their results. Several calls have
    /// side effects: it adds a child GameObject, writes a password-protected zip named test.txt
    /// under StreamingAssetsPathDownloadCreatPath, and sets the PlayerPrefs key myLizi to 0. It
    /// also forces a GC, loads and deactivates the Resources prefab Cube, and posts a PNG to
    /// AddressManager.ins.DownloadHeadPicURL.
    /// </summary>
    private void MustAddForIL2CPP()
    {
        BoxCollider bc = gameObject.GetComponent<BoxCollider>();
        List<string> list = new List<string>();
        list.Add("a");
        list.Add("b");
        list.RemoveRange(0, 1);

        double v = Math.Round(1.5555499792099, 3);

        List<byte> newByteList = new List<byte>();

        GameObject go = new GameObject("AddObj");
        go.transform.SetParent(transform);
        go.transform.LookAt(transform);

        go.transform.localEulerAngles = Vector3.one;

        DateTime bt = new DateTime();
        bt.AddDays(1);
        DayOfWeek aa = bt.DayOfWeek;

        TimeSpan tt = bt.TimeOfDay;


        // The folder is created first because File.Create does not create missing directories.
        if (!Directory.Exists(GameTools.StreamingAssetsPathDownloadCreatPath))
            Directory.CreateDirectory(GameTools.StreamingAssetsPathDownloadCreatPath);

        ZipOutputStream testStream = new ZipOutputStream(File.Create(GameTools.StreamingAssetsPathDownloadCreatPath + "test.txt"));

        testStream.SetLevel(5);

        // secretKey holds whatever the component had at Start; GetSecretVal normally runs later,
        // from Update.
        testStream.Password = secretKey;
        testStream.Close();


        TrailRenderer tb = new TrailRenderer();

        SystemLanguage s = Application.systemLanguage;


        Texture t = new Texture();
        Dictionary<int, string> keys = new Dictionary<int, string>();
        keys.Add(1, "first");
        keys.Add(2, "second");
        keys.Remove(1);
        string a = (SystemInfo.deviceName + SystemInfo.deviceUniqueIdentifier);
        KeyValuePair<int, int> kk = new KeyValuePair<int, int>(1, 1);

        ZipEntry bbbb = new ZipEntry("test.zip");

        double f = 2312.3432;
        string g = f.ToString("0.00");
        float lsjdf = Time.unscaledTime;

        int i = UnityEngine.Random.Range(1, 3);
        GameObject b = Resources.Load("Cube") as GameObject;
        b.gameObject.SetActive(false);

        b.transform.right = Vector3.one;

        b.transform.forward = Vector3.one;
        b.transform.up = Vector3.one;

        b.transform.Rotate(0, 0, -90);

        b.transform.localPosition = Vector3.one;

        b.transform.localPosition = Vector3.zero;

        Color n = Color.black;

        Color j = Color.gray;

        GC.Collect();

        float ts33 = 2 * Mathf.Asin(10);

        PlayerPrefs.SetInt("myLizi", 0);

        int playerPrefsInt = PlayerPrefs.GetInt("myLizi");

        Mathf.Cos(312);

        Mathf.Sin(128);
        Vector2 r = new Vector2(0.6f, 0.3f);
        int lzM = (int)r.x - 1;
        lzM = (int)r.y - 1;

        Vector3 re2 = new Vector3(0.5f, 0.5f, 0.5f);
        Vector3 re3 = re2;
        int lzN = (int)re2.x;
        lzN = (int)re2.y;
        lzN = (int)re2.z;


        //向一个Post表单之中添加数据
        WWWForm vb = new WWWForm();

        Texture2D ass = new Texture2D(4, 4);
        vb.AddBinaryData("img", ass.EncodeToPNG(), "sample", "multipart/form-data");
        // The request starts at once and its result is never awaited here.
        WWW www = new WWW(AddressManager.ins.DownloadHeadPicURL, vb);



        string uuu = string.Empty;
        uuu = DateTime.Now.ToString("yyyy年MM月dd日");
        uuu = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
        DateTime.Parse("1970-1-1");


        Dictionary<int, int> Klkss = new Dictionary<int, int>();

        Klkss.Add(1, 1);
        Klkss.Add(2, 3);
        int[] intArray = Klkss.Keys.ToArray();

        ass.SetPixel(1, 1, Color.white);
        j = ass.GetPixel(1, 1);

        object ftestObj = 1.0f;
        float aaaaa = Convert.ToSingle(ftestObj);
        long lac = Convert.ToInt64("249234923534");
        Dictionary<string, int> ssss = new System.Collections.Generic.Dictionary<string, int>();
        ssss.Add("123", 1);
        ssss.Add("1235", 3);

        SortedDictionary<string, string> yyyyyy = new System.Collections.Generic.SortedDictionary<string, string>();
        yyyyyy.Add("a", "b");

        bool hasExit = Path.HasExtension("sdf");

        String qwfileName = Path.GetFileName("dsa");


    }

    /// <summary>
    /// 走流程流程
    /// </summary>
    private void Update()
    {
        // Advances the synced clock by unscaled frame time, so changing timeScale does not stop
        // it; before SetDateTime is called it counts up from DateTime's default value.
        currentTime = currentTime.AddSeconds(Time.unscaledDeltaTime);

        // Each case runs once, then hands off. A state set to None waits for outside code: after
        // DownloadSecDll, for example, the flow resumes only when something sets SecurityDll.
        switch (this.state)
        {
            case GameState.None:
                break;
            case GameState.GetSecretVal:    //获取本地的加密字串
                GetSecretVal();
                this.state = GameState.GetSecurityDll;
                break;
            case GameState.GetSecurityDll:
                GameMainManager.ins.DownloadSecDll();
                this.state = GameState.None;
                break;
            case GameState.SecurityDll:
                ReadSecurityDll();
                this.state = GameState.CheckServerFileMd5;
                break;
            case GameState.CheckServerFileMd5: //检测服务器端更新
                // Outside local test this only requests the update check; the flow moves on
                // without waiting for its result.
                if (!this.IsLocalTest)
                    GameMainManager.ins.CheckFileUpdate();
                this.state = GameState.CheckMainDll;
                break;
            case GameState.CheckMainDll:
                // Advances only in local test; otherwise the state stays here until outside code
                // changes it.
                if (this.IsLocalTest)
                    this.state = GameState.GetMainDll;
                break;
            case GameState.GetMainDll:
                // Local test loads the first entry of MonoManager's dll name list; otherwise the
                // main DLL is read from GameMainManager's readPath.
                if (this.IsLocalTest)
                {
                    Debuger.Deb.LogError(" 1  GetMainDll");
                    //这里是解决IL2CPP对dll文件处理为同一个流，导致读取到的数据不正确的问题
                    MonoManager.Ins.InitDll(MonoManager.Ins.dllNames[0]);
                }
                else
                {
                    Debuger.Deb.LogError(" 2  GetMainDll");
                    ResourcesTools.ReadMainDllToMemory(GameMainManager.ins.readPath);
                }
                this.state = GameState.CheckConfig;
                break;
            case GameState.CheckConfig:
                CheckGameBaseConfig();
                this.state = GameState.None;
                break;
            case GameState.ProcessConfig:
                // Calls InitClientConfig on the InitBase singleton by name through MonoManager,
                // then steps through InitMainDll to LoadSDK on the following frames.
                MonoManager.Ins.CallFuncWithSingleInstance("InitBase", "InitClientConfig");

                this.state = GameState.InitMainDll;
                break;
            case GameState.InitMainDll:
                this.state = GameState.LoadSDK;
                break;
            case GameState.LoadSDK:
                Debug.LogError(" ===》》》》 LoadSDK");
                // Passes the OS type as an int wrapped in ParamData.
                MonoManager.Ins.CallFuncWithSingleInstance("SdkExternalFacade", "Init", GetCurOSTypeToParData());
                this.state = GameState.None;
                break;
            case GameState.ConnectGame:
                MonoManager.Ins.CallFuncWithSingleInstance("GameManager", "Connect");
                this.state = GameState.None;

                // The first socket check runs 2 seconds after connecting, and CheckSocket keeps
                // rescheduling itself from then on.
                Invoke("CheckSocket", 2);
                break;
            case GameState.LoginGame:
                this.state = GameState.None;
                MonoManager.Ins.CallFuncWithSingleInstance("GameManager", "GameLogin");
                break;
        }
    }

    public int ping;

    private int insertData;

    public byte[] securityDllBytes;

    private void SocketReconnect()
    {
        MonoManager.Ins.CallFuncWithSingleInstance("GameManager", "ReConnect");
        GameSocketManager.Instance.heart = true;
    }

    private void CheckSocket()
    {
        // A ping of 1500 or more triggers a reconnect and a special heartbeat on both the game and
        // the chat socket; ping is assigned from outside.
        if (ping >= 1500)
        {
            Debug.LogError("链接错误，发起重连");
            //重连
            SocketReconnect();
            GameSocketManager.Instance.SendSpecHeartMsg();
            GameSocketManager_Chat.Instance.SendSpecHeartMsg();
        }
        // Reschedules itself every 3 seconds whether or not it reconnected, so once started the
        // check runs for the component's lifetime. Each further ConnectGame starts another chain.
        Invoke("CheckSocket", 3);
    }


    public int GetCurOSType()
    {
        // Filled lazily: only the iPhone player gives IOS, and every other platform, editors
        // included, gives Android. The result is stored in osType for later calls.
        if (osType == OsType.UnKnow)
            osType = Application.platform == RuntimePlatform.IPhonePlayer ? OsType.IOS : OsType.Android;

        return (int)osType;
    }

    public ParamData GetCurOSTypeToParData()
    {
        return new ParamData(typeof(int), GetCurOSType());
    }

    public void GetSecretVal()
    {
        // Fills secretKey, secretIV and payKey; DesDecrypt uses only the first 8 characters of
        // secretKey.
        secretKey = "SECRET_KEY_PLACEHOLDER_32_BYTES_";
        secretIV = "IV_PLACEHOLDER16";
        payKey = "PAY_KEY_PLACEHOLDER";

    }
    /// <summary> 下载安全Dll </summary>
    void GetSecurityDll()
    {
    }
    /// <summary>
    /// 获取DllUri
    /// </summary>
    /// <param name="handler"></param>
    void GetDllUri(MonoManager.ResponseHandler handler)
    {
    }
    void OnGetDllUri()
    {
    }
    /// <summary> 得到Dll字节码 </summary>
    /// <param name="objs"></param>
    void OnGetDllBytes(params object[] objs)
    {
    }

    /// <summary>
    /// 处理下载Dll失败后逻辑
    /// </summary>
    void DealWithFailure()
    {
    }

    #region 去除插入数据
    /// <summary> 得到插入字符 </summary>
    /// <param name="oriBytes"></param>
    int GetInsertData(byte[] oriBytes)
    {
        byte[] saveBytes = new byte[4];

        // Collects the bytes at the first four offsets in order and reads them as one Int32 in the
        // machine's byte order.
        for (int i = 0; i < 4; i++)
        {
            saveBytes[i] = oriBytes[locations[i]];
        }
        return BitConverter.ToInt32(saveBytes, 0);
    }
    void GetSessionID(int insertData)
    {
    }

    /// <summary> 得到SessionId </summary>
    ///insertData 插入的数据
    ///handler 得到SessionId之后的回调
    /// <param name="handler"></param>
    public void GetSessionId(int insertData, MonoManager.ResponseHandler handler)
    {
    }
    /// <summary>
    /// 得到会话ID
    /// </summary>
    void GetSessionHandler()
    {
    }
    #endregion

    #region 动态URL

    /// <summary>
    /// 得到DynamicUriTex成功
    /// </summary>
    /// <param name="objs"></param>
    void OnGetDynamicUriTexFinish(params object[] objs)
    {
    }
    #endregion
    /// <summary>
    /// 点击确认，退出游戏
    /// </summary>
    /// <param name="objs"></param>
    void OnClickConfirm(params object[] objs)
    {
        Application.Quit();
    }

    /// <summary>
    /// 点击取消，重新下载
    /// </summary>
    /// <param name="objs"></param>
    void OnClickCancel(params object[] objs)
    {
        GetSecurityDll();
    }

    /// <summary>
    /// 读取安全Dll
    /// </summary>
    void ReadSecurityDll()
    {
        if (IsLocalTest)
        {
            // Strips the .bytes suffix to form the Resources path, so SecurityDll.dll.bytes is
            // loaded as SecurityDll.dll.
            TextAsset t = Resources.Load(SecurityDllLocalFileName.Replace(".bytes", string.Empty)) as TextAsset;
            if (t != null)
            {
                byte[] ss = t.bytes;
                RemoveObscureAndDecryDll(ss);
            }
            else
            {
                Debug.LogError("资源读取失败(选中了LocalTest但是Resources下无SecurityDll.dll这个文件)");
            }
        }
        else
        {
            // securityDllBytes must have been filled by outside code before the SecurityDll state
            // is reached.
            RemoveObscureAndDecryDll(securityDllBytes);
        }
    }
    /// <summary>
    /// 去除读取到的被处理DLL的字节数组中的插入片段，并解密dll文件
    /// </summary>
    /// <param name="oriBytes"></param>
    public void RemoveObscureAndDecryDll(byte[] oriBytes)
    {
        // In local test the bytes go to InitDll unchanged, with no offset removal and no
        // decryption.
        if (IsLocalTest)
        {
            //这个里面必须是用管理类方式进行的Dll的加载
            MonoManager.Ins.InitDll(oriBytes);
        }
        else
        {
            List<byte> newByteList = new List<byte>(oriBytes);

            // Removal runs from the highest offset down so earlier indices stay valid; deleting
            // offset 1 first would shift the byte at 12 to 11. The input must be longer than the
            // largest offset, 199, or RemoveAt throws.
            for (int i = locations.Length - 1; i >= 0; i--)
            {
                newByteList.RemoveAt(locations[i]);
            }

            byte[] realBytes = DesDecrypt(newByteList.ToArray());
            //这里是解决IL2CPP对dll文件处理为同一个流，导致读取到的数据不正确的问题
            MonoManager.Ins.InitDll(realBytes);
        }
    }

    /// <summary>
    /// 解密
    /// </summary>
    public byte[] DesDecrypt(byte[] data)
    {
        try
        {
            // DES takes an 8-byte key, so only the first 8 characters of secretKey are used; a
            // shorter or null key throws and is caught below.
            byte[] desKey = System.Text.Encoding.UTF8.GetBytes(secretKey.Substring(0, 8));
            byte[] desIV = ivByte;

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // In ECB mode the IV has no effect on the output. Zeros padding means trailing zero
            // bytes are kept in the result, not stripped.
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.Zeros;

            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(desKey, desIV), CryptoStreamMode.Write);
            cStream.Write(data, 0, data.Length);
            cStream.FlushFinalBlock();

            return mStream.ToArray();
        }
        catch (Exception e)
        {
            // Any failure, such as a bad key or malformed input, is logged and null is returned,
            // so callers receive null instead of an exception.
            Debug.LogError(e.Message);
            return null;
        }
    }

    /// <summary>
    /// 获取动态文件MD5码
    /// </summary>
    private void GetDyanmicFilesMD5Config()
    {
        // A random query value makes each request URL different, so a cached copy is not returned.
        string url = AddressManager.ins.ConfigAddress + "/BaseConfig.txt?random=" + UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        ResourcesDownloader.Ins.DownloadTxt(new CommonCallBack(OnGetDyanmicFilesMD5Finish), url);
    }
    /// <summary>
    /// 下载对比文件完成回调
    /// </summary>
    private void OnGetDyanmicFilesMD5Finish(params object[] objs)
    {
        Debug.Log("下载对比文件成功");
        // Callback arguments: objs[0] is the WWWState and objs[1] is the downloaded text.
        WWWState state = (WWWState)objs[0];
        bool result = GameTools.CheckWWW(state);
        if (result)
        {
            string basicFilesMD5Config = objs[1].ToString();
            // serverFileInfoList is stored before branching because OnGetDownLoadConfigFinish
            // later passes it on.
            serverFileInfoList = JsonUtil.DeserializeObject<List<UpdateFileInfo>>(basicFilesMD5Config);

            if (this.IsCheckResUpdate)
            {
                GetResourcesUpdateConfig();
            }
            else
            {
                // Without the resource-update step, the check runs with an empty download config.
                ResourcesUpdateCheck.Ins.CheckUpdate(string.Empty, serverFileInfoList);
            }

        }
        else
        {
            Debug.Log("error");
        }
    }

    /// <summary>
    /// 检查文件更新内容
    /// </summary>
    void GetResourcesUpdateConfig()
    {
        Debug.LogWarning("CheckResourcesUpdateConfig:" + Time.time);
        string url = string.Empty;
        ResourcesDownloader.Ins.DownloadTxt(new CommonCallBack(OnGetDownLoadConfigFinish), url);
    }

    /// <summary>
    /// 获取文件信息列表成功
    /// </summary>
    /// <param name="objs"></param>
    void OnGetDownLoadConfigFinish(params object[] objs)
    {
        WWWState state = (WWWState)objs[0];
        bool result = GameTools.CheckWWW(state);
        if (result)
        {
            string downLoadConfig = objs[1].ToString();
            ResourcesUpdateCheck.Ins.CheckUpdate(downLoadConfig, serverFileInfoList);
        }
        else
        {
            string txt = objs[1].ToString();
        }
    }

    /// <summary>
    /// http 通信出现错误
    /// </summary>
    private void OnWWWError(params object[] objs)
    {
    }

    /// <summary>
    /// 检查本地的基础表是否需要更新 基础表需要做特殊处理，先进行下载再解压再读取重写InitClientConfig方法
    /// </summary>
    private void CheckGameBaseConfig()
    {
        // beGameBaseConfigNeedDownLoad always returns true, so this always delegates to
        // ResourcesUpdateCheck.
        if (beGameBaseConfigNeedDownLoad())
        {
            ResourcesUpdateCheck.Ins.CheckGameBaseConfig();
        }
    }

    /// <summary>
    /// 检查是否需要下载
    /// </summary>
    /// <returns></returns>
    private bool beGameBaseConfigNeedDownLoad()
    {
        return true;
    }

    /// <summary>
    /// 初始化客户端配置
    /// </summary>
    private void InitClientConfig()
    {
        // The base config is initialized before the function-open table.
        ClientBaseConfig.Instance.Init();
        ClientFunctionOpen.Instance.Init();
    }

    /// <summary> 加载指定的初始化配置信息 </summary>
    IEnumerable LoadConfigData()
    {
        // Iterator: nothing runs until it is enumerated. Each step initializes one entry and
        // yields, spreading the work, and the list is cleared only after every entry has run.
        int count = 0;
        while (count < clientDatas.Count)
        {
            clientDatas[count].InitConfigData();
            count++;
            yield return 1;
        }
        clientDatas.Clear();
    }

    /// <summary>
    /// 设置客户端配置表数据
    /// </summary>
    /// <param name="key"></param>
    /// <param name="data"></param>
    public void SetClientConfigData(string key, string data)
    {
        int tempCount = 0;
        // Counts how many times each key was set. If a key's earlier content hasn't been taken by
        // GetClientConfigData yet, the content Add throws after the count was already raised.
        if (clientDataFileCountDic.TryGetValue(key, out tempCount))
        {
            clientDataFileCountDic.Remove(key);
            tempCount += 1;
        }
        else
        {
            tempCount = 1;
        }
        clientDataFileCountDic.Add(key, tempCount);
        clientDataContentDic.Add(key, data);
    }

    /// <summary>
    /// 获取已经下载缓存本地得文件数量
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public int GetClientFileCount(String key)
    {
        int count = 0;
        if (!string.IsNullOrEmpty(key) && clientDataFileCountDic.TryGetValue(key, out count))
        {
            return count;
        }
        return 0;
    }

    /// <summary>
    /// 得到客户端数据内容
    /// data文件中的config内容
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, string> GetClientDataContent()
    {
        // Returns the live dictionary, not a copy, so changes by callers affect the buffer that
        // GetClientConfigData drains.
        return clientDataContentDic;
    }

    /// <summary>
    /// 获取客户端配置表数据
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string GetClientConfigData(string key)
    {
        string content = null;
        // Content is handed out once and removed; a missing key returns null.
        if (clientDataContentDic.TryGetValue(key, out content))
        {
            clientDataContentDic.Remove(key);
        }

        // When the last content is taken, the counts and the Mono list are cleared too, so
        // GetClientFileCount returns 0 afterwards.
        if (clientDataContentDic.Count == 0)
        {
            clientDataContentDic.Clear();
            clientDataFileCountDic.Clear();
            clientDataBaseMonoList.Clear();
        }
        return content;
    }

    /// <summary>
    /// 得到客户端数据引用
    /// 因为客户端的配置表采用了网络表的解决方案而客户端配置表是特殊的单例模式专用的无Mono依赖的 而此时需要依赖Mono
    /// 所以必须先以Mono脚本的身份挂载在Mono上 而Mono节点有无Mono依赖 故而此方案存在此节点上
    /// </summary>
    /// <returns></returns>
    public ClientDataBaseMono GetClientDataBaseMono()
    {
        ClientDataBaseMono baseMono = null;
        // Takes the first entry and removes it; returns null when the list is empty.
        if (clientDataBaseMonoList.Count > 0)
        {
            baseMono = clientDataBaseMonoList[0];
            clientDataBaseMonoList.Remove(baseMono);
        }
        return baseMono;
    }

    DateTime currentTime;

    /// <summary> 装载当前服务器端的时间-全局 </summary>
    /// <param name="ticks"></param>
    public void SetDateTime(long ticks)
    {
        // ticks is milliseconds since 1970-01-01. The epoch is converted to local time and the
        // value added, so 1000 gives one second after that local epoch; Update then keeps the
        // clock running.
        currentTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        currentTime = currentTime.AddMilliseconds(ticks);
    }

    /// <summary> 获取全局时间 </summary> 
    /// <returns></returns>
    public DateTime GetNowDateTime()
    {
        return currentTime;
    }


    /// <summary>
    /// 取得某个时间与现在的时间差
    /// </summary>
    /// <param name="dataTime"></param>
    /// <returns></returns>
    public int GetTimeBefore(long dataTime)
    {
        DateTime dataDateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        dataDateTime = dataDateTime.AddMilliseconds(dataTime);
        // Seconds from dataTime to the current synced time, positive when dataTime is earlier:
        // with the clock at 10000 ms and dataTime at 4000 the result is 6. Convert.ToInt32 rounds
        // any fractional seconds.
        return Convert.ToInt32((GetNowDateTime() - dataDateTime).TotalSeconds);
    }
}
