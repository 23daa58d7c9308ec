/*
 * Checks whether the main DLL and the downloadable resources differ from the server's copies,
 * queues each needed download as a PeerItem and runs the downloads one at a time.
 * CheckUpdate(serverConfig, infoList) must run first: it stores the server manifest JSON and the
 * file info list that later steps read by fixed index. peerItems is the shared queue, and its head
 * is always the item being fetched. BeginDownLoad starts the head item, and OnDownloadFinished
 * removes it on success, acts on its type and calls BeginDownLoad again. When the queue is empty,
 * the saved version data is written.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;

public class ResourcesUpdateCheck : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awoken instance.
    /// </summary>
    public static ResourcesUpdateCheck Ins;
    
    /// <summary>
    /// Read by position: entry 1 gives the main DLL's MD5 and size, and entries 0 and 2 are
    /// returned by the zip and game-words getters.
    /// </summary>
    private List<UpdateFileInfo> serverFileInfoList;

    private System.Collections.Generic.Dictionary<string, VersionInfoBig> bigDic;

    /// <summary>
    /// The same name is used for the local path, the CDN URL and the saved file, so switching
    /// IsProgramerUse switches all three together.
    /// </summary>
    public string MainDllFileName
    {
        get
        {
            if (InitData.Instance.IsProgramerUse)
            {
                return "MainDllTest.dll.bytes.core";
            }
            else
            {
                return "MainDll.dll.bytes.core";
            }
        }
    }

    public string GameBaseConfigName
    {
        get{ return "GameBaseConfig.zip";}
    }

    public string GameWordsConfigName
    {
        get{ return "GameWordsConfig.zip";}
    }

    private void Awake()
    {
        Ins = this;
    }

    string serverConfigVal;
    string localConfigVal;

    /// <summary>
    /// Sum of the sizes of every queued item, including the fixed estimates for the zip files. It
    /// is the denominator of the progress ratio in Refresh.
    /// </summary>
    int totalSize = 0;
    int totalResourcesSize = 0;

    /// <summary>
    /// Bytes of completed items, counted when OnDownloadFinished removes an item. CheckResourcesIE
    /// resets it to zero.
    /// </summary>
    int hasDownloadSize = 0;
    /// <summary>
    /// FIFO download queue. An item is removed only after a successful download, so a failed item
    /// stays at the head and is tried again.
    /// </summary>
    List<PeerItem> peerItems = new List<PeerItem>();
    PeerItem curDownloadPeer = null;

    Dictionary<string, MyFileInfo> serverInfoDic = new Dictionary<string, MyFileInfo>();
    Dictionary<string, MyFileInfo> localInfoDic = new Dictionary<string, MyFileInfo>();
    /// <summary>
    /// Resource files finished since the last CheckSave flush, keyed by name. Dictionary.Add throws
    /// if the same name completes twice before a flush.
    /// </summary>
    Dictionary<string, MyFileInfo> hasDownloadFileDic = new Dictionary<string, MyFileInfo>();
    int hasDownloadResourcesSize = 0;
    /// <summary>
    /// Keeps BeginDownLoad from starting a second transfer while one is running. It must be cleared
    /// before BeginDownLoad is called again.
    /// </summary>
    private bool isDownloading;
    private bool MyBaseConfigZip;
    private bool MyGameWords;
    /// <summary>
    /// Path the main DLL is loaded from. CheckMainDll sets it, and ReadMainDll uses it.
    /// </summary>
    string readPath;
    /// <summary>
    /// Clearing peerItems before the checks keeps items from an earlier call from being downloaded
    /// again.
    /// </summary>
    public void CheckUpdate(string serverConfig, List<UpdateFileInfo> infoList)
    {
        serverConfigVal = serverConfig;
        serverFileInfoList = infoList;

        for (int i = 0; i < infoList.Count; i++)
        {
            Debug.LogError("infoList[i].name=" + infoList[i].name + "infoList[i].md5=" + infoList[i].md5);
        }

        peerItems.Clear();
        CheckUpdate();
    }

    /// <summary>
    /// The main DLL check runs first, so its item is at the head of the queue when
    /// CheckGameBaseConfig calls BeginDownLoad.
    /// </summary>
    public void CheckUpdate()
    {
        if (CheckMainDll())
        {
            UnityEngine.Debug.Log("需要下载maindll");
        }
        else
        {
            UnityEngine.Debug.Log("不需要下载maindll");

        }
        if (CheckGameBaseConfig())
        {
            UnityEngine.Debug.Log("需要下载配置");
        }
        else
        {
            UnityEngine.Debug.Log("不需要下载配置");
        }
    }

    /// <summary>
    /// Overall progress adds the finished bytes to the current item's share, divided by totalSize.
    /// For example, 500 finished plus 0.5 × 1000 over a total of 2000 gives 0.5.
    /// </summary>
    public void Refresh(float progress)
    {
        if (curDownloadPeer != null)
        {
            float pro = (hasDownloadSize + progress * curDownloadPeer.size) * 1.0f / totalSize;
            string name = curDownloadPeer.fileName;
            name = name.Replace(".ab",string.Empty);
            name = name.Substring(name.LastIndexOf(".")+1);
        }
    }

    /// <summary>
    /// 检测MainDll
    /// </summary>
    public bool CheckMainDll()
    {
        UnityEngine.Debug.Log("对比maindll");
        readPath = null;
        bool IsNeedDownLoad = false;
        // The download directory is checked first because it holds any copy fetched in an earlier
        // run.
        string mainDllFile = GameTools.StreamingAssetsPathDownloadCreatPath + MainDllFileName;
        if (!InitData.Instance.IsLocalTest)
        {
            // On Android and iOS a copy shipped in the build is also tried. Whichever copy matches
            // the server MD5 becomes readPath, and a download is queued only when neither matches.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)//IOS 或者android
            {
                IsNeedDownLoad = CheckIfNeedDownload(mainDllFile);
                if (IsNeedDownLoad)
                {
                    mainDllFile = GameTools.StreamingAssetsBuildInPath + MainDllFileName;
                    IsNeedDownLoad = CheckIfNeedDownload(mainDllFile);
                    if (!IsNeedDownLoad)
                    {
                        readPath = mainDllFile;
                    }
                }
                else
                {
                    readPath = mainDllFile;
                }
            }
            else
            {
                IsNeedDownLoad = CheckIfNeedDownload(mainDllFile);
                if (!IsNeedDownLoad)
                {
                    readPath = mainDllFile;
                }
            }
        }
        
        // When IsLocalTest is set, IsNeedDownLoad stays false and readPath stays null. ReadMainDll
        // then takes its local-test branch, which does not use readPath.
        if (IsNeedDownLoad)
        {
            // Points readPath at the file that the queued download will save, so ReadMainDll loads
            // the new copy after it arrives.
            readPath = GameTools.StreamingAssetsPathDownloadCreatPath + MainDllFileName;
            UpdateFileInfo mainDllInfo = GetServerMainDllInfo();
            PeerItem peer = new PeerItem();
            // The random query value makes every request URL different, so caches do not return an
            // older copy.
            peer.url = AddressManager.ins.CDNUrl + "/" + AddressManager.ins.DynamicUri + "/" + MainDllFileName+"?random="+Random.Range(int.MinValue, int.MaxValue);
            peer.fileName = MainDllFileName;
            peer.saveDir = ResourcesDownloader.StreamingAssetsPathDownloadCreatPath;
            peer.downloadType = DownloadType.MainDll;
            peer.callBack = OnDownloadFinished;
            // The server gives size as text, so it must hold integer digits for int.Parse to
            // succeed.
            peer.size = int.Parse(mainDllInfo.size);
            peerItems.Add(peer);
        }
        else
        {
            ReadMainDll();
        }

        return IsNeedDownLoad;
    }

    UpdateFileInfo GetServerMainDllInfo()
    {
        if (serverFileInfoList != null)
        {
            return serverFileInfoList[1];
        }
        return null;
    }

    /// <summary>
    /// Returns true when the file is missing or its MD5 differs from entry 1 of the server list.
    /// The comparison is always against the main DLL entry.
    /// </summary>
    bool CheckIfNeedDownload(string file)
    {
        if (System.IO.File.Exists(file))
        {
                string fileMD5 = GameTools.GetMD5(file);
                string info = serverFileInfoList[1].md5;
                if (!fileMD5.Equals(info))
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
    /// Always queues the config zip with an estimated size and starts the download. The result is
    /// true whatever the local state is.
    /// </summary>
    public bool CheckGameBaseConfig()
    {
        PeerItem peer = new PeerItem();
        peer.url = AddressManager.ins.CDNUrl + "/" + GameBaseConfigName+"?random="+Random.Range(int.MinValue, int.MaxValue);
        Debug.LogError("下载配置文件:" + peer.url);
        peer.fileName = GameBaseConfigName;
        peer.saveDir = ResourcesDownloader.StreamingAssetsPathDownloadCreatPath;
        peer.downloadType = DownloadType.BaseConfigZip;
        peer.callBack = OnDownloadFinished;
        // This fixed estimate is what gets added to totalSize and hasDownloadSize, not the real
        // file size.
        peer.size = 1000000;
        peerItems.Add(peer);
        BeginDownLoad();
        return true;
    }

    UpdateFileInfo GetServerZipInfo()
    {
        if (serverFileInfoList != null)
        {
            return serverFileInfoList[0];
        }
        return null;
    }

    //随机名字文本

    public bool CheckRandomNameWords()
    {
        PeerItem peer = new PeerItem();
        peer.url = AddressManager.ins.CDNUrl + "/" + GameWordsConfigName+"?random="+Random.Range(int.MinValue, int.MaxValue);
        peer.fileName = GameWordsConfigName;
        peer.saveDir = GameTools.StreamingAssetsPathDownloadCreatPath;
        peer.downloadType = DownloadType.GameWords;
        peer.callBack = OnDownloadFinished;
        peer.size = 10000000;
        peerItems.Add(peer);
        BeginDownLoad();
        return true;
    }

    UpdateFileInfo GetServerGameWordsInfo()
    {
        if (serverFileInfoList != null)
        {
            return serverFileInfoList[2];
        }
        return null;
    }

    public static string CurVersionName
    {
        get;
        set;
    }

    /// <summary>
    /// Per-platform file holding the last server manifest JSON that was saved, which is compared
    /// against the new one.
    /// </summary>
    public static string LocalConfigValName
    {
        get
        {
            return GameTools.StreamingAssetsPathDownloadCreatPath + GameTools.GetRunTimePlatformName() + "_configValName.txt";
        }
    }

    static string LocalConfigVersionKey
    {
        get
        {
            return "GameMoLingResourcesUpdateKeys";
        }
    }

    static string LocalConfigVersionName
    {
        get
        {
            return GameTools.StreamingAssetsPathDownloadCreatPath + GameTools.GetRunTimePlatformName() + "_configVersionName.txt";
        }
    }

    /// <summary>
    /// Fills localInfoDic and serverInfoDic. If the saved manifest equals the server one, both stay
    /// as they are and nothing new is queued. If it is empty, only the server side is parsed, so
    /// every server file counts as missing. If there is no saved manifest, the saved version name
    /// is used to download that version's manifest, and the method returns early so the callback
    /// can continue.
    /// </summary>
    void CheckResources()
    {
        if (InitData.Instance.IsCheckResUpdate)
        {
            if (System.IO.File.Exists(LocalConfigValName))
            {
                localConfigVal = System.IO.File.ReadAllText(LocalConfigValName);
                if (!string.IsNullOrEmpty(localConfigVal))
                {
                    if (!localConfigVal.Equals(serverConfigVal))
                    {
                        localInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(localConfigVal);
                        serverInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(serverConfigVal);
                    }
                }
                else
                {
                    serverInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(serverConfigVal);
                }
            }
            else
            {
                string localConfigVersion = null;
                if (System.IO.File.Exists(LocalConfigVersionName))
                {
                    localConfigVersion = System.IO.File.ReadAllText(LocalConfigVersionName);
                }
                else
                {
                    GameSaverManager.DeleteKey(LocalConfigVersionKey, false);
                    if (GameSaverManager.HasKey(LocalConfigVersionKey, false))
                    {
                        localConfigVersion = GameSaverManager.GetString(LocalConfigVersionKey, false);
                    }
                }

                if (string.IsNullOrEmpty(localConfigVersion))
                {
                    serverInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(serverConfigVal);
                }
                else
                {
                    // Builds the URL of the old version's manifest as
                    // dynamic/version/platform/version.txt on the CDN.
                    string serverLocalConfigName = AddressManager.ins.CDNUrl + "/dynamic/" + localConfigVersion + "/" + GameTools.GetRunTimePlatformName() + "/" + localConfigVersion + ".txt"+"?random="+Random.Range(int.MinValue, int.MaxValue);
                    ResourcesDownloader.Ins.DownloadTxt(OnDownloadLocalConfigFinished, serverLocalConfigName);
                    return;
                }
            }
        }

        ReadLocalABInfoPackedInResources();  
    }

    /// <summary>
    /// objs[0] is the request state and objs[1] the downloaded text. A matching manifest is saved
    /// at once, a different one is parsed next to the server's, and a failed request leaves only
    /// the server side, so all files are queued.
    /// </summary>
    void OnDownloadLocalConfigFinished(params object[] objs)
    {
            WWWState state = (WWWState)objs[0];


            bool isSuccess = GameTools.CheckWWW(state);
            if(isSuccess)
            {
                localConfigVal = objs[1].ToString();
                if (localConfigVal == serverConfigVal)
                {
                    Save();
                }
                else
                {
                    localInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(localConfigVal);
                    serverInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(serverConfigVal);
                }
            }
            else
            {
                serverInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(serverConfigVal);
            }

        ReadLocalABInfoPackedInResources();
    }
    /// <summary>
    /// Merges the manifest packed in Resources into localInfoDic. A packed entry is added when the
    /// file is missing from the local manifest or its MD5 differs, so files shipped in the build
    /// count as present. The queueing coroutine then starts.
    /// </summary>
    void ReadLocalABInfoPackedInResources()
    {
        if (InitData.Instance.IsCheckResUpdate)
        {
            TextAsset textAsset = Resources.Load("LocalABInfoForUpdate/LocalABInfoForUpdate") as TextAsset;
            if (textAsset != null)
            {
                string text = textAsset.text;
                if (text != null)
                {
                    Dictionary<string, MyFileInfo> localPackedResourcesInfoDic = JsonUtil.DeserializeObject<Dictionary<string, MyFileInfo>>(text);
                    foreach (var kvp in localPackedResourcesInfoDic)
                    {
                        MyFileInfo info = kvp.Value;
                        if (!localInfoDic.ContainsKey(info.name) || (localInfoDic.ContainsKey(info.name) && localInfoDic[info.name].md5 != info.md5))
                        {
                            localInfoDic[kvp.Key] = info;
                        }
                    }
                }
            }
        }

        StartCoroutine(CheckResourcesIE());
    }

    /// <summary>
    /// First totals the sizes of items already queued. It then queues every server file whose name
    /// is missing locally or whose MD5 differs, and adds up its size by category. It yields now and
    /// then so long lists are spread over several frames.
    /// </summary>
    IEnumerator CheckResourcesIE()
    {
        int d3Size = 0;
        int d2Size = 0;
        int uiSize = 0;
        int totalCount = 0;
        totalResourcesSize = 0;
        totalSize = 0;
        if (peerItems.Count > 0)
        {
            for (int i = 0; i < peerItems.Count; ++i)
            {
                PeerItem item = peerItems[i];
                totalSize += item.size;
                if (item.downloadType == DownloadType.MainDll)
                {
                    Debug.Log("MainDll:" + GameTools.FormateSize(item.size));
                }
                if (item.downloadType == DownloadType.BaseConfigZip)
                {
                    Debug.Log("BaseConfigZip:" + GameTools.FormateSize(item.size));
                }
                if (item.downloadType == DownloadType.GameWords)
                {
                    Debug.Log("GameWords:" + GameTools.FormateSize(item.size));
                }
                totalCount++;
                // With i % 50, the coroutine yields at i = 0 and then at every fiftieth item after
                // that.
                if (i % 50 == 0)
                    yield return 1;
            }
        }

        foreach (var kvp in serverInfoDic)
        {
            MyFileInfo info = kvp.Value;
            if (!localInfoDic.ContainsKey(info.name) || (localInfoDic.ContainsKey(info.name) && localInfoDic[info.name].md5 != info.md5))
            {
                MakePeerItem(info);
                // Categories are tested in order, so a name containing both "2d" and "3d" is
                // counted only under 2d.
                if (info.name.Contains("2d"))
                {
                    d2Size += info.size;
                }
                else if (info.name.Contains("3d"))
                {
                    d3Size += info.size;
                }
                else if (info.name.Contains("ui"))
                {
                    uiSize += info.size;
                }
                totalSize += info.size;
                totalResourcesSize += info.size;
                totalCount++;
                if (totalCount % 100 == 0)
                    yield return 1;
            }
        }

        hasDownloadSize = 0;
    }

    /// <summary>
    /// Starts the head item according to its type. Zip types go through DownLoadFileWithZip, and
    /// resource files are saved under GameTools.FormateName. When the queue is empty, the version
    /// data is saved instead.
    /// </summary>
    public void BeginDownLoad()
    {
        if (peerItems.Count > 0)
        {
            if (!isDownloading)
            {
                isDownloading = true;
                curDownloadPeer = peerItems[0];
                switch (curDownloadPeer.downloadType)
                {
                    case DownloadType.MainDll:
                        ResourcesDownloader.Ins.DownloadFileSave(curDownloadPeer.url, curDownloadPeer.fileName,
                            curDownloadPeer.saveDir, curDownloadPeer.callBack);
                        break;
                    case DownloadType.Resources:
                        ResourcesDownloader.Ins.DownloadFileSave(curDownloadPeer.url, GameTools.FormateName(curDownloadPeer.fileName),
                            curDownloadPeer.saveDir, curDownloadPeer.callBack);
                        break;
                    case DownloadType.BaseConfigZip:
                        ResourcesDownloader.Ins.DownLoadFileWithZip(curDownloadPeer.url, curDownloadPeer.fileName,
                            curDownloadPeer.saveDir, curDownloadPeer.callBack);
                        break;
                    case DownloadType.GameWords:
                        ResourcesDownloader.Ins.DownLoadFileWithZip(curDownloadPeer.url, curDownloadPeer.fileName,
                            curDownloadPeer.saveDir, curDownloadPeer.callBack);
                        break;
                }
            }
        }
        else
        {
            Save();
            OnAllFinished();
        }
    }

    /// <summary>
    /// Stores the server manifest and the current version name in files, and the version name in
    /// saved preferences as well. This is what the next run's CheckResources compares against.
    /// </summary>
    void Save()
    {
        if (InitData.Instance.IsCheckResUpdate)
        {
            GameTools.WriteTxtFile(serverConfigVal, LocalConfigValName);
            GameTools.WriteTxtFile(CurVersionName, LocalConfigVersionName);
            GameSaverManager.SetString(LocalConfigVersionKey, CurVersionName, false);
        }
    }

    void OnAllFinished()
    {
    }
    
    /// <summary>
    /// objs[0] holds the error text, and an empty value means success. On error the same head item
    /// is started again. On success it is removed and its size counted before the type-specific
    /// step. isDownloading is cleared last so BeginDownLoad will start the next item.
    /// </summary>
    void OnDownloadFinished(params object[] objs)
    {
        if (objs != null && objs.Length > 0)
        {
            string error = objs[0].ToString();
            //调度错误
            if (!string.IsNullOrEmpty(error))
            {
                Debug.Log(error);
                isDownloading = false;
                BeginDownLoad();
            }
            else
            {
                peerItems.Remove(curDownloadPeer);
                hasDownloadSize += curDownloadPeer.size;
                switch (curDownloadPeer.downloadType)
                {
                    case DownloadType.MainDll:
                        ReadMainDll();
                        break;
                    case DownloadType.BaseConfigZip:
                        Debug.LogError("配置文件下载成功");
                        ProduAndConsManager.Instance.DeCompressGameBaseConfig(GameTools.StreamingAssetsPathDownloadCreatPath + GameBaseConfigName);
                        break;
                    case DownloadType.GameWords:
                        Debug.LogError("aaaaaaa");
                        MyGameWords = true;
                        MonoManager.Ins.CallFuncWithSingleInstance("ClientGameWords", "Init");
                        break;
                    case DownloadType.Resources:
                        // Unpacks the saved resource into the download directory. The item is
                        // recorded through fileInfo, which only the MyFileInfo overload of
                        // MakePeerItem sets.
                        GameTools.Decompress(GameTools.StreamingAssetsPathDownloadCreatPath + GameTools.FormateName(curDownloadPeer.fileName), GameTools.StreamingAssetsPathDownloadCreatPath, string.Empty);
                        hasDownloadFileDic.Add(curDownloadPeer.fileInfo.name, curDownloadPeer.fileInfo);
                        hasDownloadResourcesSize += curDownloadPeer.size;
                        CheckSave();
                        break;
                }
                isDownloading = false;
                BeginDownLoad();
            }

            
        }
    }

    /// <summary>
    /// Writes finished resources into the local manifest only when the total resource size is over
    /// 4000 and more than 2048 has finished since the last write. For example, with a total of
    /// 10000, finishing 1500 and then 1000 gives 2500 and triggers a write. A restarted update can
    /// then skip files that are already done.
    /// </summary>
    void CheckSave()
    {
        if (totalResourcesSize > 4000 && hasDownloadResourcesSize > 2048)
        {
            foreach (MyFileInfo info in hasDownloadFileDic.Values)
            {
                if (localInfoDic.ContainsKey(info.name))
                {
                    localInfoDic.Remove(info.name);
                }

                localInfoDic.Add(info.name, info);
            }

            localConfigVal = JsonUtil.SerializeObject(localInfoDic);
            System.IO.File.WriteAllText(LocalConfigValName, localConfigVal);

            hasDownloadResourcesSize = 0;
            hasDownloadFileDic.Clear();
        }
    }
    
    /// <summary>
    /// In local test it loads the first name in dllNames. Otherwise it calls
    /// ResourcesTools.ReadMainDllToMemory with readPath. InitBase.Init then runs, and GameStart is
    /// scheduled one second later through Invoke by method name.
    /// </summary>
    void ReadMainDll()
    {
        if(InitData.Instance.IsLocalTest)
        {
            MonoManager.Ins.InitDll(MonoManager.Ins.dllNames[0]);
        }
        else
        {
            MonoManager.Ins.CallStaicFunc("ResourcesTools", "ReadMainDllToMemory",new ParamData(typeof(string),readPath));
        }
        
        InitData.Instance.CanLaunchMainDllUpdate = true;
        MonoManager.Ins.CallFuncWithSingleInstance("InitBase", "Init");
        Invoke("PushStartGame", 1);

        // Set right after PushStartGame is scheduled, so it becomes true about one second before
        // GameStart runs.
        InitData.Instance.HasMainDllReadFinished = true;
    }

    void PushStartGame()
    {
        MonoManager.Ins.CallFuncWithSingleInstance("GameAdjust","GameStart");
    }
    
    /// <summary>
    /// 通知读深游戏 - 现在弃用
    /// </summary>
    void ReadNameWords()
    {
        StartCoroutine(WaitReadNameWords());
    }

    /// <summary>
    /// Checks once per frame until ReadMainDll sets CanLaunchMainDllUpdate, so ClientGameWords.Init
    /// runs after InitBase.Init.
    /// </summary>
    IEnumerator WaitReadNameWords()
    {
        while (!InitData.Instance.CanLaunchMainDllUpdate)
        {
            yield return 1;
        }

        MonoManager.Ins.CallFuncWithSingleInstance("ClientGameWords", "Init");
    }

    // 计算文件的MD5值
    string GetMD5(string path)
    {
        MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        byte[] result = md5Provider.ComputeHash(fs);
        string fileMD5 = System.BitConverter.ToString(result);
        fs.Close();
        return fileMD5;
    }
    
    /// <summary>
    /// Builds the URL from DynamicUri and the file name with ".ab" appended, and leaves fileInfo
    /// unset.
    /// </summary>
    void MakePeerItem(VersionInfo info)
    {
        PeerItem peer = new PeerItem();
        peer.downloadType = DownloadType.Resources;
        peer.url = AddressManager.ins.CDNUrl + "/" + AddressManager.ins.DynamicUri + "/" + info.fileName +".ab"+"?random="+Random.Range(int.MinValue, int.MaxValue);
        peer.fileName = info.fileName+".ab";
        peer.saveDir = GameTools.StreamingAssetsPathDownloadCreatPath;
        peer.callBack = OnDownloadFinished;
        peer.size = info.size;
        peerItems.Add(peer);
    }
    
    /// <summary>
    /// The URL includes the file's own version and the platform name. fileInfo is set so the
    /// success handler can record the file in hasDownloadFileDic.
    /// </summary>
    void MakePeerItem(MyFileInfo info)
    {
        PeerItem peer = new PeerItem();
        peer.downloadType = DownloadType.Resources;
        peer.url = AddressManager.ins.CDNUrl + "/dynamic/" + info.version + "/" + GameTools.GetRunTimePlatformName() + "/" + GameTools.FormateName(info.name)+"?random="+Random.Range(int.MinValue, int.MaxValue);
        peer.fileName = info.name;
        peer.saveDir = GameTools.StreamingAssetsPathDownloadCreatPath;
        peer.callBack = OnDownloadFinished;
        peer.size = info.size;
        peer.fileInfo = info;
        peerItems.Add(peer);
    }
}

/*
ResourcesUpdateCheck
    读取配置文件
    检查更新
 */
public class VersionInfoBig
{
    public string fileName;
    public string md5;
    public int size;
    public List<VersionInfo> list;
}
