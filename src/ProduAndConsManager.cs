/*
 * Unpacks a downloaded base-config archive into a fresh folder and passes each file's text to
 * InitData, keyed by the file name without its extension. It then moves the start-up state to
 * ProcessConfig. The lazily created instance holds no state of its own.
 */
using System.IO;

/// <summary>
/// 基础配置的解压与分发 解压后逐个交给InitData 供热更代码读取
/// </summary>
public class ProduAndConsManager
{
    private static ProduAndConsManager instance;

    public static ProduAndConsManager Instance
    {
        get
        {
            if (instance == null)
                instance = new ProduAndConsManager();
            return instance;
        }
    }

    /// <summary>
    /// 解压基础配置 把每个文件(去掉扩展名为key)交给InitData 然后进入ProcessConfig
    /// </summary>
    public void DeCompressGameBaseConfig(string zipPath)
    {
        string targetDir = GameTools.StreamingAssetsPathDownloadCreatPath + "GameBaseConfig/";
        // The old folder is cleared first, so files left from an earlier unpack are not passed on
        // again.
        if (Directory.Exists(targetDir))
            Directory.Delete(targetDir, true);
        GameTools.Decompress(zipPath, targetDir, string.Empty);
        foreach (string file in Directory.GetFiles(targetDir, "*", SearchOption.AllDirectories))
        {
            // Key example: GameBaseConfig/sub/item.json gives item, so files with the same name in
            // different folders share a key.
            InitData.Instance.SetClientConfigData(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
        }
        InitData.Instance.state = GameState.ProcessConfig;
    }
}
