/*
 * Static loaders for textures and prefabs that try Resources first, then a platform asset bundle
 * under the download path, then a "NONE" placeholder from Resources. When the emergency flag is
 * set, every request is redirected to the "Emergency" asset.
 */
using System;
using UnityEngine;

/// <summary>
///  热更新加载先进入PersistentDataPath 其次进入StreamingAssetsPath 使用的时候才加载AB中真正的资源
/// </summary>
public class ResourcesEx : MonoBehaviour
{

	public ResourcesEx ()
	{
		
	}


	void Start ()
	{
		
	}


	void Update ()
	{
		
	}


	/// <summary>
	/// 灾备模式
	/// </summary>
	static bool isEmergency;

	/// <summary>
	/// 加载UItexture
	/// </summary>
	/// <returns>The tex.</returns>
	/// <param name="name">Name.</param>
	public static Texture LoadTex (string name)
	{
		if (isEmergency) {
			name = "Emergency";
		}
		string path = ResourcesTools.Resources2DPath (name);
        
		UnityEngine.Object assetObject = Resources.Load (path);
        
		if (assetObject != null) {
			return (Texture)assetObject;
		}
		// The bundle path joins the download path, the platform name, "_Assets.Resources.", the
		// converted Resources path and ".assetbundle".
		path = ResourcesTools.StreamingAssetsPathDownloadCreatPath + ResourcesTools.GetPlatformName () + "_Assets.Resources." + ResourcesTools.ConvertToAssetBundleName (path) + ".assetbundle";

		var ab = AssetBundle.LoadFromFile (path);
		if (ab != null) {
			assetObject = (Texture)ab.mainAsset;
			// Unload(false) keeps the texture alive after the bundle is freed.
			ab.Unload (false);
			return (Texture)assetObject;
		}
        
		path = ResourcesTools.Resources2DPath ("NONE");
		// Last resort; if "NONE" is missing too, Resources.Load gives null and the caller receives
		// null.
		return (Texture)Resources.Load (path);
	}

	/// <summary>
	/// 加载模型预制体
	/// </summary>
	/// <returns>The object.</returns>
	/// <param name="name">Name.</param>
	public static GameObject LoadObject (string name)
	{
		if (isEmergency) {
			name = "Emergency";
		}
		string path = ResourcesTools.Resources3DPath (name);

		UnityEngine.Object assetObject = Resources.Load (path);
		
		if (assetObject != null) {
			// Callers always get a new instance, never the loaded prefab asset itself.
			return (GameObject)MonoBehaviour.Instantiate ((GameObject)assetObject);
                
		}
		path = ResourcesTools.StreamingAssetsPathDownloadCreatPath + ResourcesTools.GetPlatformName () + "_Assets.Resources." + ResourcesTools.ConvertToAssetBundleName (path) + ".assetbundle";

		var ab = AssetBundle.LoadFromFile (path);
		if (ab != null) {
			assetObject = ab.mainAsset;
			ab.Unload (false);
			return MonoBehaviour.Instantiate (assetObject) as GameObject;
		}

		path = ResourcesTools.Resources3DPath ("NONE");
		assetObject = Resources.Load (path);

		// Even the placeholder prefab is instantiated, so each call yields its own copy.
		return MonoBehaviour.Instantiate (assetObject) as GameObject;
	}

}
