/*
 * Starts two coroutines when the component starts, each fetching an avatar image over HTTP with
 * the legacy WWW class: one uses GET and one uses POST with a form field. OnGUI draws the results
 * in two fixed 100-pixel squares. The coroutines store their textures in the fields t and t2,
 * which OnGUI reads on every GUI pass, so each square shows its image only after that download has
 * succeeded.
 */
using UnityEngine;
using System.Collections;

public class li : MonoBehaviour {
   
	private Texture t = null;
	private Texture t2 = null;

   void Start () {
		StartD();
	   
	}

	private void Update () {

	}

	private void StartD() {
		string wxAvatarUrl = "http://wx.qlogo.cn/mmhead/USER_AVATAR_ID_PLACEHOLDER/0";
        string qqAvatarUrl = "http://q.qlogo.cn/qqapp/APP_ID_PLACEHOLDER/USER_OPENID_PLACEHOLDER/100";
        StartCoroutine(DownLoad(wxAvatarUrl));
        StartCoroutine(DownLoadForPost(qqAvatarUrl));
  
	}

	void OnGUI() {
		GUI.DrawTexture(new Rect(100, 100, 100, 100), t);
		GUI.DrawTexture(new Rect(300, 100, 100, 100), t2);
	}
	IEnumerator DownLoadForPost(string url) {
		// Attaching a form makes WWW send a POST request instead of a GET.
		WWWForm form = new WWWForm();
		form.AddField("as",1);
		WWW www = new WWW(url, form);
		yield return www;
		if (www.isDone&&www.error==null)
		{
			Debug.LogError("www.error:" + www.error);
            t2 = www.texture;
				if (www.texture!=null)
				{
					Debug.LogError("头像不为空 , "+ www.progress);
				}

		}
		www.Dispose();
	}


	IEnumerator DownLoad(string url) {
		WWW www = new WWW(url);
		yield return www;
		if (www.isDone&&www.error==null)
		{
			Debug.LogError("www.error:" + www.error);
           t = www.texture;
				if (www.texture!=null)
				{
					Debug.LogError("头像不为空 , "+ www.progress);
				}
		}
		www.Dispose();
	
	}

	IEnumerator DownLoad2(string url) {
		WWW www = new WWW(url);
		yield return www;
		if (www.isDone&&www.error==null)
		{
			Debug.LogError("www.error:" + www.error);
			
			 t2 = www.texture;
				if (www.texture!=null)
				{
					Debug.LogError("头像不为空 , "+ www.progress);
				}
		}
		www.Dispose();
	
	}

   
}
