// Stand-in for the Unity engine's built-in components the scripts hold: AudioSource (isPlaying from Play to Stop or the clip's end),
// Camera, Light, colliders and renderers (plain values, no renderer behind them), GUI (draws nothing), AsyncOperation.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float startedAt = -1f;
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }

        /// <summary>From Play until Stop, or until the clip's length has passed in engine time when it does not loop.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (!loop && Time.time - startedAt >= clip.length / (pitch <= 0 ? 1f : pitch)) playing = false;
                return playing;
            }
        }

        public void Play() { playing = true; startedAt = Time.time; }

        public void Stop() { playing = false; }

        public void Pause() { playing = false; }
    }

    public class Camera : Behaviour { }

    public class Light : Behaviour
    {
        public float shadowStrength { get; set; } = 1f;
    }

    public class Collider : Component { public bool enabled { get; set; } = true; }

    public class BoxCollider : Collider { }

    public class Renderer : Component { public bool enabled { get; set; } = true; }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public class MeshFilter : Component { }

    public class LightmapData { }

    public static class GUI
    {
        /// <summary>There is no renderer: nothing is drawn.</summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
