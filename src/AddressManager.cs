/*
 * Fetches the lobby server list at startup and keeps the chosen server's addresses in fields that
 * other code reads through the static instance. Awake stores the instance and starts a coroutine.
 * The coroutine downloads firstUrl with the language name appended, parses the JSON into
 * FirstUrlFeedBack and picks the default lobby entry. It then copies that entry's addresses,
 * derives the config URLs, and moves InitData to GetSecretVal. On a download error it stops early,
 * so the fields keep their Inspector values and the state does not change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AddressManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other classes, such as GameMainManager, write and read addresses through it.
    /// </summary>
    public static AddressManager ins;
    public string firstUrl;//第一个接口
    public string ServerAddress;
    public int ServerPort;
    public string ConfigAddress;
    public string CDNUrl;
    public string DynamicUri;
    public string CheckMd5Address;
    public string UploadHeadPicURL;// 上传头像
    public string DownloadHeadPicURL;// 下载头像
    public string MachinePicDownloadURL;// 下载机体照片

    /// <summary>
    /// 聊天地址
    /// </summary>
    public string ChatSysURL;
    /// <summary>
    /// 聊天端口
    /// </summary>
    public string ChatSysPort;

    public string securityDllDownloadAddr;
    /// <summary>
    /// 服务器维护状态
    /// </summary>
    public int status;

    private LanguageType _languageType;
    private FirstUrlFeedBack firstUrlFeedBack;// 第一个公共接口返回

    void Awake()
    {
        ins = this;
        FirstUrl(LanguageType.SIMPLIFIED_CHINESE);
    }

    private void FirstUrl(LanguageType language)
    {
        // Stored so the coroutine can append it to firstUrl. Concatenating an enum yields its
        // name, so SIMPLIFIED_CHINESE is sent as that literal text.
        _languageType = language;
        StartCoroutine(GetFirstUrl());
    }

    IEnumerator GetFirstUrl()
    {
        Debug.LogError("FirstUrl:" + ins.firstUrl + ins._languageType);
        var www = new WWW(ins.firstUrl + ins._languageType);
        yield return www;
        Debug.LogError("==>> GetFirstUrl www.text:" + www.text);
        if (www.error != null)
        {
            Debug.LogError("first url error:" + www.error);
            yield break;
        }
        firstUrlFeedBack = JsonUtil.DeserializeObject<FirstUrlFeedBack>(www.text);
        LobbyMember lobby = GetNowLobby();
        ins.CDNUrl = lobby.cdnAddr;
        // Both config URLs are derived from the CDN root: a cdnAddr of X gives
        // X/GameBaseConfig.zip here and X/BaseConfig.txt two lines below.
        ins.ConfigAddress = lobby.cdnAddr + "/GameBaseConfig.zip";
        ins.ServerAddress = lobby.addr;
        ins.ServerPort = lobby.port;
        ins.CheckMd5Address = lobby.cdnAddr + "/BaseConfig.txt";
        MachinePicDownloadURL = lobby.machinePicDownloadAddr;
        ins.securityDllDownloadAddr = lobby.securityDllDownloadAddr;
        ins.ChatSysURL = lobby.chatAddr;
        ins.ChatSysPort = lobby.chatPort;
        Debug.LogError("获取地址成功");
        InitData.Instance.state = GameState.GetSecretVal;
    }

    /// <summary>
    /// 找默认地址
    /// </summary>
    /// <returns></returns>
    LobbyMember GetNowLobby()
    {
        List<LobbyMember> lobbyMembers = firstUrlFeedBack.msg.lobbyMembers;
        // Scans in list order and returns the first member flagged wasDefaultServer; it returns
        // null when none is flagged or the list is empty.
        for (int i = 0; i < lobbyMembers.Count; i++)
        {
            if (lobbyMembers[i].wasDefaultServer)
                return lobbyMembers[i];
        }
        return null;
    }
}

/// <summary>
/// 公共接口返回
/// </summary>
public class FirstUrlFeedBack
{
    public int error;
    public FirstUrlMsg msg;
}
public class FirstUrlMsg
{
    public string version;
    public List<LobbyMember> lobbyMembers;
    public string gameLock;
}

public class LobbyMember
{
    public string addr;
    public string cdnAddr;
    public string iconDownloadAddr;
    public string iconUploadAddr;
    public string name;
    public int port;
    public string securityDllDownloadAddr;
    public int serverId;
    public int status;
    public Boolean wasDefaultServer;

    public string machinePicDownloadAddr;
    public string chatAddr;
    public string chatPort;
}
