// Stand-in for the NGUI UI package: widgets with sizes and a label's printed size from its text, event listener delegates,
// a panel's constrain offset, a scroll view's drag-finished event, a grid that lays out its children, and tweens that move
// their value over engine time. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width { get; set; } = 100;
    public int height { get; set; } = 100;
    public float alpha { get; set; } = 1f;
}

public class UILabel : UIWidget
{
    string labelText = string.Empty;
    public int fontSize { get; set; } = 20;
    public string text { get { return labelText; } set { labelText = value ?? string.Empty; } }

    /// <summary>One line at fontSize: a CJK character a full em wide, anything else half an em.</summary>
    public Vector2 printedSize
    {
        get
        {
            float w = 0;
            foreach (char c in labelText) w += c > 0x2E80 ? fontSize : fontSize / 2f;
            return new Vector2(w, labelText.Length == 0 ? 0 : fontSize);
        }
    }
}

public class UISprite : UIWidget { }

public class UITexture : UIWidget { }

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

}

public class UISlider : UIWidget { }

public class UIInput : UIWidget { }

public class UIToggle : UIWidget { }

/// <summary>Lays out its active children in rows of maxPerLine (0: one row), cellWidth by cellHeight apart.</summary>
public class UIGrid : UIWidget
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine = 0;
    public bool keepWithinPanel;
    public bool repositionNow;

    public void Reposition()
    {
        repositionNow = false;
        int i = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf) continue;
            int x = maxPerLine > 0 ? i % maxPerLine : i;
            int y = maxPerLine > 0 ? i / maxPerLine : 0;
            child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, 0);
            i++;
        }
    }

    void Update() { if (repositionNow) Reposition(); }
}

public class UITable : UIGrid { }

public struct Bounds
{
    public Vector3 center, size;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    public Vector3 min { get { return center - size * 0.5f; } }
}

public class UIPanel : UIWidget
{
    /// <summary>The clip area in panel space, as x, y (centre) and z, w (size).</summary>
    public Vector4 baseClipRegion = new Vector4(0, 0, 300, 400);
    public Vector2 clipOffset;

    /// <summary>How far content spanning min..max must move to sit inside the clip area (0 where it already fits).</summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
        Vector2 clipMin = new Vector2(cx - baseClipRegion.z / 2, cy - baseClipRegion.w / 2);
        Vector2 clipMax = new Vector2(cx + baseClipRegion.z / 2, cy + baseClipRegion.w / 2);
        return new Vector3(Offset(min.x, max.x, clipMin.x, clipMax.x), Offset(min.y, max.y, clipMin.y, clipMax.y), 0);
    }

    static float Offset(float min, float max, float clipMin, float clipMax)
    {
        if (max - min <= clipMax - clipMin) return min < clipMin ? clipMin - min : max > clipMax ? clipMax - max : 0;
        return min > clipMin ? clipMin - min : max < clipMax ? clipMax - max : 0;
    }
}

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();
    public OnDragNotification onDragFinished;

    /// <summary>The content's extent in panel space; the host (a test, or the drag it plays) sets it.</summary>
    public Bounds bounds { get; set; }

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    public void UpdateScrollbars(bool recalculateBounds) { }

    /// <summary>The end of a drag, as NGUI reports it.</summary>
    public void Press(bool pressed) { if (!pressed && onDragFinished != null) onDragFinished(); }
}

public static class NGUITools
{
    public static void SetDirty(Object obj) { }
}

/// <summary>Moves its value from from to to over duration seconds of engine time, after delay.</summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float delay;
    float startTime = -1f;

    public void PlayForward()
    {
        startTime = Time.time + delay;
        enabled = true;
    }

    void Update()
    {
        if (startTime < 0 || Time.time < startTime) return;
        float t = duration > 0 ? Mathf.Clamp01((Time.time - startTime) / duration) : 1f;
        Sample(t);
        if (t >= 1f) { startTime = -1f; enabled = false; }
    }

    protected abstract void Sample(float f);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    protected override void Sample(float f) { transform.localScale = Vector3.Lerp(from, to, f); }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    protected override void Sample(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    protected override void Sample(float f)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = Mathf.Lerp(from, to, f);
    }
}
