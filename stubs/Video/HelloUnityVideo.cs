// Stand-in for the video SDK's engine wrapper: loadEngine records that the engine was loaded; there is no video device.
using UnityEngine;

public class HelloUnityVideo
{
    /// <summary>How many times an engine has been loaded in this process.</summary>
    public static int EngineLoads;

    public bool IsEngineLoaded { get; private set; }

    public void loadEngine()
    {
        EngineLoads++;
        IsEngineLoaded = true;
        Debug.Log("video engine loaded");
    }
}
