/*
 * MonoBehaviour singleton that builds the login request and reacts to its success. Awake registers
 * the instance and replaces the default session id with a random one. Login serializes fixed test
 * credentials, the GPS text and a region code from GetNeedCountry to JSON and sends them over
 * GameSocketManager. LoginSuccessCallBack then schedules Join, which connects the chat socket 0.1
 * s later. mCountry and mProvice should be set before Login, or the region code falls back to
 * "UnknownArea".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class LoginLogicManager : MonoBehaviour {

	/// <summary>
	/// /各种赋值
	/// </summary>
	private string country = string.Empty;
    public string mGPS { get; set; }
    /// <summary>
    /// country starts empty, so GetNeedCountry reports "UnknownArea" until this is set. Setting it
    /// to null would make country.Equals throw NullReferenceException.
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

	/// <summary>
	/// Ins stays null until this Awake runs, so nothing may use Ins earlier. A second instance's
	/// Awake would replace the reference.
	/// </summary>
	private void Awake()
	{
		ins = this;

        ins.Init();
	}

	private void Init()
	{
		// Range with int arguments excludes the upper bound, so ids run from "dev_0" to "dev_999".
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



        // Builds the JSON from the post data and sends it with the LOGIN message type.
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
		// Invoke finds Join by its name string, so renaming Join without changing this string
		// silently stops the chat connection.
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


        // The country must equal "中国" exactly to get a province code, e.g. mProvice "浙江省" gives
        // "china;zhejiang". An empty country gives "UnknownArea", and any other country is
        // returned unchanged.
        if (country.Equals("中国"))
        {
            string province= "UnknownArea";
            switch (mProvice)
            {
                case "北京市":
                    province = "beijing";
                    break;
                case "天津市":
                    province = "tianjun";
                    break;
                case "河北省":
                    province = "hebei";
                    break;
                case "山西省":
                    province = "shanxi";
                    break;
                case "江苏省":
                    province = "jiangsu";
                    break;
                case "内蒙古自治区":
                    province = "neimenggu";
                    break;
                case "辽宁省":
                    province = "liaoning";
                    break;
                case "吉林省":
                    province = "jilin";
                    break;
                case "黑龙江省":
                    province = "heilongjiang";
                    break;
                case "上海市":
                    province = "shanghai";
                    break;
                case "浙江省":
                    province = "zhejiang";
                    break;
                case "安徽省":
                    province = "anhui";
                    break;
                case "福建省":
                    province = "fujian";
                    break;
                case "江西省":
                    province = "jiangxi";
                    break;
                case "山东省":
                    province = "shandong";
                    break;
                case "河南省":
                    province = "henan";
                    break;
                case "湖北省":
                    province = "hubei";
                    break;
                case "湖南省":
                    province = "hunan";
                    break;
                case "广东省":
                    province = "guangdong";
                    break;
                case "广西壮族自治区":
                    province = "guangxi";
                    break;
                case "海南省":
                    province = "hainan";
                    break;
                case "重庆市":
                    province = "chongqing";
                    break;
                case "四川省":
                    province = "sichuan";
                    break;
                case "贵州省":
                    province = "guizhou";
                    break;
                case "云南省":
                    province = "yunnan";
                    break;
                case "西藏自治区":
                    province = "xizang";
                    break;
                case "陕西省":
                    province = "shannxi";
                    break;
                case "甘肃省":
                    province = "gansu";
                    break;
                case "青海省":
                    province = "qinghai";
                    break;
                case "宁夏回族自治区":
                    province = "ningxia";
                    break;
                case "新疆维吾尔自治区":
                    province = "xinjian";
                    break;
                case "台湾省":
                    province = "taiwan";
                    break;
                
                default:
                    
                    // Provinces not in the table, including a null mProvice, end here and return
                    // "UnknownArea" without the china prefix.
                    return "UnknownArea";
                    
                   
            }
            
            // Joins the prefix and the province with a semicolon, e.g. "广东省" → "china;guangdong".
            return "china"+";"+province;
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
