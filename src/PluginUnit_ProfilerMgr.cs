/*
 * Persistent singleton holding two static profiling switches and monitor methods that only log
 * marker text. The formatted overload has an empty body, and nothing in this class reads the
 * switches.
 */
using Assets.Scripts.GameLogic.LevelGame.CommonDataModel;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// 代码性能检测管理插件接口脚本
/// </summary>
public class PluginUnit_ProfilerMgr : MonoBehaviour
{
    /// <summary>
    /// 是否启用Profiler采样
    /// </summary>
    public static bool EnableProfilerSample = true;
    /// <summary>
    /// 是否启用格式化字符串代码性能输出(控制台)
    /// </summary>
    public static bool EnableFormatStringOutput = true;



    
    static PluginUnit_ProfilerMgr ir;

    /// <summary>
    /// Unlike the other plugin units this constructor is public, but IR still creates the component
    /// through AddComponent.
    /// </summary>
    public PluginUnit_ProfilerMgr() { }

    /// <summary>
    /// 获取实体
    /// </summary>
    /// <returns></returns>
    public static PluginUnit_ProfilerMgr IR()
    {

        if (ir == null)
        {
            ir = FindObjectOfType<PluginUnit_ProfilerMgr>();
            if (ir == null)
            {
                ir = new GameObject("PluginUnit_ProfilerMgr").AddComponent<PluginUnit_ProfilerMgr>();
                GameObject.DontDestroyOnLoad(ir.gameObject);
            }
        }

        return ir;
    }

    /// <summary>
    /// A call with only a name picks this overload and logs, e.g. StartMonitor("Load").
    /// StartMonitor("Load {0}", 3) picks the params overload, which does nothing.
    /// </summary>
    public void StartMonitor(string name)
    {
        Debug.LogError("StartMonitor");
    }

    

    /// <summary>
    /// 提供开始检测功能
    /// </summary>
    /// <param name="formatName">格式化字符串参数 用{0}来执行格式化</param>
    /// <param name="args">Arguments.</param>
    public void StartMonitor(string formatName, params object[] args)
    {
    }

    /// <summary>
    /// Only logs; it keeps no state to pair with StartMonitor.
    /// </summary>
    public void EndMonitor()
    {
        Debug.LogError("EndMonitor");
    }
}
