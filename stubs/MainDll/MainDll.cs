// Stand-in for the hot-update assembly ("MainDll"): the classes the scripts call by name through MonoManager, each with the
// static GetInstance MonoManager.GetSingleInstance calls. Each logs its call and hands control on where the game would.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InitBase
{
    static readonly InitBase instance = new InitBase();
    public static InitBase GetInstance() { return instance; }

    /// <summary>The client config files, taken from InitData once each.</summary>
    public readonly Dictionary<string, string> ClientConfig = new Dictionary<string, string>();

    public void Init() { Debug.Log("[MainDll] InitBase.Init"); }

    public void InitClientConfig()
    {
        foreach (string key in new List<string>(InitData.Instance.GetClientDataContent().Keys))
            ClientConfig[key] = InitData.Instance.GetClientConfigData(key);
        Debug.Log("[MainDll] InitBase.InitClientConfig: " + string.Join(", ", ClientConfig.Keys));
    }
}

public class GameAdjust
{
    static readonly GameAdjust instance = new GameAdjust();
    public static GameAdjust GetInstance() { return instance; }

    public void GameStart() { Debug.Log("[MainDll] GameAdjust.GameStart"); }
}

public class SdkExternalFacade
{
    static readonly SdkExternalFacade instance = new SdkExternalFacade();
    public static SdkExternalFacade GetInstance() { return instance; }

    /// <summary>Starts the SDKs; their ready callback, a frame later (InitData sets None after this call), moves the game on to connect.</summary>
    public void Init(int osType)
    {
        Debug.Log("[MainDll] SdkExternalFacade.Init(" + osType + ")");
        MonoManager.Ins.StartCoroutine(OnSdkReady());
    }

    IEnumerator OnSdkReady()
    {
        yield return null;
        Debug.Log("[MainDll] SDK ready");
        InitData.Instance.state = GameState.ConnectGame;
    }
}

public class GameManager
{
    static readonly GameManager instance = new GameManager();
    public static GameManager GetInstance() { return instance; }

    /// <summary>On the game server's CONNECTION message the game goes on to log in.</summary>
    public void Connect()
    {
        Debug.Log("[MainDll] GameManager.Connect");
        MonoManager.Ins.RegCallBack(OnConnected, "MsgCallBack_" + (int)SocketMsgType.CONNECTION, false);
        GameSocketManager.Instance.Connect();
    }

    /// <summary>The chat server's CONNECTION comes through the same key: only the game server's address counts.</summary>
    void OnConnected(params object[] objs)
    {
        if (objs[0].ToString() != AddressManager.ins.ServerAddress + ":" + AddressManager.ins.ServerPort) return;
        Debug.Log("[MainDll] connected: " + objs[0]);
        InitData.Instance.state = GameState.LoginGame;
    }

    public void GameLogin()
    {
        Debug.Log("[MainDll] GameManager.GameLogin");
        GameSocketManager.Instance.getMsgCallBack -= OnLoginAnswer;
        GameSocketManager.Instance.getMsgCallBack += OnLoginAnswer;
        LoginLogicManager.Ins.Login();
    }

    /// <summary>Only the LOGIN answer goes to LoginSuccessCallBack, once per login.</summary>
    void OnLoginAnswer(Message msg)
    {
        if (msg.msgType != SocketMsgType.LOGIN) return;
        GameSocketManager.Instance.getMsgCallBack -= OnLoginAnswer;
        LoginLogicManager.Ins.LoginSuccessCallBack(msg);
    }

    public void ReConnect()
    {
        Debug.Log("[MainDll] GameManager.ReConnect");
        GameSocketManager.Instance.Connect();
    }
}

public class ClientLanguage
{
    static readonly ClientLanguage instance = new ClientLanguage();
    public static ClientLanguage GetInstance() { return instance; }

    static readonly Dictionary<string, string> words = new Dictionary<string, string>
    {
        { "Tank_tip_1", "二维码已保存到相册" },
    };

    /// <summary>The text for a key; the key itself when there is none.</summary>
    public string GetLanguage(string key)
    {
        string text;
        return words.TryGetValue(key, out text) ? text : key;
    }
}

public class ClientGameWords
{
    static readonly ClientGameWords instance = new ClientGameWords();
    public static ClientGameWords GetInstance() { return instance; }

    public void Init() { Debug.Log("[MainDll] ClientGameWords.Init"); }
}
