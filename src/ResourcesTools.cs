/*
 * Maps resource names to folder paths under "2D/" and "3D/", picks platform-dependent
 * StreamingAssets locations, reads and writes files, DES-encrypts or decrypts bytes with a
 * caller-supplied key, and downloads files by coroutine. The download entry points build a local
 * path and create its directory. They then start DownloadZipFile on the component, which writes
 * the response bytes, unpacks ".zip" files into StreamingAssetsPathDownloadCreatPath and reports
 * through a CommonCallBack. ReadMainDllToMemory removes bytes at InitData.locations, decrypts the
 * rest with SecurityManager.DesDecrypt and passes the result to MonoManager.Ins.InitDll. Instance
 * methods need the live component created by Ins, because StartCoroutine runs on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ResourcesTools : MonoBehaviour
{
    /// <summary>
    /// Cached component, created lazily by Ins and returned on every later access.
    /// </summary>
    private static ResourcesTools instance;

    /// <summary>
    /// 私有化构造方法
    /// </summary>
    private ResourcesTools() { }

    public static ResourcesTools Ins
    {
        get
        {

            // Unity's overloaded == also reports a destroyed component as null, so a destroyed
            // instance is replaced by a fresh GameObject named "ResourcesTools" on the next
            // access.
            if (instance == null)
            {
                GameObject obj = new GameObject("ResourcesTools");
                instance = obj.AddComponent<ResourcesTools>();
            }
            return instance;
        }
    }

    #region 获取文件存放路径
    /// <summary>
    /// 编辑器模式和客户端下的StreamingAssets的路径,direction="File://"
    /// </summary>
    public static string StreamingAssetsPathHasBuildPath
    {
        get 
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    return Application.dataPath + "/StreamingAssets/";
                case RuntimePlatform.IPhonePlayer:
                    return Application.dataPath + "/Raw/";
                case RuntimePlatform.Android:
                    return "jar:file://" + Application.dataPath + "!/assets/";
            }
            return Application.dataPath + "/StreamingAssets/";
        }
    }

    /// <summary>
    /// 编辑器模式和客户端下的StreamingAssets的路径,direction="File://"
    /// </summary>
    public static string StreamingAssetsPathDownloadCreatPath
    {
        get
        {
            // Editor and unlisted platforms write into the project's StreamingAssets. iOS and
            // Android use a "StreamingAssets" folder under persistentDataPath, which is where
            // DownloadZipFile extracts every downloaded zip.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    return Application.dataPath + "/StreamingAssets/";
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return Application.persistentDataPath + "/StreamingAssets/";
            }
            return Application.dataPath + "/StreamingAssets/";
        }
    }
    #endregion
    #region 获取资源的真实路径
    /// <summary>
    /// 获取资源的真实路径
    /// </summary>
    /// <param name="fileName">资源在服务器上的相对路径</param>
    public static string Resources2DPath(string fileName)
    {
        // Prefixes are tested in order and the first match wins, so "I_pet01" gives
        // "2D/Hero/I_pet01" and unmatched names fall to "2D/NONE/". A "Mon" name gets a subfolder
        // from its first six characters: "Mon001_a" gives "2D/Model/Mon001/Mon001_a". A "Mon" name
        // shorter than six characters makes Substring throw ArgumentOutOfRangeException.
        if (fileName.StartsWith("I_pet"))
        {return "2D/Hero/" + fileName;}
        else if (fileName.StartsWith("Lightmap"))
        {return "2D/Lightmap/" + fileName;}
        else if(fileName.StartsWith("I_sk"))
        {return "2D/Skill/" + fileName;}
        else if (fileName.StartsWith("I_item"))
        {return "2D/Item/" + fileName;}
        else if (fileName.StartsWith("I_stone"))
        {return "2D/Stone/" + fileName;}
        else if (fileName.StartsWith("Mon"))
        {return "2D/Model/"+fileName.Substring(0, 6)+"/"+fileName;}
        else if (fileName.StartsWith("Buff"))
        {return "2D/BuffIcon/"+fileName;}
        else
        {return "2D/NONE/" + fileName;}
    }

    public static string Resources3DPath(string fileName)
    {
        // The first three tests use Contains, not StartsWith, so "Frame" anywhere sends a name to
        // "3D/ModelsFrame/", even if it also holds "Mon". A "UI" name is returned unchanged, and a
        // name matching nothing gets the fixed "3D/NONE/NONE", which drops the name.
        if (fileName.Contains("Mon") && !fileName.Contains("Frame"))
        {return "3D/Models/" + fileName;}
        else if (fileName.Contains("Frame"))
        {return "3D/ModelsFrame/" + fileName;}
        else if (fileName.Contains("NONE"))
        { return "3D/NONE/" + fileName; }
        else if (fileName.StartsWith("build"))
        { return "3D/Building/" + fileName; }
        else if (fileName.StartsWith("Btn_build"))
        { return "3D/BuildingUIBtn/" + fileName; }
        else if (fileName.StartsWith("Battle"))
        { return "3D/BattleUI/" + fileName; }
        else if (fileName.StartsWith("Tx"))
        { return "3D/SkillPartiEffect/" + fileName; }
        else if (fileName.StartsWith("UI"))
        { return fileName; }
        else if (fileName.StartsWith("BatMap"))
        { return "3D/BattleMap/" + fileName; }
        return "3D/NONE/NONE";
    }
    #endregion 
    #region 获取该平台名称
    /// <summary>
    /// 获取该平台名称
    /// </summary>
    public static string GetPlatformName()
    {
        // Unlisted platforms keep the default "Windows32". The Mac editor and Mac player share
        // "IOS" with iPhone, so all three resolve to the same platform name.
        string result = "Windows32";
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
                result = "Windows32";
                break;
            case RuntimePlatform.WindowsEditor:
                result = "Windows32";
                break;
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.IPhonePlayer:
                result = "IOS";
                break;
            case RuntimePlatform.Android:
                result = "Android";
                break;
            default:
                break;
        }
        return result;
    }
    #endregion
    #region 转为MD5下的名字
    /// <summary>
    /// 将路径中的'/'转为'.'
    /// </summary>
    /// <param name="ResName"></param>
    /// <returns></returns>
    public static string ConvertToAssetBundleName(string ResName)
    {
        // Only '/' is replaced, so "3D/Models/Mon001" becomes "3D.Models.Mon001" and backslashes
        // stay as they are.
        return ResName.Replace('/', '.');
    }
    #endregion

    #region 将MD5加密数据存储入txt已知路径下
    /// <summary>
    /// 将MD5加密数据存储入txt已知路径下
    /// </summary>
    /// <param name="data">需储存的数据</param>
    /// <param name="savePath">保存的路径</param>
    public static void VersionMD5SaveToTxt(string data, string savePath)
    {
        // FileMode.Create truncates an existing file. Closing the writer first flushes its
        // buffered text, using StreamWriter's default UTF-8 encoding, into the stream.
        FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write);
        StreamWriter sw = new StreamWriter(fs);
        sw.Write(data);
        sw.Close();
        fs.Close();
    }
    #endregion

    #region 文件读写
    /// <summary>
    /// Returns null instead of throwing when the file is missing, so callers must check for null.
    /// StreamReader picks the text encoding from any byte-order mark.
    /// </summary>
    public static string ReadFile(string fullFileName)
    {
        if (!File.Exists(fullFileName))
        {
            return null;
        }
        StreamReader sr = new StreamReader(fullFileName);
        string fileData = sr.ReadToEnd();
        sr.Close();
        sr.Dispose();
        return fileData;
    }

    /// <summary>
    /// Like ReadFile, this returns null for a missing file. ReadMainDllToMemory relies on that null
    /// to skip loading.
    /// </summary>
    public static byte[] ReadFileToByte(string fullFileName)
    {
        if (!File.Exists(fullFileName))
        {
            return null;
        }
        return File.ReadAllBytes(fullFileName);
    }

    public static void WriteByteToFile(byte[] datas, string savePath)
    {
        // Creates or overwrites the file, but the target directory must already exist.
        File.WriteAllBytes(savePath, datas); 
    }
    #endregion

    #region 图片加密解密

    /// <summary>
    /// Encrypts with DES in the provider's default CBC mode with PKCS7 padding. Key and IV are both
    /// the ASCII bytes of sKey, so sKey must be exactly 8 characters or assigning Key throws.
    /// </summary>
    public static byte[] MD5Encrypt(byte[] inputByteArray, string sKey)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        return ms.ToArray();
    }

    /// <summary>
    /// Reverses MD5Encrypt with the same key-and-IV rule and writes the plaintext to savePath. A
    /// wrong key normally surfaces as a CryptographicException from FlushFinalBlock when the
    /// padding does not check out.
    /// </summary>
    public static void MD5Decrypt(byte[] inputByteArray, string sKey,string savePath)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        WriteByteToFile(ms.ToArray(), savePath);
    }

    /// <summary>
    /// Same decryption as the overload above, but returns the plaintext instead of writing it to a
    /// file.
    /// </summary>
    public static byte[] MD5Decrypt(byte[] inputByteArray, string sKey)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        return ms.ToArray();
    }
    #endregion

    #region DES随机key

    /// <summary>
    /// The provider creates a random 8-byte key. ASCII.GetString turns every byte above 0x7F into
    /// '?', so GetBytes on this string does not always give back the same bytes.
    /// </summary>
    public static string GenerateKey()
    {
        DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
        return ASCIIEncoding.ASCII.GetString(desCrypto.Key);
    }

    #endregion

    #region 资源加载解压相关方法

    /// <summary>
    /// 指定动态生成服务器上压缩包存储路径和还原后存储到本地文件夹路径，下载zip的，释放出文件，有回调函数，回调函数是string类型
    /// </summary>
    /// <param name="serverFilePath"></param>
    /// <param name="fileName">带后缀 （.ab .ini）</param>
    /// <param name="localSaveDir">本地写文件夹路径得结尾带/</param>
    public void DownloadFileWithZip(string serverFilePath, string fileName, string localSaveDir, CommonCallBack callBack)
    {
        // ".zip" is appended so that DownloadZipFile sees the suffix and extracts the archive. The
        // directory is created first because File.Create does not create missing folders.
        string localFilePath = localSaveDir + fileName + ".zip";//加.zip
        if (!Directory.Exists(localSaveDir))
        {
            Directory.CreateDirectory(localSaveDir);
        }
        StartCoroutine(DownloadZipFile(serverFilePath, localFilePath, callBack));
    }
    /// <summary>
    /// 指定动态生成服务器上压缩包存储路径和还原后存储到本地文件夹路径
    /// </summary>
    /// <param name="fileName">带后缀 （.ab .ini）</param>
    /// <param name="localSaveDir">本地写文件夹路径得结尾带/</param>
    public void DownLoadFileWithZip(string fileName, string localSaveDir, CommonCallBack callBack)
    {
        // The server URL comes from GetServerFilePath, which also appends ".zip", so both ends of
        // the transfer carry the suffix.
        string serverFilePath = GetServerFilePath(fileName);

        string localFilePath = localSaveDir + fileName + ".zip";//加.zip
        if (!Directory.Exists(localSaveDir))
        {
            Directory.CreateDirectory(localSaveDir);
        }
        StartCoroutine(DownloadZipFile(serverFilePath, localFilePath, callBack));
    }

    /// <summary>
    /// 指定动态生成服务器的文件存储路径和还原后存储到本地文件夹路径
    /// </summary>
    /// <param name="serverFilePath">服务器要下载文件路径</param>
    /// <param name="localFilePath">下载后存到本地的路径</param>
    /// <param name="callBack"></param>
    public void DownloadFile(string serverFilePath, string localFilePath, CommonCallBack callBack)
    {
        // The directory is everything before the last '/'. A path with no '/' makes LastIndexOf
        // return -1, and Substring then throws. A path ending in ".zip" is still extracted.
        string localSaveDir = localFilePath.Substring(0, localFilePath.LastIndexOf('/'));
        if (!Directory.Exists(localSaveDir))
        {
            Directory.CreateDirectory(localSaveDir);
        }
        StartCoroutine(DownloadZipFile(serverFilePath, localFilePath, callBack));
    }

    /// <summary>
    /// 协程资源释放，有回调是string类型的
    /// </summary>
    /// <param name="serverFilePath">服务器要下载文件路径</param>
    /// <param name="localFilePath">下载后存到本地的路径</param>
    /// <param name="callBack"></param>
    /// <returns></returns>
    IEnumerator DownloadZipFile(string serverFilePath, string localFilePath, CommonCallBack callBack)
    {
        // Yielding the WWW suspends the coroutine until the request finishes, successfully or not.
        WWW www = new WWW(serverFilePath);
        yield return www;
        // A null from CheckError means no transport error and a STATUS header, if present, that
        // contains "200".
        string error = CheckError(www);
        if (error == null)
        {
            if (www.bytes != null)
            {
                // File.Create overwrites any earlier download at the same path.
                Stream outStream = File.Create(localFilePath);
                byte[] datas = www.bytes;
                outStream.Write(datas, 0, datas.Length);
                outStream.Close();
                www.Dispose();
                // Extraction always targets StreamingAssetsPathDownloadCreatPath, whatever folder
                // the zip was saved in. The extra yield waits one frame before the callback runs.
                if (localFilePath.EndsWith(".zip"))
                {
                    GameTools.Decompress(localFilePath, StreamingAssetsPathDownloadCreatPath, string.Empty);
                    yield return 1;
                }
                // On success the callback gets no arguments. Both failure branches pass an error
                // message and the server path instead.
                if (callBack != null)
                    callBack();//释放只有在没错或者已经释放了才会回调 
            }
            else
            {
                if (callBack != null)
                {
                    callBack("www.bytes is null", serverFilePath);
                }

            }
        }
        else
        {
            if (callBack != null)
            {
                callBack(error, serverFilePath);
            }
            www.Dispose();
            www = null;//下载有错误的话就把这个记录置空
            yield return 1;
        }
    }

    /// <summary>
    /// 获取服务器上文件存储路径
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private string GetServerFilePath(string fileName)
    {
        // For fileName "a.ab" the result is CDNUrl + "/a.ab.zip".
        return AddressManager.ins.CDNUrl + "/" + fileName + ".zip";
    }

    /// <summary>
    /// 获取md5码值
    /// </summary>
    /// <returns>The MD.</returns>
    /// <param name="filePath">File path.</param>
    public string GetMD5(string filePath)
    {
        // BitConverter.ToString gives uppercase hex pairs joined by hyphens, so a 16-byte MD5
        // becomes 47 characters (32 digits plus 15 hyphens). Comparisons must use this exact
        // format.
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            byte[] hash = md5.ComputeHash(fs);
            string md5ValueWithLineThrough = BitConverter.ToString(hash);
            fs.Close();
            return md5ValueWithLineThrough;
        }
    }

    /// <summary>
    /// 检测www是否有错误
    /// </summary>
    /// <param name="www"></param>
    /// <returns></returns>
    public string CheckError(WWW www)
    {
        string error = null;
        if (www != null)
        {
            if (www.error != null)
            {
                error = www.error;
            }
            else if (www.responseHeaders.ContainsKey("STATUS") && !www.responseHeaders["STATUS"].Contains("200"))
            {
                error = www.responseHeaders["STATUS"];
            }
        }
        else { error = "www is null"; }
        return error;
    }
    #endregion

    #region Main DLL的相关方法

    /// <summary>
    /// Both diagnostics go through LogError only so that they show up. Neither one stops the load.
    /// </summary>
    public static void ReadMainDllToMemory(string path)
    {
        byte[] dllBytes = ReadFileToByte(path);
        Debuger.Deb.LogError("读取 Maindll 路径:" + path);
        Debuger.Deb.LogError("MainDll 文件是否为空："+(dllBytes==null));
        if (dllBytes != null)
        {
            //解除代码混淆 加密读取到内存中
            List<byte> byteList = new List<byte>(dllBytes);
            // Removal runs from the last index to the first, so deleting a byte never shifts the
            // positions still to be removed. This holds as long as InitData.locations is in
            // ascending order.
            for (int i = InitData.locations.Length - 1; i >= 0; i--)
            {
                byteList.RemoveAt(InitData.locations[i]);
            }
            // SecurityManager.DesDecrypt returns null on failure, and that null is passed to
            // InitDll unchanged.
            dllBytes = SecurityManager.DesDecrypt(byteList.ToArray());
            MonoManager.Ins.InitDll(dllBytes);
        }
    }
    #endregion
}
