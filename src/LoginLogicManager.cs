using UnityEngine;
using System;
using System.Collections.Generic;
/// <summary>
/// Singleton component that builds and sends the login request and turns the reported country and
/// province into the region code the server expects.
/// </summary>
public class LoginLogicManager : MonoBehaviour {

	/// <summary>
	/// /各种赋值
	/// </summary>
	private string country = string.Empty;
    public string mGPS { get; set; }
    /// <summary>
    /// The backing field starts as an empty string, which GetNeedCountry treats as "no GPS".
    /// Assigning null here makes the Equals calls in GetNeedCountry throw.
    /// </summary>
    public string mCountry { get {return country; }set {country = value; } }

    public string mProvice { get;  set; }
    private static LoginLogicManager ins;
	#region
	private static Dictionary<string, int> gf;
	#endregion

	/// <summary>
	/// 用来记录服务器开启信息
	/// </summary>
	public string sessionId = "dev_1";

	/// <summary>
	/// @Singleton
	/// </summary>
	public static LoginLogicManager Ins { get { return ins; } }

	private void Awake()
	{
		// The instance is published before Init runs, so Ins is usable once Awake has run. Before
		// that it is null.
		ins = this;

        ins.Init();
	}

	private void Init()
	{
		// Range(int, int) excludes the upper bound, so the id runs from "dev_0" to "dev_999". Two
		// clients can draw the same id.
		int rand = UnityEngine.Random.Range(0, 1000);
		sessionId = "dev_" + rand;
	}

	/// <summary>
	/// 不同平台登录网络请求
	/// </summary>
	public void Login()
	{
        //登陆 Json
        //此处解释一下参数：
        //username 本次测试阶段填随便什么数字
        //distance 定位返回的经纬度用逗号隔开 例如 " 113.21984，22.37033"
        //country 地区编码中国总区 + 两个分号 + 所在省份的浙江省编码，即："china；zhejiang"

        var postdata = new LoginPostData
		{
			jsessionId = sessionId,
			username = "user_1",
			password = "password_1",
			deviceId = "device_1" ,
            distance = mGPS,
            country = GetNeedCountry()

        };



        // JsonUtility serialises only the serialisable fields of LoginPostData. GetNeedCountry has
        // already run when the initialiser above was evaluated.
        var json = JsonUtility.ToJson(postdata);
        Debug.Log(json);
		GameSocketManager.Instance.SendMsg(json, SocketMsgType.LOGIN);
	}

	/// <summary>
	/// 成功回调函数
	/// </summary>
	/// <param name="msg"></param>
	public void LoginSuccessCallBack(Message msg)
	{
        Debug.Log("LoginSuccessCallBack" + msg.receiveData);
		// Invoke looks up "Join" by name on this component, so renaming that method breaks the
		// call silently. The 0.1 s delay runs on scaled time.
		Invoke("Join", 0.1f);

    

    }

	/// <summary>
	/// 登录成功后连接聊天服
	/// </summary>
	void Join()
	{
		GameSocketManager_Chat.Instance.Connect();
	}


	public void fDebug(string arg)
	{
		Debug.Log("[RECEIVE:]" + arg);
	}


    /// <summary>
    ///根据省份返回地区编码
    /// </summary>
    /// <returns></returns>
    public string GetNeedCountry() {


        // Result rules: "中国" with a known province gives "china;<code>", for example 浙江省 gives
        // "china;zhejiang". An unknown or null province gives "UnknownArea" with no "china;"
        // prefix. An empty country also gives "UnknownArea", and any other country is returned
        // unchanged.
        if (country.Equals("中国"))
        {
            string t_proivnce= "UnknownArea";
            // Matching is exact on the full Chinese name, including the 省, 市 or 自治区 suffix. A null
            // mProvice falls to default.
            switch (mProvice)
            {
                case "北京市":
                    t_proivnce = "beijing";
                    break;
                case "天津市":
                    t_proivnce = "tianjun";
                    break;
                case "河北省":
                    t_proivnce = "hebei";
                    break;
                case "山西省":
                    t_proivnce = "shanxi";
                    break;
                case "江苏省":
                    t_proivnce = "jiangsu";
                    break;
                case "内蒙古自治区":
                    t_proivnce = "neimenggu";
                    break;
                case "辽宁省":
                    t_proivnce = "liaoning";
                    break;
                case "吉林省":
                    t_proivnce = "jilin";
                    break;
                case "黑龙江省":
                    t_proivnce = "heilongjiang";
                    break;
                case "上海市":
                    t_proivnce = "shanghai";
                    break;
                case "浙江省":
                    t_proivnce = "zhejiang";
                    break;
                case "安徽省":
                    t_proivnce = "anhui";
                    break;
                case "福建省":
                    t_proivnce = "fujian";
                    break;
                case "江西省":
                    t_proivnce = "jiangxi";
                    break;
                case "山东省":
                    t_proivnce = "shandong";
                    break;
                case "河南省":
                    t_proivnce = "henan";
                    break;
                case "湖北省":
                    t_proivnce = "hubei";
                    break;
                case "湖南省":
                    t_proivnce = "hunan";
                    break;
                case "广东省":
                    t_proivnce = "guangdong";
                    break;
                case "广西壮族自治区":
                    t_proivnce = "guangxi";
                    break;
                case "海南省":
                    t_proivnce = "hainan";
                    break;
                case "重庆市":
                    t_proivnce = "chongqing";
                    break;
                case "四川省":
                    t_proivnce = "sichuan";
                    break;
                case "贵州省":
                    t_proivnce = "guizhou";
                    break;
                case "云南省":
                    t_proivnce = "yunnan";
                    break;
                case "西藏自治区":
                    t_proivnce = "xizang";
                    break;
                case "陕西省":
                    // "shannxi" keeps this entry distinct from 山西省's "shanxi". The server must
                    // accept the spellings exactly as written here.
                    t_proivnce = "shannxi";
                    break;
                case "甘肃省":
                    t_proivnce = "gansu";
                    break;
                case "青海省":
                    t_proivnce = "qinghai";
                    break;
                case "宁夏回族自治区":
                    t_proivnce = "ningxia";
                    break;
                case "新疆维吾尔自治区":
                    t_proivnce = "xinjian";
                    break;
                case "台湾省":
                    t_proivnce = "taiwan";
                    break;
                
                default:
                    
                    t_proivnce="UnknownArea";
                    // This returns early on purpose so the unknown case skips the "china;" prefix.
                    return t_proivnce;
                    
                   
            }
            
            return "china"+";"+t_proivnce;
        }
        else if (country.Equals(string.Empty))//无gps的情况
        {
            return "UnknownArea";

        }
        else {
            return country;
        }


}

}
