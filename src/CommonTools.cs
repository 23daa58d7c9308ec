/*
 * Lazily created singleton that turns text into a QR code texture with ZXing and writes it as a
 * PNG under the persistent data path. It also offers Android helpers: copying that PNG into a
 * gallery folder, copying text to the clipboard through a Java class, and writing a bundled share
 * image into the sandbox once. GetErWeiMa must run before DealWithSaveToAlbums on Android.
 * SaveToAndroid reads the file at RootOfPicture, and that file's name comes from the most recent
 * GetErWeiMa call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

public class CommonTools
{
	#region 初始化
	private static CommonTools mIns;
	private CommonTools() { }
	/// <summary>
	/// Creates the single instance on first access; the private constructor keeps other code from
	/// making more.
	/// </summary>
	public static CommonTools mInstance
	{
		get
		{
			if (mIns == null)
			{
				mIns = new CommonTools();
			}
			return mIns;
		}
	}
	private string ErWeiMaContent;

	private int encoded_width;
	private int encoded_height;
	private string NeedErWeiMaName;
	private Texture2D encoded;

	public string mErWeiMarContent
	{
		set
		{
			ErWeiMaContent = value;
		}
		get
		{
			return ErWeiMaContent;
		}
	}

	public string RootOfPicture
	{
		get
		{
			// NeedErWeiMaName is null until GetErWeiMa runs, and concatenating null adds nothing,
			// so before then this path ends in a bare slash.
			return Application.persistentDataPath + "/" + NeedErWeiMaName;

		}
	}
	public string RootOfPictures
	{
		get
		{
			return Application.persistentDataPath + "/TankIcon";
		}

	}
	public string ResultShareRictures
	{
		get
		{
			return Application.persistentDataPath + "/screenshot.png";
		}
	}

	/// <summary>
	/// Stores the arguments in shared fields and always creates a new texture. Only when Content is
	/// not null does it encode the text and overwrite the PNG at RootOfPicture.
	/// </summary>
	private void InitErWeiMa(string Content, int width, int height, string NeedName)
	{
		ErWeiMaContent = Content;
		NeedErWeiMaName = NeedName;
		encoded_width = width;
		encoded_height = height;
		encoded = new Texture2D(encoded_width, encoded_height);

		if (ErWeiMaContent != null)
		{
			Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
			hints.Add(EncodeHintType.CHARACTER_SET, "utf-8");//编码
			// Encode reads only CHARACTER_SET from hints; the margin it renders with is the fixed
			// 0 in its own options.
			hints.Add(EncodeHintType.MARGIN, 10);
			// SetPixels32 needs exactly width × height pixels, e.g. 256 × 256 = 65536 entries.
			Color32[] col = Encode(ErWeiMaContent, encoded.width, encoded.height, hints);
			encoded.SetPixels32(col);
			encoded.Apply();
			var bytes = encoded.EncodeToPNG();//二维码的图片
			File.WriteAllBytes(RootOfPicture, bytes);
		}
	}

	/// ENCODE.生成二维码
	/// <param name="textForEncoding">信息</param>
	/// <param name="width">宽</param>
	/// <param name="height">高</param>
	/// <returns></returns>
	private static Color32[] Encode(string textForEncoding, int width, int height, Dictionary<EncodeHintType, object> hints)
	{
		// The hints dictionary must contain CHARACTER_SET, or the indexer below throws
		// KeyNotFoundException.
		var writer = new BarcodeWriter
		{
			Format = BarcodeFormat.QR_CODE,
			Options = new QrCodeEncodingOptions
			{
				Height = height,
				Width = width,
				CharacterSet = (string)hints[EncodeHintType.CHARACTER_SET],
				Margin = 0
			}
		};
		return writer.Write(textForEncoding);

	}
	#endregion

	/// <summary>
	/// 获取二维码
	/// </summary>
	/// <returns>The er wei ma.</returns>
	/// <param name="Content">内容.</param>
	/// <param name="width">宽度.</param>
	/// <param name="height">高度.</param>
	public Texture2D GetErWeiMa(string Content, int width, int height, string NeedName)
	{
		// Each call creates a fresh texture and rewrites the PNG, then returns that new texture.
		InitErWeiMa(Content, width, height, NeedName);
		return encoded;
	}

	/// <summary>
	/// 保存二维码到IOS系统相册
	/// </summary>
	private void SaveToIos()
	{
		//IOS部分暂时留空
	}
	/// <summary>
	/// 保存二维码到安卓手机相册
	/// </summary>
	private void SaveToAndroid()
	{
		// Every save uses this fixed name, so a new save overwrites the previous copy in the
		// folder.
		string filename = "Screenshot.png";
		if (Application.platform == RuntimePlatform.Android)
		{
            
            // Reads the PNG last written by GetErWeiMa; ReadAllBytes throws if no QR code has been
            // generated yet.
            byte[] bytes = File.ReadAllBytes(RootOfPicture);
			string savepath = "/sdcard/DCIM/ARphoto";
			if (!Directory.Exists(savepath))
			{
				Directory.CreateDirectory(savepath);
			}
			string sv = savepath + "/" + filename;
			File.WriteAllBytes(sv, bytes);
		}
	}

	#region
	//根据情况区分IOS与Android的保存,现在直接用的是自己定义二维码，直接打开图片为主

	/*
	 * 保存图片到相册
	 */
	public void DealWithSaveToAlbums()
	{

		// On iOS nothing is saved; other platforms besides Android do nothing.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			SaveToIos();
		}
		else
		if (Application.platform == RuntimePlatform.Android)
		{
			SaveToAndroid();
			// The tip text is looked up by key through MonoManager and shown after the copy
			// succeeds.
			GameobjectManager.Ins.ShowMessageTip(MonoManager.Ins.CallFuncWithSingleInstance("ClientLanguage", "GetLanguage", new ParamData(typeof(string), "Tank_tip_1")).ToString(), GameUIManager.ins.uiRoot, true);
		}
	}
	#endregion


	/// <summary>
	/// 复制粘贴到剪贴板
	/// </summary>
	public void CopyToClipboard(string input)
	{
		// Each call builds new Java proxies; if there is no current activity the method returns
		// before copyTextToClipboard is called.
		AndroidJavaObject clipboardTools = new AndroidJavaObject("com.zalvato.velrivex.ClipboardTools");
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		if (currentActivity == null)
		{
			return;
		}
		clipboardTools.Call("copyTextToClipboard", currentActivity, input);

	}
	/// <summary>
	/// 游戏结束有分享功能
	/// </summary>
	public void WriteShareImg()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			Debug.LogError("安卓平台 开始写入沙盒");
			string path = Application.persistentDataPath + "/test.png";
			// The image is written only the first time; later calls keep the existing test.png.
			if (!File.Exists(path))
			{
				Debug.LogError("文件不存在");
				Texture2D shareImg = Resources.Load("Texture/ShareImg/test") as Texture2D;

				// EncodeToPNG needs the resource to exist and to be imported as readable. A
				// missing resource makes shareImg null.
				byte[] bytes = shareImg.EncodeToPNG();
				//绘制完之后写入二进制文件
				Debug.LogError("开始进行写入沙盒");
				File.WriteAllBytes(path, bytes);
			}
		}

	}
}
