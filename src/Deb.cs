/*
 * Routes logging to Unity's console only while the static IsEnableLog switch is on, and that
 * switch starts off, so both calls print nothing by default.
 */
using UnityEngine;

namespace Debuger
{
    /// <summary>
    /// 日志开关 开启时经Unity的Debug输出
    /// </summary>
    public class Deb
    {
        public static bool IsEnableLog = false;

        public static void Log(object message)
        {
            if (IsEnableLog)
                Debug.Log(message);
        }

        public static void LogError(object message)
        {
            if (IsEnableLog)
                Debug.LogError(message);
        }
    }
}
