// Stand-in for the smaller Unity engine modules the scripts name: UnityEngine.UI, Events, Networking, Profiling and SceneManagement.
// The scripts only import the last four; each keeps one of its types so that the namespace exists.
namespace UnityEngine.UI
{
    public class Text : Behaviour { }

    public class Dropdown : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
