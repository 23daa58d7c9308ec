using UnityEngine;
using System.Collections;

public class li : MonoBehaviour {
   
	/// <summary>
	/// Both stay null until a download assigns them without error.
	/// </summary>
	private Texture t = null;
	private Texture t2 = null;

   void Start () {
		StartD();
	   
	}

	private void Update () {

	}

	private void StartD() {
		string qq1 = "http://wx.qlogo.cn/mmhead/USER_AVATAR_ID_PLACEHOLDER/0";
        string qq2 = "http://q.qlogo.cn/qqapp/APP_ID_PLACEHOLDER/USER_OPENID_PLACEHOLDER/100";
        StartCoroutine(DownLoad(qq1));
        StartCoroutine(DownLoadForPost(qq2));
  
	}

	void OnGUI() {
		// Each avatar is 100x100; the second starts at x=300, leaving a 100-pixel gap.
		GUI.DrawTexture(new Rect(100, 100, 100, 100), t);
		GUI.DrawTexture(new Rect(300, 100, 100, 100), t2);
	}
	IEnumerator DownLoadForPost(string p) {
		WWWForm wf = new WWWForm();
		wf.AddField("as",1);
		// Passing a WWWForm makes the request a POST instead of a GET.
		WWW w = new WWW(p, wf);
		yield return w;
		if (w.isDone&&w.error==null)
		{
			Debug.LogError("www.error:" + w.error);
            Texture2D texture2D = w.texture;
			 t2 = texture2D;
				if (w.texture!=null)
				{
					Debug.LogError("头像不为空 , "+ w.progress);
				}

		}
		w.Dispose();
	}


	IEnumerator DownLoad(string p) {
		WWW www = new WWW(p);
		// Suspends the coroutine until the request completes, so the checks below see a finished
		// result.
		yield return www;
		if (www.isDone&&www.error==null)
		{
			Debug.LogError("www.error:" + www.error);
           Texture2D texture2D = www.texture;
           	t = texture2D;
				if (www.texture!=null)
				{
					Debug.LogError("头像不为空 , "+ www.progress);
				}
		}
		www.Dispose();
	
	}

	IEnumerator DownLoad2(string p) {
		WWW www = new WWW(p);
		yield return www;
		if (www.isDone&&www.error==null)
		{
			Debug.LogError("www.error:" + www.error);
			
			 Texture2D texture2D = www.texture;
			 t2 = texture2D;
				if (www.texture!=null)
				{
					Debug.LogError("头像不为空 , "+ www.progress);
				}
		}
		www.Dispose();
	
	}

   
}
