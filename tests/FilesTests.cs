/*
 * Tests the file and crypto helpers. It covers DES, AES and keyed MD5 round trips; the
 * update-package flow of hashing, unzipping and writing text; zip entries that point outside their
 * target; platform path rules and resource path mapping; downloads from a local test server; and
 * the order in which assets are looked up. Keys must run before any cipher call, because it loads
 * the secret values the ciphers read. Zip builds archives in memory in which each entry holds its
 * own name, so extracted files can be checked against their paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class FilesTests
{
    /// <summary>
    /// The secret values are loaded by calling GetSecretVal directly on a disabled component,
    /// instead of relying on the component's own lifecycle.
    /// </summary>
    static InitData Keys()
    {
        InitData data = new GameObject("InitData").AddComponent<InitData>();
        data.enabled = false;
        data.GetSecretVal();
        return data;
    }

    /// <summary>
    /// A wrong key passes if it either gives a different value or throws CryptographicException,
    /// for example on bad padding. It fails only if decryption returns the original.
    /// </summary>
    static void Fails<T>(Func<T> decrypt, T plain)
    {
        try { Assert.NotEqual(plain, decrypt()); }
        catch (CryptographicException) { }
    }

    /// <summary>
    /// The archive is disposed before ToArray so that its entries are complete in the stream.
    /// leaveOpen keeps the MemoryStream open after the archive is disposed.
    /// </summary>
    static byte[] Zip(params string[] names)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (string name in names)
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(name);
        return ms.ToArray();
    }

    [Fact]
    public void ObscuredDllFromTheCdnIsRestoredUnderTheDecryptedName()
    {
        string root = Scene.New();
        Keys();
        // The input is 256 bytes holding every byte value from 0 to 255, once each.
        byte[] dll = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
        byte[] core = Server.Cdn.EncodeCore(dll);
        string file = Path.Combine(root, "SecurityDll加密和混淆.bytes");
        File.WriteAllBytes(file, core);

        // The restored bytes are written next to the input under a different file name, which is
        // read back below.
        SecurityManager.RemoveObscureAndDecryDll(file);

        Assert.Equal(dll, File.ReadAllBytes(Path.Combine(root, "SecurityDll解除混淆并解密.bytes")));
        // GetInsertData must recover, from the encoded core, the same inserted bytes the
        // server-side encoder added.
        Assert.Equal(Server.Cdn.InsertData, SecurityManager.GetInsertData(core));
    }

    [Fact]
    public void EachCipherRoundTripsAndAWrongKeyFails()
    {
        Scene.New();
        // The persistent data folder must exist before the decrypt-to-file call below writes into
        // it.
        Directory.CreateDirectory(Application.persistentDataPath);
        InitData data = Keys();
        string text = "坦克大战 tank battle 2024";
        // The text is doubled for the byte input, so the string overloads and the byte overloads
        // work on different lengths.
        byte[] bytes = Encoding.UTF8.GetBytes(text + text);
        string des = SecurityManager.DesEncrypt(text);
        byte[] desBytes = SecurityManager.DesEncrypt(bytes);
        Assert.Equal(text, SecurityManager.DesDecrypt(des));
        // DES byte decryption is compared only over the original length, because its output may
        // carry extra trailing bytes. AES output is compared whole.
        Assert.Equal(bytes, SecurityManager.DesDecrypt(desBytes).Take(bytes.Length));
        string aes = SecurityManager.AESEncrypt(text);
        byte[] aesBytes = SecurityManager.AESEncrypt(bytes);
        Assert.Equal(text, SecurityManager.AESDecrypt(aes));
        Assert.Equal(bytes, SecurityManager.AESDecrypt(aesBytes));
        // DesEncryptByte gives the Base64 form of the same ciphertext as DesEncrypt(bytes), so DES
        // encryption is deterministic for a fixed key.
        Assert.Equal(desBytes, Convert.FromBase64String(SecurityManager.DesEncryptByte(bytes)));
        string key = ResourcesTools.GenerateKey();
        // GenerateKey makes the 8-character key that the MD5Encrypt and MD5Decrypt pair takes.
        Assert.Equal(8, key.Length);
        byte[] md5 = ResourcesTools.MD5Encrypt(bytes, key);
        Assert.Equal(bytes, ResourcesTools.MD5Decrypt(md5, key));
        // The overload with a path writes the decrypted bytes to that file instead of returning
        // them.
        ResourcesTools.MD5Decrypt(md5, key, Application.persistentDataPath + "/plain.bytes");
        Assert.Equal(bytes, File.ReadAllBytes(Application.persistentDataPath + "/plain.bytes"));

        // Changing secretKey on the InitData instance changes the key for later cipher calls, so
        // every earlier ciphertext should now fail to decrypt.
        data.secretKey = "ABCDEFGH89abcdef";
        Fails(() => SecurityManager.DesDecrypt(des), text);
        Fails(() => SecurityManager.DesDecrypt(desBytes), bytes);
        Fails(() => SecurityManager.AESDecrypt(aes), text);
        Fails(() => SecurityManager.AESDecrypt(aesBytes), bytes);
        Fails(() => ResourcesTools.MD5Decrypt(md5, "12345678"), bytes);
    }

    [Fact]
    public void UpdateFilesAreCheckedUnpackedAndWritten()
    {
        Scene.New();
        string dir = GameTools.StreamingAssetsPathDownloadCreatPath;
        Directory.CreateDirectory(dir);
        // FormateName turns a bundle name into its .zip file name, as the "a.ab" to "a.zip" check
        // at the end shows.
        string zip = dir + GameTools.FormateName("game_base_config");
        File.WriteAllBytes(zip, Zip("ClientConfig.txt", "FunctionOpen.txt", "Words/Tips.txt"));
        string md5 = GameTools.GetMD5(zip);
        // GetMD5 returns lowercase hex without separators. ResourcesTools.Ins.GetMD5 returns a
        // dashed form, which is stripped and lowercased before comparing.
        Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(zip))).ToLowerInvariant(), md5);
        Assert.Equal(md5, ResourcesTools.Ins.GetMD5(zip).Replace("-", "").ToLowerInvariant());

        // Decompress extracts every entry into dir and then deletes the zip itself.
        GameTools.Decompress(zip, dir, string.Empty);

        Assert.False(File.Exists(zip));
        Assert.Equal("ClientConfig.txt", ResourcesTools.ReadFile(dir + "ClientConfig.txt"));
        // A nested entry keeps its subfolder, which is created during extraction.
        Assert.Equal("Words/Tips.txt", ResourcesTools.ReadFile(dir + "Words/Tips.txt"));
        GameTools.WriteTxtFile("a\nb", dir + "version.txt");
        // A string with an embedded newline reads back as two separate lines.
        Assert.Equal(new[] { "a", "b" }, GameTools.ReadFileByLines(dir + "version.txt"));
        ResourcesTools.VersionMD5SaveToTxt(md5, dir + "md5.txt");
        ResourcesTools.WriteByteToFile(Encoding.UTF8.GetBytes(md5), dir + "md5.bytes");
        // VersionMD5SaveToTxt writes the same bytes as the UTF-8 encoding of the hash.
        Assert.Equal(ResourcesTools.ReadFileToByte(dir + "md5.txt"), ResourcesTools.ReadFileToByte(dir + "md5.bytes"));
        // FormateSize takes a size in Kb. 2048 reaches 1024 or more, so it becomes 2048 / 1024
        // with two decimals, "2.00Mb". 512 stays below 1024 and prints as whole Kb.
        Assert.Equal("2.00Mb", GameTools.FormateSize(2048));
        Assert.Equal("512Kb", GameTools.FormateSize(512));
        Assert.Equal("a.zip", GameTools.FormateName("a.ab"));
    }

    [Fact]
    public void ZipEntryOutsideTheTargetIsPassedOverAndMissingFilesAnswerNull()
    {
        string root = Scene.New();
        // The trailing slash is needed because Decompress appends entry names straight onto the
        // target.
        string target = Path.Combine(root, "out") + "/";
        string zip = Path.Combine(root, "evil.zip");
        // "../evil.txt" resolves to root, one level above the target folder, so it must not be
        // written.
        File.WriteAllBytes(zip, Zip("../evil.txt", "good.txt"));

        GameTools.Decompress(zip, target, string.Empty);

        Assert.False(File.Exists(Path.Combine(root, "evil.txt")));
        Assert.True(File.Exists(target + "good.txt"));
        string missing = Path.Combine(root, "missing.txt");
        // Each reader returns null for a missing file instead of throwing.
        Assert.Null(ResourcesTools.ReadFile(missing));
        Assert.Null(ResourcesTools.ReadFileToByte(missing));
        Assert.Null(GameTools.ReadFileByLines(missing));
        Assert.Null(GameTools.GetMD5(missing));
    }

    [Fact]
    public void PlatformNamesPathsAndResourcePathsFollowTheirRules()
    {
        Scene.New();
        // The real paths are saved first, and the platform is reset to LinuxPlayer in finally, so
        // a failed check cannot leak a platform setting into later code.
        string data = Application.dataPath, persistent = Application.persistentDataPath;
        try
        {
            Application.PlatformSetting = RuntimePlatform.Android;
            Assert.Equal("Android", GameTools.GetPlatformName());
            Assert.Equal("Android", ResourcesTools.GetPlatformName());
            Assert.Equal(persistent + "/StreamingAssets/", GameTools.StreamingAssetsPathDownloadCreatPath);
            Assert.Equal(persistent + "/StreamingAssets/", ResourcesTools.StreamingAssetsPathDownloadCreatPath);
            Assert.Equal("jar:file://" + data + "!/assets/", GameTools.StreamingAssetsBuildInPath);
            Application.PlatformSetting = RuntimePlatform.IPhonePlayer;
            Assert.Equal("IOS", GameTools.GetRunTimePlatformName());
            Assert.Equal("IOS", ResourcesTools.GetPlatformName());
            Assert.Equal(data + "/Raw/", ResourcesTools.StreamingAssetsPathHasBuildPath);
            Application.PlatformSetting = RuntimePlatform.WindowsEditor;
            // In the editor the two helpers disagree: GameTools reports Android while
            // ResourcesTools reports Windows32.
            Assert.Equal("Android", GameTools.GetPlatformName());
            Assert.Equal("Windows32", ResourcesTools.GetPlatformName());
            Assert.Equal(data + "/StreamingAssets/", GameTools.StreamingAssetsPathDownloadCreatPath);
        }
        finally { Application.PlatformSetting = RuntimePlatform.LinuxPlayer; }
        // On LinuxPlayer, GameTools falls to Windows32.
        Assert.Equal("Windows32", GameTools.GetPlatformName());

        // Resources2DPath picks a folder from the name. "I_" names go to 2D/Hero; "Mon" names go
        // to 2D/Model plus the part before the underscore; anything else goes to 2D/NONE.
        Assert.Equal("2D/Hero/I_pet01", ResourcesTools.Resources2DPath("I_pet01"));
        Assert.Equal("2D/Model/Mon001/Mon001_a", ResourcesTools.Resources2DPath("Mon001_a"));
        Assert.Equal("2D/NONE/Tank", ResourcesTools.Resources2DPath("Tank"));
        Assert.Equal("3D/Models/Mon001", ResourcesTools.Resources3DPath("Mon001"));
        Assert.Equal("3D/ModelsFrame/MonFrame1", ResourcesTools.Resources3DPath("MonFrame1"));
        Assert.Equal("UIRoot", ResourcesTools.Resources3DPath("UIRoot"));
        // Resources3DPath sends Mon and MonFrame names to separate folders and returns UIRoot
        // unchanged. An unknown name becomes 3D/NONE/NONE, so the name itself is dropped too.
        Assert.Equal("3D/NONE/NONE", ResourcesTools.Resources3DPath("Tank"));
        // Bundle names are resource paths with each slash replaced by a dot.
        Assert.Equal("2D.Hero.I_pet01", GameTools.ConvertToAssetBundleName("2D/Hero/I_pet01"));
        Keys();
        Assert.Equal("language_chinese_config_md5", GameTools.languageConfigName);
        Assert.Equal(@"\u5766\u41", GameTools.ChineseCodeToUnicode("坦A"));
        // SplitArray takes the source, a start index and a length: starting at index 1 and taking
        // 2 gives {2, 3}.
        Assert.Equal(new byte[] { 2, 3 }, GameTools.Instance.SplitArray(new byte[] { 1, 2, 3, 4 }, 1, 2));
        // GetCurTime returns Unix time in milliseconds, within one second of now.
        Assert.InRange(GameTools.Instance.GetCurTime() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
        GameTools.mapSize = 10;
        // With mapSize 10, the position x 3, z 4 maps to the index pair 13, 6.
        Assert.Equal(new List<int> { 13, 6 }, GameTools.MapPosToMeshIndex(new Vector3(3, 0, 4)));
    }

    [Fact]
    public void DownloadsSaveUnpackAndCallBackOrReportTheError()
    {
        string root = Scene.New();
        using Server.GameServers servers = Server.GameServers.Start(filesDir: root);
        // The proxy variable is pointed at the same local server that serves the files.
        Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + servers.HttpPort);
        string cdn = "http://127.0.0.1:" + servers.HttpPort + "/";
        string dir = Path.Combine(root, "dl") + "/";
        // CDNUrl is stored without its trailing slash. DownLoadFileWithZip builds its URL from
        // CDNUrl and a name, while DownloadFileWithZip takes the full URL.
        new GameObject("Address").AddComponent<AddressManager>().CDNUrl = cdn.TrimEnd('/');
        int done = 0;
        object[] failed = null;
        ResourcesTools.Ins.DownloadFileWithZip(cdn + "GameBaseConfig.zip", "GameBaseConfig", dir, objs => done++);
        ResourcesTools.Ins.DownLoadFileWithZip("GameWordsConfig", dir, objs => done++);
        ResourcesTools.Ins.DownloadFile(cdn + "icon/a.png", dir + "a.png", objs => done++);
        // This file is not served, so the error callback should get the 404 text first and the
        // requested URL second.
        ResourcesTools.Ins.DownloadFileWithZip(cdn + "MainDll.dll.bytes.core", "MainDll", dir, objs => failed = objs);

        // Waits for the three success callbacks, the one failure and the saved image, whichever
        // arrives last.
        Assert.True(Scene.RunUntil(() => done == 3 && failed != null && File.Exists(dir + "a.png")));
        // The zipped configs are unpacked into the download folder from
        // StreamingAssetsPathDownloadCreatPath, not into dir.
        Assert.True(File.Exists(ResourcesTools.StreamingAssetsPathDownloadCreatPath + "ClientConfig.txt"));
        Assert.True(File.Exists(ResourcesTools.StreamingAssetsPathDownloadCreatPath + "RandomNameWords.txt"));
        Assert.False(File.Exists(dir + "GameBaseConfig.zip"));
        Assert.True(new Texture2D(1, 1).LoadImage(File.ReadAllBytes(dir + "a.png")));
        Assert.Contains("404", (string)failed[0]);
        Assert.Equal(cdn + "MainDll.dll.bytes.core", failed[1]);
        // CheckError answers a null request with a fixed message.
        Assert.Equal("www is null", ResourcesTools.Ins.CheckError(null));
    }

    [Fact]
    public void AssetsComeFromResourcesThenTheBundleThenTheNonePlaceholder()
    {
        Scene.New();
        string res = Path.Combine(Application.dataPath, "Resources");
        Texture2D item = new Texture2D(2, 3);
        Directory.CreateDirectory(Path.Combine(res, "2D/Item"));
        File.WriteAllBytes(Path.Combine(res, "2D/Item/I_item1.png"), item.EncodeToPNG());
        File.WriteAllText(Path.Combine(res, "UITank.prefab"), "{\"name\": \"UITank\", \"components\": [], \"children\": [{\"name\": \"Body\"}]}");
        // Bundle files are named with the platform name, then "_Assets.Resources.", then the
        // resource path in dotted form.
        string sa = ResourcesTools.StreamingAssetsPathDownloadCreatPath + "Windows32_Assets.Resources.";
        Directory.CreateDirectory(sa.Substring(0, sa.LastIndexOf('/')));
        File.WriteAllBytes(sa + "2D.Hero.I_pet1.assetbundle", new Texture2D(5, 6).EncodeToPNG());
        File.WriteAllText(sa + "3D.Building.build_home.assetbundle", "{\"name\": \"build_home\", \"components\": [\"BoxCollider\"]}");

        // The lookup order shows in the heights. I_item1 comes from Resources (3), I_pet1 exists
        // only as a bundle (6), and I_pet2 exists in neither, so the fallback texture (4) is
        // returned.
        Assert.Equal(3, ResourcesEx.LoadTex("I_item1").height);
        Assert.Equal(6, ResourcesEx.LoadTex("I_pet1").height);
        Assert.Equal(4, ResourcesEx.LoadTex("I_pet2").height);
        // The children listed in the prefab JSON become child transforms, so "Body" can be found.
        Assert.NotNull(ResourcesEx.LoadObject("UITank").transform.Find("Body"));
        Assert.NotNull(ResourcesEx.LoadObject("build_home").GetComponent<BoxCollider>());
        // An object found nowhere falls back to the NONE placeholder and comes back as its clone.
        Assert.Equal("NONE(Clone)", ResourcesEx.LoadObject("build_none").name);
    }
}
