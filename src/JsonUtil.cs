/*
 * Thin static wrappers that pass JSON text and objects straight to LitJson's JsonMapper, adding no
 * handling of their own.
 */
using System;
using LitJson;

/// <summary>
/// json序列化和反序列化
/// </summary>
public class JsonUtil
{

	/// <summary>
	/// 反序列化对象
	/// </summary>
	/// <returns>反序列化结构</returns>
	/// <param name="value">序列化字符串</param>
	/// <typeparam name="T">反序列化类型</typeparam>
	public static T DeserializeObject<T>(string value)
	{
		return JsonMapper.ToObject<T>(value);
	}


	
	/// <summary>
	/// 序列化对象
	/// </summary>
	/// <returns>序列化结果</returns>
	/// <param name="value">序列化对象</param>
	public static string SerializeObject(System.Object value)
	{
		// Any exception from JsonMapper reaches the caller unchanged.
		return JsonMapper.ToJson(value);
	}



	
}
