// Stand-in for the smaller Unity engine modules the scripts name: UnityEngine.UI, Events, Networking, Profiling and SceneManagement.
namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text { get; set; } = string.Empty; }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = "Start" }; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}

namespace UnityEngine.UI
{
    public class Dropdown : Behaviour { public int value { get; set; } }
}
