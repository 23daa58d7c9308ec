/*
 * Keeps a static reference to itself. In Start it creates a HelloUnityVideo and calls loadEngine
 * on it, but only when app is not already assigned.
 */
using UnityEngine;

public class VideoManager : MonoBehaviour
{
    public static VideoManager ins;
    public HelloUnityVideo app;
    public uint selfId;
    void Awake()
    {
        ins = this;
    }
    // Use this for initialization
    void Start ()
    {
        Init();
    }

    public void Init()
    {
        Debug.LogError("视频初始化");
        if (object.ReferenceEquals(app, null))
        {
            app = new HelloUnityVideo();
            app.loadEngine();
        }
    }
}
