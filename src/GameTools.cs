/*
 * Static helpers shared across the client: platform-dependent path and name lookups, file reading,
 * writing, hashing and zip extraction, small string and byte conversions, logging wrappers and a
 * map-position conversion. The path properties build on AssetsPath, so editors resolve under the
 * project's data folder while iOS and Android resolve under persistent storage. Decompress is the
 * main multi-step routine: it extracts entries into a target folder, skips any entry whose
 * resolved path leaves that folder, and deletes the archive when done. MapPosToMeshIndex depends
 * on the static mapSize being set first and returns one shared list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

using System.Security.Cryptography;
using System.Linq;
using UnityEngine.SceneManagement;
public class GameTools
{
    private static GameTools _instance;
    public static int mapSize;

    /// <summary>
    /// Created lazily on first read with no locking, so the first access should come from a single
    /// thread.
    /// </summary>
    public static GameTools Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameTools();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 编辑器下的AB资源路径
    /// </summary>
    public static string ResForAbPath
    {
        get { return AssetsPath + "/ResForAB/"; }
    }


    /// <summary>
    /// Writes the range, duration and delay into the given tween before PlayForward, so playback
    /// uses these values rather than whatever the component already held.
    /// </summary>
    public static void ExcPlayeTweenScale(TweenScale ts, Vector3 from, Vector3 to, float durationTime, float startDelayTime)
    {
        ts.from = from;
        ts.to = to;
        ts.duration = durationTime;
        ts.delay = startDelayTime;
        ts.PlayForward();
    }

    public static string ConvertToAssetBundleName(string ResName)
    {
        // e.g. "ui/main/btn" becomes "ui.main.btn"; only forward slashes are replaced.
        return ResName.Replace('/', '.');
    }

    public static Texture2D GetUITexture(string resName)
    {
        // Always logs an error and returns null, so callers must cope with a null texture.
        Debug.LogError("Error: GameTools.GetUITexture() return null !!!");
        return null;

    }

    /// <summary>
    /// 把中文翻译成unicode
    /// </summary>
    public static string ChineseCodeToUnicode(string chinese)
    {
        string unicode = string.Empty;
        if (!String.IsNullOrEmpty(chinese))
        {
            for (int i = 0; i < chinese.Length; i++)
            {
                unicode += "\\u" + ((int)chinese[i]).ToString("x");
            }
        }
        return unicode;
    }
    /// <summary>
    /// 获取电脑当前时间戳-毫秒
    /// </summary>
    /// <returns></returns>
    public long GetCurTime()
    {
        // Milliseconds since 1970-01-01 UTC, taken from the tick difference between UtcNow and
        // that epoch.
        return (long)(new TimeSpan(DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0).Ticks)).TotalMilliseconds;
    }

    public static string[] ReadFileByLines(string fileName)
    {
        // Returns null rather than throwing when the file is missing.
        if (File.Exists(fileName))
        {
            return File.ReadAllLines(fileName);
        }
        return null;
    }

    /// <summary>
    /// One generator shared by all callers. Next(0, max) returns 0 to max-1, returns 0 when max is
    /// 0, and throws for a negative max.
    /// </summary>
    static System.Random rand = new System.Random();
    public static int GetRandomIndex(int max)
    {
        return rand.Next(0, max);
    }
    #region 字符串数组操作

    /// <summary>
    /// 截取字节数组包含起始索引
    /// </summary>
    /// <param name="Source">字节数组</param>
    /// <param name="StartIndex">开始索引</param>
    /// <param name="EndIndex">结束索引</param>
    /// <returns>截取后的字节数组</returns>
    public byte[] SplitArray(byte[] Source, int StartIndex, int EndIndex)
    {
        try
        {
            // Both ends are inclusive: StartIndex 2 and EndIndex 4 copy three bytes, Source[2] to
            // Source[4]. An EndIndex one below StartIndex gives an empty array.
            byte[] NewArr = new byte[EndIndex - StartIndex + 1];
            for (int i = 0; i <= EndIndex - StartIndex; i++)
            {
                NewArr[i] = Source[i + StartIndex];
            }
            return NewArr;
        }
        catch (IndexOutOfRangeException Ex)
        {
            // Out-of-range reads are rethrown as a plain Exception carrying only the message, so
            // callers cannot catch IndexOutOfRangeException here.
            throw new Exception(Ex.Message);
        }
    }
    #endregion
    /// <summary>
    /// 打印日志
    /// </summary>
    public void GameDebug(string tag, string val)
    {
        Debug.Log("[" + tag + "]->" + val);
    }

    //WWW加载状态值
    public static bool CheckWWW(WWWState state)
    {
        if (state == WWWState.OK)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 编辑器环境下，表示StreamingAssets下创建文件的平台路径
    /// </summary>
    public static string StreamingAssetsPathDownloadCreatPath
    {
        get { return AssetsPath + "/StreamingAssets/"; }
    }

    public static string AssetsPath
    {
        get
        {
            // Editors use Application.dataPath. iOS and Android use persistentDataPath, the
            // writable location on the device. Other players fall back to dataPath.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    return Application.dataPath;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return Application.persistentDataPath;
                default:
                    return Application.dataPath;
            }
        }
    }

    public static string GetRunTimePlatformName()
    {
        string runTimePlatform = "Android";
        // The iPhone player and the macOS editor report IOS; every other platform, Windows
        // included, reports Android.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            runTimePlatform = "IOS";
        }
        return runTimePlatform;
    }

    public static string StreamingAssetsBuildInPath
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
                    // On Android, StreamingAssets live inside the APK, so this is a jar:file URL
                    // that must be read through Unity's web loaders, not System.IO.
                    return "jar:file://" + Application.dataPath + "!/assets/";
                default:
                    return Application.dataPath + "/StreamingAssets/";
            }
        }
    }

    /// <summary>
    /// 获取Md5值
    /// </summary>
    public static string GetMD5(string path)
    {
        // Returns the MD5 as 32 lowercase hex characters, with the dashes from BitConverter
        // removed, or null when the file doesn't exist. The file is opened with read sharing so
        // other readers are not blocked.
        if (File.Exists(path))
        {
            MD5CryptoServiceProvider sc = new MD5CryptoServiceProvider();
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bytes = sc.ComputeHash(fs);
            string hexString = BitConverter.ToString(bytes);
            fs.Close();
            hexString = hexString.Replace("-", string.Empty);
            hexString = hexString.ToLower();
            return hexString;
        }
        return null;
    }

    /// <summary>
    /// 大小转换
    /// </summary>
    public static string FormateSize(int size)
    {
        string result;
        // Input is treated as kilobytes: 2048 gives "2.00Mb", while exactly 1024 is not above the
        // threshold and gives "1024Kb".
        if (size > 1024)
        {
            result = string.Format("{0:F}", size * 1.0f / 1024) + "Mb";
        }
        else
        {
            result = size + "Kb";
        }
        return result;
    }

    public static string FormateName(string name)
    {
        // "a.ab" becomes "a.zip"; any other name keeps its extension, so "a.txt" becomes
        // "a.txt.zip".
        if (name.EndsWith(".ab"))
        {
            return name.Substring(0, name.Length - ".ab".Length) + ".zip";
        }
        else
        {
            return name + ".zip";
        }
    }

    /// <summary>
    /// 写入Txt文件
    /// </summary>
    /// <param name="data"></param>
    /// <param name="savePath"></param>
    public static void WriteTxtFile(string data, string savePath)
    {
        // FileMode.Create replaces any existing file, so the whole content is overwritten, not
        // appended.
        FileStream fsWrite = new FileStream(savePath, FileMode.Create, FileAccess.Write);
        StreamWriter sw = new StreamWriter(fsWrite);
        sw.Write(data);
        sw.Close();
        fsWrite.Close();
    }

    /// <summary>
    /// 获取平台名字
    /// </summary>
    /// <returns></returns>
    public static string GetPlatformName()
    {
        string platformName = "Windows32";
        // Unlike GetRunTimePlatformName, the Windows editor maps to Android and the Windows player
        // maps to Windows32. macOS and iPhone map to IOS, Android maps to Android, and any
        // unlisted platform keeps Windows32.
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
                platformName = "Windows32";
                break;
            case RuntimePlatform.WindowsEditor:
                platformName = "Android";
                break;
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.IPhonePlayer:
                platformName = "IOS";
                break;
            case RuntimePlatform.Android:
                platformName = "Android";
                break;
            default:
                break;
        }
        return platformName;
    }

    /// <summary>
    /// 解压
    /// </summary>
    /// <param name="zipFile">压缩资源路径</param>
    /// <param name="targetPath">目标解压路径</param>
    public static void Decompress(string zipFile, string targetPath, string password)
    {
        //创建目标目录
        if (!Directory.Exists(targetPath))
        {
            Directory.CreateDirectory(targetPath);
        }

        // Full path of the extraction root, checked by IsPathInside; an empty targetPath resolves
        // to the current directory.
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(targetPath) ? "." + Path.DirectorySeparatorChar : targetPath);
        byte[] buffer = new byte[2048];
        int blockSize = 2048;
        ZipEntry entry = null;

        using (ZipInputStream stream = new ZipInputStream(File.OpenRead(zipFile)))
        {
            // The password must be set before the first GetNextEntry so that encrypted entries can
            // be read.
            stream.Password = "ZIP_PASSWORD_PLACEHOLDER";
            while ((entry = stream.GetNextEntry()) != null)
            {
                // Entry names are appended straight to targetPath, so it needs a trailing
                // separator. An entry whose resolved path falls outside basePath, e.g. one using
                // ../, is skipped rather than written.
                if (!IsPathInside(basePath, targetPath + entry.Name))
                {
                    continue;
                }
                if (entry.IsDirectory)
                {
                    if (!Directory.Exists(targetPath + entry.Name))
                    {
                        Directory.CreateDirectory(targetPath + entry.Name);
                    }
                }
                else if (entry.Name != String.Empty)
                {
                    string fileName = targetPath + entry.Name;

                    // An existing file is deleted and recreated. Its parent folders are made first
                    // because an archive need not contain separate directory entries.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    using (FileStream streamWriter = File.Create(fileName))
                    {
                        while (true)
                        {
                            // Read returns bytes of the current entry only, up to 2048 at a time,
                            // and returns 0 at that entry's end, which ends the copy loop.
                            blockSize = stream.Read(buffer, 0, buffer.Length);
                            if (blockSize > 0)
                            {
                                streamWriter.Write(buffer, 0, blockSize);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                    }
                }
            }
            // The stream is closed before the archive is deleted, so the file is no longer held
            // open. The zip is removed only after every entry was processed, so a failure partway
            // leaves it in place.
            stream.Close();
            File.Delete(zipFile);
        }

    }

    private static bool IsPathInside(string basePath, string path)
    {
        // Ordinal prefix check on the fully resolved path.
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }
    /// <summary>
    /// 全局
    /// </summary>
    /// <returns></returns>
    public static string languageConfigName
    {
        get
        {
            // Reads InitData.Instance, so it must not be used before that component's Awake; every
            // language case returns the same name.
            switch (InitData.Instance.languageType)
            {
                case LanguageType.SIMPLIFIED_CHINESE:
                    return "language_chinese_config_md5";
                case LanguageType.TRADITIONAL_CHINESE:
                    return "language_chinese_config_md5";
                default:
                    return "language_chinese_config_md5";
            }
        }
    }
    /// <summary>
    /// 打印日志
    /// </summary>
    public static void _Log(string arg)
    {
        Debug.Log(arg);
    }

    /// <summary>
    /// 报错信息
    /// </summary>
    /// <param name="msg"></param>
    public static void LogError(string msg)
    {
        Debug.LogError(msg);
    }

    /// <summary>
    /// Shared result buffer reused by every MapPosToMeshIndex call.
    /// </summary>
    private static List<int> args = new List<int>();

    /// <summary>
    /// 通过地图坐标转化为3d索引
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public static List<int> MapPosToMeshIndex(Vector3 pos)
    {
        // Coordinates are truncated toward zero, then offset by mapSize: with mapSize 50, pos
        // (3.7, 0, -2.2) gives posX 53 and posY 52. The returned list is the shared buffer and the
        // next call overwrites it, so copy it if it must be kept.
        args.Clear();
        int posX = (int)pos.x + mapSize;
        int posY = mapSize - (int)pos.z;
        args.Add(posX);
        args.Add(posY);
        return args;
    }
}
