/*
 * Keeps a process-wide millisecond clock that other threads can read. LaunchThread starts a
 * background thread that copies a Stopwatch's elapsed time into a shared field about once per
 * millisecond, and CurTime turns that field into seconds. A foreground service thread is started
 * alongside it.
 */
using System.Threading;

/// <summary>
/// 工作线程
/// </summary>
public class GameThread
{
    private static GameThread instance;
    /// <summary> 游戏服务线程 </summary>
    private Thread gameThread;

    /// <summary> 时间线程 用于整合时间通知主线程同步时间 </summary>
    private Thread timeThread;
    /// <summary> unity游戏启动毫秒数  多线程通用 </summary>
    private long realtimeSinceStartup;

    /// <summary>
    /// 单例模式
    /// </summary>
    static public GameThread Instance { get { if (null == instance) { instance = new GameThread(); } return instance; } }

    private GameThread()
    {

    }

    /// <summary>
    /// Seconds since the time thread started, e.g. 1500 ms reads as 1.5; stays 0 until LaunchThread
    /// has run and the first value has been stored.
    /// </summary>
    public float CurTime
    {
        get { return 1f * realtimeSinceStartup / 1000; }
    }
    
    /// <summary>
    /// 启动线程
    /// </summary>
    public void LaunchThread()
    {
        // Each thread is created only once, so repeated calls do not start duplicates.
        if (gameThread == null)
        {
            gameThread = new Thread(new ThreadStart(GameThreadStart));
            gameThread.Start();
        }

        if (timeThread == null)
        {
            timeThread = new Thread(new ThreadStart(TimeThreadStart));
            // Background, so this endless loop does not keep the process alive at exit.
            timeThread.IsBackground = true;
            timeThread.Start();
        }
    }

    /// <summary>
    /// 游戏服务线程初始化开始主体
    /// </summary>
    private void GameThreadStart()
    {

    }

    /// <summary>
    /// 不断的累加时间
    /// </summary>
    private void TimeThreadStart()
    {
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            // The Stopwatch supplies the time, not a count of sleeps, so late wakeups cause no
            // drift.
            Thread.Sleep(1);
            realtimeSinceStartup = watch.ElapsedMilliseconds;
        }
    }
}
