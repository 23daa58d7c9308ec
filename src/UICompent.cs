/*
 * Turns Inspector-assigned lists of NGUI and UGUI components into name-keyed dictionaries, so
 * callers can fetch a widget by its GameObject name. Each component kind has its own list, a
 * built-once flag and a dictionary. Its InitX method fills the dictionary from the list the first
 * time it runs, and the matching GetX calls that InitX first, so lookups work whether or not Init
 * was called. Init builds every kind and sets HasInited. Clear empties all lists and dictionaries
 * but leaves the flags set, so later lookups return null instead of rebuilding.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UICompent : MonoBehaviour
{
    /// <summary>
    /// Assigned in the Inspector; each list feeds the dictionary of the same kind below, keyed by
    /// each element's GameObject name.
    /// </summary>
    public List<Transform> transforms;
    public List<UILabel> labels;
    public List<UITexture> texs;
    public List<UISprite> sprites;
    public List<UIEventListener> listeners;
    public List<UISlider> sliders;
    public List<UITable> tables;
    public List<UIGrid> grids;
    public List<UICompent> compents;
    public List<UIInput> inputs;
    public List<TweenScale> scales;
    public List<TweenPosition> positions;
    public List<TweenAlpha> alphas;
    public List<UIToggle> toggles;
    public List<Dropdown> ugui_DropdownList;
    public List<Text> ugui_Text;
    /// <summary>
    /// Only Init sets this; lazy builds through the getters leave it false.
    /// </summary>
    private bool hasInited;
    /// <summary>
    /// One flag per kind; once it is true, that kind's list is never read again, even if the list
    /// changes afterwards.
    /// </summary>
    private bool hasTransfromInited = false;
    private bool hasUILabelInited = false;
    private bool hasUITextureInited = false;
    private bool hasUISpriteInited = false;
    private bool hasUIEventListenerInited = false;
    private bool hasUIWrapcompentExInited = false;
    private bool hasUISliderInited = false;
    private bool hasUITableInited = false;
    private bool hasUIGridInited = false;
    private bool hasUICompentInited = false;
    private bool hasUIInputInited = false;
    private bool hasTweenScaleInited = false;
    private bool hasTweenPosotionInited = false;
    private bool hasTweenAlphaInited = false;
    private bool hasToggleInited = false;
    private bool hasUguiDropdownListInited = false;
    private bool hasUguiTextInited = false;

    //==================组件缓存数据========================
    private Dictionary<string, Transform> panelDic = new Dictionary<string, Transform>();
    private Dictionary<string, UILabel> labelDic = new Dictionary<string, UILabel>();
    private Dictionary<string, UITexture> texDic = new Dictionary<string, UITexture>();
    private Dictionary<string, UISprite> spriteDic = new Dictionary<string, UISprite>();
    private Dictionary<string, UIEventListener> buttonlDic = new Dictionary<string, UIEventListener>();
    private Dictionary<string, UISlider> slidertDic = new Dictionary<string, UISlider>();
    private Dictionary<string, UITable> uiTableDic = new Dictionary<string, UITable>();
    private Dictionary<string, UIGrid> uiGridDic = new Dictionary<string, UIGrid>();
    private Dictionary<string, UICompent> uiCompentDic = new Dictionary<string, UICompent>();
    private Dictionary<string, UIInput> uiInputDic = new Dictionary<string, UIInput>();
    private Dictionary<string, TweenScale> tweenScaletDic = new Dictionary<string, TweenScale>();
    private Dictionary<string, TweenPosition> tweenPositionDic = new Dictionary<string, TweenPosition>();
    private Dictionary<string, TweenAlpha> tweenAlphatDic = new Dictionary<string, TweenAlpha>();
    private Dictionary<string, UIToggle> toggleDic = new Dictionary<string, UIToggle>();
    private Dictionary<string, Dropdown> uguiDropdownListDic = new Dictionary<string, Dropdown>();
    private Dictionary<string, Text> uguiTextDic = new Dictionary<string, Text>();

    /// <summary>
    /// True only after Init has run to the end; a throw in any builder leaves it false.
    /// </summary>
    public bool HasInited
    {
        get { return hasInited; }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Calls each builder once, and their order carries no dependency, since every kind has its own
    /// list and dictionary. Kinds already built lazily by a getter are skipped through their flags.
    /// </summary>
    public void Init()
    {
        InitTransform();
        InitUILabel();
        InitUISprite();
        InitUITexture();
        InitUIListeners();
        InitUISlider();
        InitUITable();
        InitUIGrid();
        InitUICompent();
        InitUIInput();
        InitTweenAlpha();
        InitTweenPosition();
        InitTweenScale();
        InitToggle();
        InitUguiDropdownList();
        InitUguiText();
        hasInited = true;
    }
    //UGUI组件 Text的初始化函数
    void InitUguiText()
    {
        // A null list still sets the flag, which leaves the dictionary empty for good; null
        // entries are skipped. A repeated name makes Dictionary.Add throw before the flag is set,
        // so the next lookup clears the dictionary, retries the build and throws again.
        if (!hasUguiTextInited)
        {
            if (ugui_Text != null)
            {
                // Clearing first means a retry after a failed attempt starts from an empty
                // dictionary rather than adding to partial contents.
                uguiTextDic.Clear();
                for (int i = 0; i < ugui_Text.Count; i++)
                {
                    Text temp = ugui_Text[i];
                    if (temp != null)
                        uguiTextDic.Add(temp.name, temp);
                }
            }
            hasUguiTextInited = true;
        }
    }


    void InitUguiDropdownList()
    {
        // Same pattern as the Text builder, keyed by each Dropdown's GameObject name.
        if (!hasUguiDropdownListInited)
        {
            if (ugui_DropdownList != null)
            {
                uguiDropdownListDic.Clear();
                for (int i = 0; i < ugui_DropdownList.Count; i++)
                {
                    Dropdown temp = ugui_DropdownList[i];
                    if (temp != null)
                        uguiDropdownListDic.Add(temp.name, temp);
                }
            }
            hasUguiDropdownListInited = true;
        }
    }


    void InitTransform()
    {
        if (!hasTransfromInited)
        {
            if (transforms != null)
            {
                // Transforms go into panelDic, which GetTransform reads.
                panelDic.Clear();
                for (int i = 0; i < transforms.Count; i++)
                {
                    Transform temp = transforms[i];
                    if (temp != null)
                        panelDic.Add(temp.name, temp);
                }
            }
            hasTransfromInited = true;
        }
    }
    void InitUILabel()
    {
        if (!hasUILabelInited)
        {
            // A list entry whose object was destroyed compares equal to null under Unity's
            // overloaded operator, so it is skipped here.
            if (labels != null)
            {
                labelDic.Clear();
                for (int i = 0; i < labels.Count; i++)
                {
                    UILabel temp = labels[i];
                    if (temp != null)
                        labelDic.Add(temp.name, temp);
                }
            }
            hasUILabelInited = true;
        }
    }
    void InitUISprite()
    {
        if (!hasUISpriteInited)
        {
            // Sprites and textures, built next, are also the two lists whose entries Clear sets to
            // null one by one.
            if (sprites != null)
            {
                spriteDic.Clear();
                for (int i = 0; i < sprites.Count; i++)
                {
                    UISprite temp = sprites[i];
                    if (temp != null)
                        spriteDic.Add(temp.name, temp);
                }
            }
            hasUISpriteInited = true;
        }
    }
    void InitUITexture()
    {
        if (!hasUITextureInited)
        {
            if (texs != null)
            {
                texDic.Clear();
                for (int i = 0; i < texs.Count; i++)
                {
                    UITexture temp = texs[i];
                    if (temp != null)
                        texDic.Add(temp.name, temp);
                }
            }
            hasUITextureInited = true;
        }
    }
    void InitUIListeners()
    {
        if (!hasUIEventListenerInited)
        {
            // Event listeners are stored in buttonlDic, which GetEventListener reads.
            if (listeners != null)
            {
                buttonlDic.Clear();
                for (int i = 0; i < listeners.Count; i++)
                {
                    UIEventListener temp = listeners[i];
                    if (temp != null)
                        buttonlDic.Add(temp.name, temp);
                }
            }
            hasUIEventListenerInited = true;
        }
    }
    void InitUISlider()
    {
        if (!hasUISliderInited)
        {
            if (sliders != null)
            {
                slidertDic.Clear();
                for (int i = 0; i < sliders.Count; i++)
                {
                    UISlider temp = sliders[i];
                    if (temp != null)
                        slidertDic.Add(temp.name, temp);
                }
            }
            hasUISliderInited = true;
        }
    }

    /// <summary>
    /// Tables and grids follow the same name rule; a UITable and a UIGrid on objects of one name
    /// are kept apart by their separate dictionaries.
    /// </summary>
    void InitUITable()
    {
        if (!hasUITableInited)
        {
            if (tables != null)
            {
                uiTableDic.Clear();
                for (int i = 0; i < tables.Count; i++)
                {
                    UITable temp = tables[i];
                    if (temp != null)
                        uiTableDic.Add(temp.name, temp);
                }
            }
            hasUITableInited = true;
        }
    }

    void InitUIGrid()
    {
        if (!hasUIGridInited)
        {
            if (grids != null)
            {
                uiGridDic.Clear();
                for (int i = 0; i < grids.Count; i++)
                {
                    UIGrid temp = grids[i];
                    if (temp != null)
                        uiGridDic.Add(temp.name, temp);
                }
            }
            hasUIGridInited = true;
        }
    }

    void InitUICompent()
    {
        if (!hasUICompentInited)
        {
            // Nested UICompent entries are indexed by name but not initialized here; each one
            // builds its own dictionaries lazily when its getters are called.
            if (compents != null)
            {
                uiCompentDic.Clear();
                for (int i = 0; i < compents.Count; i++)
                {
                    UICompent temp = compents[i];
                    if (temp != null)
                        uiCompentDic.Add(temp.name, temp);
                }
            }
            hasUICompentInited = true;
        }
    }

    void InitUIInput()
    {
        if (!hasUIInputInited)
        {
            // Input fields follow the same once-only rule, so an input added to the list after the
            // first lookup cannot be reached by name.
            if (inputs != null)
            {
                uiInputDic.Clear();
                for (int i = 0; i < inputs.Count; i++)
                {
                    UIInput temp = inputs[i];
                    if (temp != null)
                        uiInputDic.Add(temp.name, temp);
                }
            }
            hasUIInputInited = true;
        }
    }

    void InitTweenPosition()
    {
        if (!hasTweenPosotionInited)
        {
            // The three tween kinds each have their own dictionary, so a TweenPosition and a
            // TweenAlpha on the same GameObject do not collide.
            if (positions != null)
            {
                tweenPositionDic.Clear();
                for (int i = 0; i < positions.Count; i++)
                {
                    TweenPosition temp = positions[i];
                    if (temp != null)
                        tweenPositionDic.Add(temp.name, temp);
                }
            }
            hasTweenPosotionInited = true;
        }
    }

    void InitTweenAlpha()
    {
        if (!hasTweenAlphaInited)
        {
            if (alphas != null)
            {
                tweenAlphatDic.Clear();
                for (int i = 0; i < alphas.Count; i++)
                {
                    TweenAlpha temp = alphas[i];
                    if (temp != null)
                        tweenAlphatDic.Add(temp.name, temp);
                }
            }
            hasTweenAlphaInited = true;
        }
    }

    void InitTweenScale()
    {
        if (!hasTweenScaleInited)
        {
            if (scales != null)
            {
                tweenScaletDic.Clear();
                for (int i = 0; i < scales.Count; i++)
                {
                    TweenScale temp = scales[i];
                    if (temp != null)
                        tweenScaletDic.Add(temp.name, temp);
                }
            }
            hasTweenScaleInited = true;
        }
    }

    void InitToggle()
    {
        if (!hasToggleInited)
        {
            if (toggles != null)
            {
                toggleDic.Clear();
                for (int i = 0; i < toggles.Count; i++)
                {
                    UIToggle temp = toggles[i];
                    if (temp != null)
                        toggleDic.Add(temp.name, temp);
                }
            }
            hasToggleInited = true;
        }

    }

    /// <summary>
    /// Builds the Dropdown dictionary if needed, then looks the name up; an unknown name, or a list
    /// that was null, returns null.
    /// </summary>
    public Dropdown GetUguiDropdownList(string name)
    {
        InitUguiDropdownList();
        Dropdown temp = null;
        if (uguiDropdownListDic.TryGetValue(name, out temp)) return temp;
        return null;
    }

    public Text GetUguiText(string name)
    {
        InitUguiText();
        Text temp = null;
        if (uguiTextDic.TryGetValue(name, out temp)) return temp;
        return null;
    }

    /// <summary>
    /// A Transform can be fetched under the same name as a label or sprite, because each kind has
    /// its own dictionary.
    /// </summary>
    public Transform GetTransform(string key)
    {
        InitTransform();
        Transform temp = null;
        if (panelDic.TryGetValue(key, out temp)) return temp;
        return null;
    }

    public UILabel GetUILabel(string name)
    {
        InitUILabel();
        UILabel temp = null;
        // On a miss, TryGetValue leaves temp as null, so both returns yield the same value.
        if (labelDic.TryGetValue(name, out temp)) return temp;
        return temp;
    }

    public UISprite GetUISprite(string name)
    {
        InitUISprite();
        UISprite temp = null;
        if (spriteDic.TryGetValue(name, out temp)) return temp;
        return temp;
    }

    public UITexture GetUITexture(string key)
    {
        InitUITexture();
        UITexture temp = null;
        if (texDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }
    public UIEventListener GetEventListener(string key)
    {
        InitUIListeners();
        UIEventListener temp = null;
        if (buttonlDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }
    /// <summary>
    /// Slider lookups read slidertDic, which is built from sliders.
    /// </summary>
    public UISlider GetUISlider(string key)
    {
        InitUISlider();
        UISlider temp = null;
        if (slidertDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }
    public UITable GetUITable(string key)
    {
        InitUITable();
        UITable temp = null;
        if (uiTableDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }
    public UIGrid GetUIGrid(string key)
    {
        InitUIGrid();
        UIGrid temp = null;
        if (uiGridDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }

    /// <summary>
    /// Returns a child UICompent by name; its own lookups work without calling its Init.
    /// </summary>
    public UICompent GetUICompent(string key)
    {
        InitUICompent();
        UICompent temp = null;
        if (uiCompentDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }

    public UIInput GetUIInput(string key)
    {
        InitUIInput();
        UIInput temp = null;
        if (uiInputDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }

    /// <summary>
    /// Each tween getter reads only its own tween dictionary.
    /// </summary>
    public TweenPosition GetTweenPosition(string key)
    {
        InitTweenPosition();
        TweenPosition temp = null;
        if (tweenPositionDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }
    public TweenAlpha GetTweenAlpha(string key)
    {
        InitTweenAlpha();
        TweenAlpha temp = null;
        if (tweenAlphatDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }

    public TweenScale GetTweenScale(string key)
    {
        InitTweenScale();
        TweenScale temp = null;
        if (tweenScaletDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }

    /// <summary>
    /// Like every getter here, it returns null for a missing name rather than throwing.
    /// </summary>
    public UIToggle GetToggle(string key)
    {
        InitToggle();
        UIToggle temp = null;
        if (toggleDic.TryGetValue(key, out temp)) return temp;
        return temp;
    }


    /// <summary>
    /// 缓存数据清除
    /// </summary>
    public void Clear()
    {
        // Texture and sprite entries are set to null before the lists are emptied; the Count
        // checks only skip work on empty lists. A null texs or sprites list skips this step.
        if (texs != null && texs.Count > 0)
        {
            for (int i = 0; i < texs.Count; i++)
            {
                texs[i] = null;
            }
        }
        if (sprites != null && sprites.Count > 0)
        {
            for (int i = 0; i < sprites.Count; i++)
            {
                sprites[i] = null;
            }
        }
        // Emptying these two dictionaries early does not change the outcome, since every
        // dictionary is cleared again below.
        if (texDic.Count > 0) texDic.Clear();
        if (spriteDic.Count > 0) spriteDic.Clear();

        // The lists are emptied in place, so the Inspector-assigned List objects remain the same
        // instances with zero elements.
        transforms.Clear();
        labels.Clear();
        texs.Clear();
        sprites.Clear();
        listeners.Clear();
        sliders.Clear();
        tables.Clear();
        grids.Clear();
        compents.Clear();
        inputs.Clear();
        scales.Clear();
        positions.Clear();
        alphas.Clear();
        toggles.Clear();
        ugui_DropdownList.Clear();
        ugui_Text.Clear();

        // The built flags and hasInited are not reset. After Clear, every getter finds its kind
        // already built and returns null for any name, and refilling a list does not make its
        // entries reachable.
        panelDic.Clear();
        labelDic.Clear();
        texDic.Clear();
        spriteDic.Clear();
        buttonlDic.Clear();
        slidertDic.Clear();
        uiTableDic.Clear();
        uiGridDic.Clear();
        uiCompentDic.Clear();
        uiInputDic.Clear();
        tweenAlphatDic.Clear();
        tweenScaletDic.Clear();
        tweenPositionDic.Clear();
        toggleDic.Clear();
        uguiDropdownListDic.Clear();
        uguiTextDic.Clear();
    }
}
