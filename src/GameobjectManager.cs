/*
 * Provides scene-wide helpers reached through the static Ins reference. These load and instantiate
 * prefabs from Resources, place clones under a parent, destroy objects and components, toggle
 * shadow strength on one light, and show a single pop-up message tip. The tip instance is shared
 * in MessageTipObj: both show methods reuse it if it exists, rewrite its label and resize its
 * background. They then start a coroutine that destroys it after a delay. Pressing T or Y in
 * Update turns shadows off or on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class GameobjectManager : MonoBehaviour
{
    public static GameobjectManager Ins;
    public GameObject mapObjRoot;
    public GameObject MessageTipObj;//提示信息的克隆体储存
    public Light light;//影子的光源
    public Camera myShareCamera;
    void Awake()
    {
        Ins = this;
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            SetShadow(false);
        }
        if (Input.GetKeyDown(KeyCode.Y))
        {
            SetShadow(true);
        }

    }
    public GameObject InsObj(string path)
    {


        // The cast assumes the asset at path is a GameObject prefab.
        return (GameObject)Instantiate(Resources.Load(path));

    }

    /// <summary>
    /// 创建对象
    /// </summary>
    /// <param name="oriObj">源对象</param>
    /// <param name="pos">创建的点</param>
    /// <param name="scale">创建对象的缩放</param>
    /// <param name="parent">创建对象的父对象</param>
    public GameObject CloneObj(GameObject oriObj, Vector3 pos, Vector3 scale, Transform parent, Quaternion rot)
    {
        if (oriObj != null)
        {
            GameObject createObj = GameObject.Instantiate(oriObj);
            // Position, scale and rotation are set after parenting, so they are relative to
            // parent. With a null parent they act as world values.
            createObj.transform.parent = parent;
            createObj.transform.localPosition = pos;
            createObj.transform.localScale = scale;
            createObj.transform.localRotation = rot;
            return createObj;
        }
        else
        {
            Debuger.Deb.LogError("传入的源对象为空,oriObj==null !!");
            return null;
        }
    }

    /// <summary>
    /// 创建资源
    /// </summary>
    /// <param name="resName">资源名字</param>
    /// <param name="pos">创建的点</param>
    /// <param name="rot">创建对象的角度</param>
    /// <param name="_parent">创建对象的父对象</param>
    public GameObject CreateGameobject(string resName, Vector3 pos, Quaternion rot, GameObject _parent,bool local = false)
    {
        //加载资源
        GameObject obj = (GameObject)Resources.Load(resName);
        if (obj != null)
        {
            //实例化
            GameObject _obj = Instantiate(obj);
            // Without a parent, pos and rot are not applied, and the instance keeps the prefab's
            // own position and rotation.
            if (_parent != null)
            {

                _obj.transform.parent = _parent.transform;//设置父对象
                // The parent is assigned first, and local then decides whether pos and rot are
                // read relative to _parent or in world space.
                if (local)
                {
                    _obj.transform.localPosition = pos;
                    _obj.transform.localRotation = rot;
                }
                else
                {
                    _obj.transform.position = pos;//设置实例化的位置
                    _obj.transform.rotation = rot;//设置实例化角度
                }
              

                // Scale is reset after parenting, so the local scale is 1 whatever the parent's
                // scale.
                _obj.transform.localScale = new Vector3(1f, 1f, 1f);//设置缩放大小

            }
            return _obj;
        }
        else
        {
            return null;
        }

    }

    public GameObject CreateGameobject(string resName)
    {
        //加载资源
        GameObject obj = (GameObject)Resources.Load(resName);
        if (obj != null)
        {
            //实例化
            return Instantiate(obj);
        }
        else
        {
            return null;
        }

    }
    /// <summary>
    /// 用新的名字加载资源
    /// </summary>
    public Texture GetTexture(string resName)
    {

        // Resources.Load returns null when nothing is found at resName, and that null passes
        // through the cast.
        return (Texture)Resources.Load(resName);
    }

    /// <summary>
    /// 销毁给定的对象
    /// </summary>
    public void DestoryObj(GameObject obj)
    {
        // Unity destroys the object at the end of the current frame, so it can still be used for
        // the rest of this frame.
        GameObject.Destroy(obj);
    }

    /// <summary>
    /// 设置影子
    /// </summary>
    public void SetShadow(bool haveShadow)
    {
        if (haveShadow)//显示影子
        {

            if (light != null)
                light.shadowStrength = 1;


        }
        else
        {

            if (light != null)
                light.shadowStrength = 0;
        }

    }

    /// <summary>
    /// 显示消息提示
    /// </summary>
    public void ShowMessageTip(string message, GameObject _parent,bool local = false)
    {
        // The name-based StopCoroutine calls match the name-based StartCoroutine calls, so a new tip
        // restarts the 1.5 s countdown instead of an older timer, of either kind, removing it early.
        StopCoroutine("ShowMessage");
        StopCoroutine("ShowMessageByTime");
        // Only a fresh instance is parented and placed. An existing tip keeps its current parent,
        // so _parent and local are ignored while a tip is still showing.
        if (MessageTipObj == null)
        {
            //加载资源
            GameObject obj = (GameObject)Resources.Load("UI/MessageTip");
            MessageTipObj = Instantiate(obj);
            if (_parent != null && MessageTipObj != null)
            {

                MessageTipObj.transform.parent = _parent.transform;//设置父对象
                if (local)
                {
                    MessageTipObj.transform.localPosition = Vector3.zero;
                    MessageTipObj.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    MessageTipObj.transform.position = Vector3.zero;//设置实例化的位置
                    MessageTipObj.transform.rotation = Quaternion.identity;//设置实例化角度
                }
               
                MessageTipObj.transform.localScale = new Vector3(1f, 1f, 1f);//设置缩放大小
            }
        }
        if (MessageTipObj != null)
        {
            //提示信息
            UISprite tipBgSprite = MessageTipObj.transform.Find("BgCenter/Bg1").GetComponent<UISprite>();
            UILabel tipText = MessageTipObj.transform.Find("BgCenter/TextShow").GetComponent<UILabel>();
            tipText.text = message;
            // The background width follows the rendered text plus 150 of padding. For example, a
            // label printed 200 wide gives a 350-wide background.
            tipBgSprite.width = (int)tipText.printedSize.x + 150;
            
        }
        // Started by name so that the name-based StopCoroutine calls in both show methods can
        // cancel it.
        StartCoroutine("ShowMessage");
    }

    IEnumerator ShowMessage()
    {
        // Once Unity destroys the tip, MessageTipObj compares equal to null, so the next show call
        // instantiates a new one.
        yield return new WaitForSeconds(1.5f);
        if (MessageTipObj != null)
            Destroy(MessageTipObj);
    }


    /// <summary>
    /// This is the delay read by ShowMessageByTime. Each call to ShowMessageTipByTime overwrites it
    /// before restarting the coroutine.
    /// </summary>
    float time;
    /// <summary>
    /// 显示消息提示按时间消失
    /// </summary>
    public void ShowMessageTipByTime(string message, GameObject _parent,float _time, bool local = false)
    {
        time = _time;
        StopCoroutine("ShowMessageByTime");
        StopCoroutine("ShowMessage");
        if (MessageTipObj == null)
        {
            //加载资源
            GameObject obj = (GameObject)Resources.Load("UI/MessageTip");
            MessageTipObj = Instantiate(obj);
            if (_parent != null && MessageTipObj != null)
            {

                MessageTipObj.transform.parent = _parent.transform;//设置父对象
                if (local)
                {
                    MessageTipObj.transform.localPosition = Vector3.zero;
                    MessageTipObj.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    MessageTipObj.transform.position = Vector3.zero;//设置实例化的位置
                    MessageTipObj.transform.rotation = Quaternion.identity;//设置实例化角度
                }
               
                MessageTipObj.transform.localScale = new Vector3(1f, 1f, 1f);//设置缩放大小
            }
        }
        if (MessageTipObj != null)
        {
            //提示信息
            UISprite tipBgSprite = MessageTipObj.transform.Find("BgCenter/Bg1").GetComponent<UISprite>();
            UILabel tipText = MessageTipObj.transform.Find("BgCenter/TextShow").GetComponent<UILabel>();
            tipText.text = message;
            tipBgSprite.width = (int)tipText.printedSize.x + 150;

        }
        // Follows the same flow as ShowMessageTip, but the tip is removed after _time seconds
        // instead of 1.5; passing 3 keeps it for 3 seconds.
        StartCoroutine("ShowMessageByTime");
    }

    IEnumerator ShowMessageByTime()
    {
        yield return new WaitForSeconds(time);//时间
        if (MessageTipObj != null)
            Destroy(MessageTipObj);
    }




    /// <summary>
    /// 根据父亲和自己的名字 找子物体
    /// </summary>
    /// <param name="FindName">要查找的名字 如果 要类似 a/b 此时的a//也就是父亲/也就是要找的对象名字</param>
    /// <param name="parent">要找的父对象</param>
    public Transform FindObjInParent(string FindName, Transform parent)
    {
        // The search runs only below parent.
        return parent.FindChild(FindName);
    }


    /// <summary>
    /// 销毁组件
    /// </summary>
    public void DestoryCom(MonoBehaviour mono)
    {
        // Only the component is removed; its GameObject stays in the scene.
        Destroy(mono);
    }
}
