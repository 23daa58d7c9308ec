/*
 * Adds load-more behaviour to an NGUI scroll view. Each time a drag finishes, the scrollbars are
 * updated and the constraint offset at the content's lower bound is checked. If the bottom has
 * been reached, ClassName.FunctionName is called through MonoManager to add entries, and the grid
 * is then laid out again.
 */
using System;
using UnityEngine;

//滚动视图
public class ScrollviewContronl : MonoBehaviour
{
    public UIScrollView     scrollView;         //滚动视图
    public GameObject       item;               //滚动视图子物体
    public GameObject       grid;               //滚动视图网格子物体

    public string ClassName = string.Empty;
    public string FunctionName = string.Empty;

    Vector3 startPos = Vector3.zero;            //滚动视图填充式 起始位置

    void initControl()
    {
        // Replaces any scrollView assigned in the Inspector with the UIScrollView on this same
        // object.
        scrollView = this.transform.GetComponent<UIScrollView>();
    }

    void OnEnable()
    {
        initControl();
        // It subscribes here and unsubscribes in OnDisable, so repeated enable cycles do not
        // attach the handler more than once.
        scrollView.onDragFinished += OnDragFinished;
    }

    void OnDisable()
    {
        scrollView.onDragFinished -= OnDragFinished;
    }

    //滚动视图拖动结束
    void OnDragFinished()
    {
        scrollView.UpdateScrollbars(true);
        Vector3 constraint = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.min); 
        // A y offset of at most one unit counts as reaching the bottom of the content.
        if (constraint.y <= 1f)
        {
            getInfo();
        }
        flushRank();
    }

    //获取滚动视图需要添加的信息
    void getInfo()
    {
        // Exceptions from the called method are logged and not thrown, so OnDragFinished still
        // goes on to flushRank.
        try
        {
            MonoManager.Ins.CallFuncWithSingleInstance(ClassName,FunctionName);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }


    void dragStart()
    {
        startPos = scrollView.gameObject.transform.localPosition;
    }

    /// <summary>
    /// Turning off keepWithinPanel and repositioning at once lays out newly added items
    /// immediately, without waiting for the grid's own update.
    /// </summary>
    public void flushRank()
    {
        NGUITools.SetDirty(grid);
        grid.GetComponent<UIGrid>().keepWithinPanel = false;
        grid.GetComponent<UIGrid>().repositionNow = true;
        grid.GetComponent<UIGrid>().Reposition();
    }
}
