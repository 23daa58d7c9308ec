/*
 * Drives the startup fetch of the main assembly. It builds a platform-specific server-list URL,
 * copies the default lobby server's addresses into AddressManager, and compares the local MainDll
 * core file's MD5 with the value listed on the CDN. If the file is absent or differs, it downloads
 * it; either way it ends by setting InitData to GetMainDll. A separate entry point downloads the
 * security DLL into memory and sets the SecurityDll state. CheckFileUpdate and DownloadMainDll
 * depend on version and on the AddressManager addresses already being filled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// 版本平台
/// </summary>
public enum VersionPlatform
{
    DEV,
    IOS_IN,
    IOS_OUT,
    AND_IN,
    AND_OUT
}
/// <summary>
/// 语言
/// </summary>
public enum LanguageType
{
    SIMPLIFIED_CHINESE,//简体中文
    TRADITIONAL_CHINESE,//繁体中文
    ENGLISH,//英语
    RUSSIAN,//俄语
    FILIPINO,//菲律宾
    FRENCH,//法语
    PORTUGUESE,//葡萄牙语
    JAPANESE,//日语
    SPANISH,//西班牙语
    KOREAN,//韩语
    MALAYSIA,//马来语
    GERMAN,//德语
    ITALIAN//意大利语
}

/// <summary>
/// 游戏启动：获取lobbyServer地址
/// </summary>
public class GameMainManager : MonoBehaviour
{
    public VersionPlatform versionPlatform;
    public LanguageType languageType;
    public string version;
    public bool firstGame = true;
    //MainDll的MD5
    public string serverMainDllMD5;
    public string clientMainDllMD5;
    public int mainDllSize;
    public static GameMainManager ins;
    public ServerInfo[] serverInfos;
    /// <summary>
    /// Path of the MainDll core file; CheckMainDll sets it on every call.
    /// </summary>
    public string readPath;

    GameObject confirnObj;

    // Use this for initialization
    void Start()
    {

    }

    void Awake()
    {
        ins = this;
    }

    public string FirstAddress
    {
        get
        {
            // Concatenating languageType appends the enum name, so ENGLISH gives a query ending in
            // language=ENGLISH. The two iOS values and the default share one host, the two Android
            // release values share another, and DEV has its own.
            switch (versionPlatform)
            {
                case VersionPlatform.DEV:
                    return "http://android4.lobby.example:80/getserverdatas?language="+languageType;

                case VersionPlatform.IOS_IN:
                    return "http://ios1.lobby.example:80/getserverdatas?language=" + languageType;

                case VersionPlatform.IOS_OUT:
                    return "http://ios1.lobby.example:80/getserverdatas?language=" + languageType;

                case VersionPlatform.AND_IN:
                    return "http://android1.lobby.example:80/getserverdatas?language=" + languageType;

                case VersionPlatform.AND_OUT:
                    return "http://android1.lobby.example:80/getserverdatas?language=" + languageType;
                default:
                    return "http://ios1.lobby.example:80/getserverdatas?language=" + languageType;
            }
        }
    }

    //读取第一个公共接口信息
    IEnumerator GetFirstInfo()
    {
        WWW www = new WWW(FirstAddress);
        Debug.Log(FirstAddress);
		yield return www;
		// Any non-empty error aborts before parsing, so AddressManager keeps its previous values.
		if (!string.IsNullOrEmpty(www.error))
		{
            Debug.Log(www.error);
			yield break;
		}
	    	Debug.Log("--> GetFirstInfo:" + www.text);
            GameVersionInfoFeedBack feed = JsonUtil.DeserializeObject<GameVersionInfoFeedBack>(www.text);
            //通知DynamicUpdate 模块初始化服务器列表
            MonoManager.Ins.CallMethod(www.text,"InitServerList");

            // An error of 0 means success. Any other value is only logged and leaves version and
            // serverInfos untouched, although the raw response has already been handed to
            // InitServerList.
            if (feed.error == 0)
            {
                version = feed.msg.version;
                serverInfos = feed.msg.lobbyMembers;

                // Every entry flagged wasDefaultServer is copied, so when several are flagged, the
                // last one's addresses are what remain.
                for (int i = 0; i < serverInfos.Length; i++)
                {
                    ServerInfo info = serverInfos[i];
                    if (info.wasDefaultServer)
                    {
                        Debuger.Deb.LogError("---> addr:" + info.addr);
                        AddressManager.ins.ServerAddress = info.addr;
                        AddressManager.ins.ServerPort = info.port;
                        AddressManager.ins.CDNUrl = info.cdnAddr;
                        AddressManager.ins.ConfigAddress = info.cdnAddr + "/GameBaseConfig.zip";
                        // The random integer query makes each request URL distinct;
                        // GetUpdateAndDllInfo fetches this exact string.
                        AddressManager.ins.CheckMd5Address = info.cdnAddr + "/BaseConfig.txt?random=" + Random.Range(int.MinValue, int.MaxValue);
                        AddressManager.ins.UploadHeadPicURL = info.iconUploadAddr;
                        AddressManager.ins.DownloadHeadPicURL = info.iconDownloadAddr;

                        AddressManager.ins.ChatSysURL = info.chatAddr;
                        AddressManager.ins.ChatSysPort = info.chatPort;

                        AddressManager.ins.securityDllDownloadAddr = info.securityDllDownloadAddr;

                        AddressManager.ins.status = info.status;
                        Debuger.Deb.LogError("ChatSysUrl:" + AddressManager.ins.ChatSysURL + " , ChatSysPort:" + AddressManager.ins.ChatSysPort + " , SecDll:" + AddressManager.ins.securityDllDownloadAddr + " , 服务器状态:" + info.status);
                    }
                }
            }
            else
            {
                Debug.LogError("feed.error==" + feed.error);
            }
    }

    //通过M5值检查文件是否需要更新，并开始下载
    public void CheckFileUpdate()
    {
        Debug.Log("开始下载BaseConfig");
        StartCoroutine("GetUpdateAndDllInfo");
    }
    /// <summary>
    /// 获取资源列表信息，和新的MainDll
    /// </summary>
    /// <returns></returns>
    IEnumerator GetUpdateAndDllInfo()
    {
        Debug.Log(AddressManager.ins.CheckMd5Address);
        WWW www = new WWW(AddressManager.ins.CheckMd5Address);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error);
            yield break;
        }
        // The response is a JSON array of name, md5 and size records. Only the entry named
        // main_dll is used, and a later duplicate of that entry overwrites an earlier one.
        List<CDNFileInfo> fileInfos = JsonUtil.DeserializeObject<List<CDNFileInfo>>(www.text);//文件md5值信息
        for (int i = 0; i < fileInfos.Count; i++)
        {
            CDNFileInfo fileInfo = fileInfos[i];

            switch (fileInfo.name)
            {
                case "main_dll":
                    serverMainDllMD5 = fileInfo.md5;
                    // An empty or null size leaves mainDllSize unchanged, while non-numeric text
                    // makes int.Parse throw and ends the coroutine.
                    if (fileInfo.size != null && !fileInfo.size.Equals(string.Empty))
                    {
                        mainDllSize = int.Parse(fileInfo.size);
                    }
                    break;
                default:

                    break;
            }
        }

        // Both branches end in GetMainDll: directly here, or from OnDownloadMainDllFinished once
        // the file is saved.
        bool needDowanloadMainDll = CheckMainDll();
        if (needDowanloadMainDll)
        {
            Debug.Log("需要下载新maindll");
            DownloadMainDll();
        }
        else
        {
            Debug.Log("不用下载新maindll");
            InitData.Instance.state = GameState.GetMainDll;
        }
    }

    bool CheckMainDll()
    {
        bool needDownload = false;
        // readPath is set to this same path on every route through the method, so only
        // needDownload varies.
        string mainDllcore = GameTools.StreamingAssetsPathDownloadCreatPath + "MainDll.dll.bytes.core";
        readPath = mainDllcore;
        // In local-test mode no check runs and false is returned, so nothing is downloaded.
        if (!InitData.Instance.IsLocalTest)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                needDownload = CheckMainDllNeedDownload(mainDllcore);//是否需要下载core文件
                if (needDownload)
                {
                    readPath = mainDllcore; 
                    Debuger.Deb.LogError("设置了MainDll的读取路径:" + readPath);
                    needDownload = CheckMainDllNeedDownload(mainDllcore);
                }
                else
                {
                    readPath = mainDllcore; 
                }
            }
            else
            {
                needDownload = CheckMainDllNeedDownload(mainDllcore);//是否需要下载core文件
                if (!needDownload)
                {
                    readPath = mainDllcore; 
                }
            }
        }

        return needDownload;
    }
    //是否需要下载MainDLL
    bool CheckMainDllNeedDownload(string file)
    {
        // Returns true when the file is absent or its MD5 string is not exactly equal to
        // serverMainDllMD5. The comparison is case-sensitive, so both values must use the same hex
        // casing.
        if (System.IO.File.Exists(file))
        {
            string localDllMD5 = GameTools.GetMD5(file);
            string serverDllMD5 = serverMainDllMD5;
            if (!localDllMD5.Equals(serverDllMD5))
            {
                return true;
            }
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// 下载MainDll
    /// </summary>
    void DownloadMainDll()
    {
        // The URL is the CDN root, a /dynamic/ folder named by version, the file name and a random
        // query; version 1.2 gives the segment /dynamic/1.2/. The file is saved under the fixed
        // name MainDll.dll.bytes.core.
        string url = AddressManager.ins.CDNUrl + "/dynamic/" + version + "/MainDll.dll.bytes.core?random=" + Random.Range(int.MinValue, int.MaxValue);
        string fileName = "MainDll.dll.bytes.core";
        string savePath = ResourcesDownloader.StreamingAssetsPathDownloadCreatPath;
        Debug.Log(savePath);
        ResourcesDownloader.Ins.DownloadFileSave(url, fileName, savePath, OnDownloadMainDllFinished);
    }

    /// <summary>
    /// MainDll文件下载成功回调
    /// </summary>
    /// <param name="objs"></param>
    void OnDownloadMainDllFinished(params object[] objs)
    {
        // The arguments are only logged; the state advances whatever the downloader passed.
        Debug.Log("MainDll下载成功: 回调数据长度:" + objs.Length);
        for (int i = 0; i < objs.Length; i++)
        {
            Debug.Log(objs[i].ToString());
        }
        Debuger.Deb.LogError("准备读取MainDLL文件");
        InitData.Instance.state = GameState.GetMainDll;
    }

    /// <summary>
    /// 下载安全文件
    /// </summary>
    public void DownloadSecDll()
    {
        // The address comes from the lobby entry with .core appended; the result arrives through
        // OnDownloadSecDllFinished.
        string url = AddressManager.ins.securityDllDownloadAddr + ".core";
        Debuger.Deb.LogError("下载SecDll地址:" + url);
        ResourcesDownloader.Ins.DownloadFileNoSave(OnDownloadSecDllFinished, url);
    }

    void OnDownloadSecDllFinished(params object[] objs)
    {
        // Expects objs[0] to be a WWWState. On OK, objs[1] holds the downloaded bytes, which are
        // stored before the state moves to SecurityDll. On ERROR only a log is written, and the
        // state stays where it was.
        switch ((WWWState)objs[0])
        {
            case WWWState.OK:
                Debug.Log("--->> Secdll下载成功");
                InitData.Instance.securityDllBytes = (byte[])objs[1];
                InitData.Instance.state = GameState.SecurityDll;
                break;
            case WWWState.ERROR:
                Debug.Log("--->> !! Secdll下载失败");
                break;
        }
    }


    void OnClickReTry(GameObject obj)
    {
        // Restarts the server-list request, then removes the prompt object.
        StartCoroutine("GetFirstInfo");
        Destroy(confirnObj);
    }

    void OnClickQuit(GameObject obj)
    {
        Application.Quit();
    }

}



public class GameVersionInfoFeedBack
{
    /// <summary>
    /// Zero means success, as checked in GetFirstInfo.
    /// </summary>
    public int error;
    public GameVersionInfoCtrl msg;
}

public class GameVersionInfoCtrl
{
    public string version;
    public string gameLock;
    public ServerInfo[] lobbyMembers;
}

public class CDNFileInfo
{
    /// <summary>
    /// Holds the byte count as text, and may be empty.
    /// </summary>
    public string md5;
    public string name;
    public string size;
}
