/*
 * Caches the direct children of this object by name in Awake, so other code can fetch UI panels
 * through the static ins reference and GetUIByName. It also hides the start picture when asked.
 */
using UnityEngine;
using System.Collections.Generic;
public class GameUIManager : MonoBehaviour
{
    public GameObject uiRoot;
    public GameObject mainMenu;
    public GameObject UGuiCanvas;//ugui界面根节点
    public GameObject goTe_Start;
    Dictionary<string, GameObject> uidatas;
    public static GameUIManager ins;
    void Awake()
    {
        ins = this;
        uidatas = new Dictionary<string, GameObject>();
        for (int i = 0, max = gameObject.transform.childCount; i < max; i++)//将自己的物体字典缓存
        {
            GameObject childObj = gameObject.transform.GetChild(i).gameObject;
            // Children whose name contains "Camera" are skipped. When a name repeats, the first
            // child is kept and an error is logged.
            if(!childObj.name.Contains("Camera"))
            if (!uidatas.ContainsKey(childObj.name)) uidatas.Add(childObj.name, childObj);
            else Debug.LogError("UI 初始化失败 有重名：" + childObj.name);
        }
    }
   public GameObject GetUIByName(string uiName)
    {
        if (uidatas.ContainsKey(uiName))
            return uidatas[uiName];
        else
            Debug.LogError("ui名字错误");
        // An unknown name logs an error and returns null, so callers must check the result.
        return null;
    }
    public void HideStartPic()
    {
        goTe_Start.SetActive(false);
    }
}
