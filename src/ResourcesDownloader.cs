/*
 * Runs WWW downloads as coroutines on one lazily created scene object and reports the outcome
 * through a CommonCallBack. DownloadAndSave writes the bytes to disk and calls back with one
 * string: empty on success, otherwise the error. Download passes the text or bytes, or else the
 * error, together with a WWWState tag. In both paths, a null from ResourcesTools.Ins.CheckError
 * means success.
 */
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// 资源下载器 通过WWW下载文件、文本和字节
/// </summary>
public class ResourcesDownloader : MonoBehaviour
{
    private static ResourcesDownloader instance;

    private ResourcesDownloader() { }

    public static ResourcesDownloader Ins
    {
        get
        {
            // The first call creates a GameObject carrying this component, because coroutines need
            // a live MonoBehaviour to run on.
            if (instance == null)
            {
                GameObject obj = new GameObject("ResourcesDownloader");
                instance = obj.AddComponent<ResourcesDownloader>();
            }
            return instance;
        }
    }

    public static string StreamingAssetsPathDownloadCreatPath
    {
        get { return GameTools.StreamingAssetsPathDownloadCreatPath; }
    }

    /// <summary>
    /// 下载文件并保存到 saveDir + fileName 回调参数：成功为string.Empty 失败为错误信息
    /// </summary>
    public void DownloadFileSave(string url, string fileName, string saveDir, CommonCallBack callBack)
    {
        // The arguments are reordered here to match DownloadAndSave's order of url, saveDir,
        // fileName; the zip variant below shares this path and leaves the archive packed.
        StartCoroutine(DownloadAndSave(url, saveDir, fileName, callBack));
    }

    /// <summary>
    /// 下载压缩包并保存 不解压 由调用方解压
    /// </summary>
    public void DownLoadFileWithZip(string url, string fileName, string saveDir, CommonCallBack callBack)
    {
        StartCoroutine(DownloadAndSave(url, saveDir, fileName, callBack));
    }

    /// <summary>
    /// 下载字节不保存 回调参数：(WWWState.OK, bytes) 或 (WWWState.ERROR, 错误信息)
    /// </summary>
    public void DownloadFileNoSave(CommonCallBack callBack, string url)
    {
        StartCoroutine(Download(url, callBack, false));
    }

    /// <summary>
    /// 下载文本 回调参数：(WWWState.OK, text) 或 (WWWState.ERROR, 错误信息)
    /// </summary>
    public void DownloadTxt(CommonCallBack callBack, string url)
    {
        StartCoroutine(Download(url, callBack, true));
    }

    IEnumerator DownloadAndSave(string url, string saveDir, string fileName, CommonCallBack callBack)
    {
        WWW www = new WWW(url);
        yield return www;
        string error = ResourcesTools.Ins.CheckError(www);
        if (error == null)
        {
            // The path is plain concatenation, so saveDir must end with a separator: "Data/" plus
            // "a.zip" gives Data/a.zip, while "Data" gives Dataa.zip.
            if (!Directory.Exists(saveDir))
                Directory.CreateDirectory(saveDir);
            File.WriteAllBytes(saveDir + fileName, www.bytes);
            // Success is reported as string.Empty rather than null, so callers test for an empty
            // string.
            error = string.Empty;
        }
        www.Dispose();
        // The WWW is disposed before the callback, which receives only the error string, never the
        // download itself.
        if (callBack != null)
            callBack(error);
    }

    IEnumerator Download(string url, CommonCallBack callBack, bool isText)
    {
        WWW www = new WWW(url);
        yield return www;
        string error = ResourcesTools.Ins.CheckError(www);
        if (callBack != null)
        {
            if (error == null)
                callBack(WWWState.OK, isText ? (object)www.text : www.bytes);
            else
                callBack(WWWState.ERROR, error);
        }
        www.Dispose();
    }
}
