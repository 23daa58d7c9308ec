/*
 * Holds frame timing and minimap settings as a scene singleton, and applies the frame-rate limits
 * when it wakes.
 */
using UnityEngine;

public class GameBaseSetting : MonoBehaviour 
{
    public static GameBaseSetting Ins;
    public int fps;
    private float perFrameTime;
    
    public int readyFrame;//表示准备多少帧
    public float speedArg;//表示速度乘以一个系数
    public float oneTime;//表示几次自动多少帧

    //小地图相关
    public float smallMapDistance;//小地图距离范围
    public float smallMapShowSize;//小地图展示大小

    /// <summary>
    /// 小地图默认距离范围
    /// </summary>
    private const float const_defaultSmallMapDistance = 16f;
    /// <summary>
    /// 小地图默认展示大小
    /// </summary>
    private const float const_defaultSmallMapShowSize = 10f;

    // 临时变量
    public string tempTankId;
    public int tempId;
    public int tempMapType;
    public string tempMapName;

    void Awake() 
    {
        Ins = this;
        Init();
    }

    void Init()
    {
        // With fps 25 this gives 0.04 seconds. VSync is turned off because Unity ignores
        // targetFrameRate while vSync is on.
        perFrameTime = 1f / fps;
        UnityEngine.QualitySettings.vSyncCount = 0;
        UnityEngine.Application.targetFrameRate = 25;
    }
    public float PerFrameTime
    {
        get { return perFrameTime; }
    }

    //放大缩小小地图
    public void ScaledUpSetSmallMapParam(float mul)
    {
        // The scale always starts from the default rather than the current size, so repeated calls
        // do not compound: mul 1.26 gives 12.6, which rounds to 13.
        smallMapShowSize = Mathf.RoundToInt(const_defaultSmallMapShowSize * mul);
    }
}
