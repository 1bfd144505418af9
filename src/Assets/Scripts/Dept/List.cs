/*
 * Lays out a node's children as a scrolling grid of pooled items inside "Viewport/Content". It
 * uses three columns when the width equals the 1000-unit baseline times ScreenScale, and one
 * column otherwise. Init builds every child item, sizes Content to the rows (never shorter than
 * the viewport) and places each item from the top-left corner. OnOpen starts each item's open
 * coroutine and fades the list in. OnClose fades the list out, stops those coroutines, clears each
 * item's CurrentData so GetItem can hand it out again, moves it to Trash and destroys the list.
 * Resize recomputes the grid and animates item sizes, positions and the Content size together, and
 * also resizes items that implement IResizable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Behaviours;
using System;

public class DptMenuListStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DptMenuList"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    public DptMenuListStyle(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }
}

public class DptMenuListData : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Data; }
    public override string GetRefClassName() { return "DptMenuList"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    public DptMenuListData(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }
}

public class DptMenuList : MonoBehaviour, IMenu<DptMenuListStyle, DptMenuListData>, IResizable
{
    /// <summary>
    /// Index i matches mItemOpenings[i], since OnOpen adds one coroutine per item in the same order
    /// and OnClose relies on that pairing.
    /// </summary>
    protected List<IMenu<InfosEnum, InfosEnum>> mCurrentItems = new List<IMenu<InfosEnum, InfosEnum>>();
    // animations d'ouverture des items, arrêtées à la fermeture
    private List<Coroutine> mItemOpenings = new List<Coroutine>();
    /// <summary>
    /// Static pool shared by every DptMenuList; an entry is free when its CurrentData is null,
    /// which OnClose sets.
    /// </summary>
    private static Dictionary<string, List<IMenu<InfosEnum, InfosEnum>>> MenuItemStock = new Dictionary<string, List<IMenu<InfosEnum, InfosEnum>>>();

    public RectTransform RectTr { get; set; }
    public DataNode CurrentData { get; set; }
    public bool IsSelected { get; set; }
    public bool IsPopup { get { return false; } }

    /// <summary>
    /// Starts at 3 and is overwritten by UpdateGridParamaters.
    /// </summary>
    int columnCount = 3;
    Vector2 spacing;
    Vector2 cellSize;
    RectOffset padding;

    public void Init(DataNode pDesc, Transform pParent, Style pStyle)
    {
        RectTr = GetComponent<RectTransform>();
        CurrentData = pDesc;
        RectTr.SetParent(pParent);
        RectTr.offsetMax = RectTr.offsetMin = Vector2.zero;
        // Must run before CreateItem, which sizes items from cellSize; it reads
        // CurrentData.Children, so CurrentData is set first.
        UpdateGridParamaters(RectTr.rect.size);

        for (int i = 0; i < CurrentData.Children.Count; i++)
        {
            mCurrentItems.Add(CreateItem(CurrentData.Children[i]));
        }

        // Computed after the items exist, because the row count comes from mCurrentItems.Count.
        Vector2 contentSize = GetContentSize(RectTr.rect.size);
        (RectTr.Find("Viewport/Content") as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentSize.x);
        (RectTr.Find("Viewport/Content") as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentSize.y);

        List<Vector2> itemPositions = GetPositionForItems(mCurrentItems.Count);
        for (int i = 0; i < mCurrentItems.Count; i++)
        {
            mCurrentItems[i].RectTr.anchoredPosition = itemPositions[i];
        }
    }

    /// <summary>
    /// Row is i / columnCount (integer division) and column is i % columnCount. With 3 columns,
    /// ScreenScale 1, padding 48, spacing 20 and cell 288, index 4 lands at x = 48+20+288 = 356 and
    /// y = -(0+20+288) = -308.
    /// </summary>
    List<Vector2> GetPositionForItems(int itemCount)
    {
        List<Vector2> result = new List<Vector2>();
        for(int i = 0; i < itemCount; i++)
        {
            Vector2 position = Vector2.zero;

            position.x += padding.left;
            position.x += spacing.x * (i % columnCount);
            position.x += cellSize.x * (i % columnCount);

            position.y -= padding.top;
            position.y -= spacing.y * (i / columnCount);
            position.y -= cellSize.y * (i / columnCount);

            result.Add(position);
        }
        return result;
    }

    protected IMenu<InfosEnum, InfosEnum> CreateItem(DataNode pNode)
    {
        IMenu<InfosEnum, InfosEnum> lItem = GetItem(pNode.Behaviour.MenuItemTemplate);
        if (lItem == null)
        {
            GameObject lGO;
            // Unlike the first-selection menu, the object is created from the node's own template
            // name.
            lItem = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface(pNode.Behaviour.MenuItemTemplate, typeof(IMenu<InfosEnum, InfosEnum>), out lGO);
            if (lGO.GetComponent<Button>() != null)
            {
                lGO.GetComponent<Button>().onClick.AddListener(() => OnItemClick(lItem));
            }
            // Add Item to the stock
            MenuItemStock[pNode.Behaviour.MenuItemTemplate].Add(lItem);
        }
        lItem.Init(pNode, null, pNode.Behaviour.MenuItemStyle);
        lItem.RectTr.SetParent(RectTr.Find("Viewport/Content"));
        // Top-left pivot and anchors match GetPositionForItems, whose y values grow negative
        // downward from the Content's top edge.
        lItem.RectTr.pivot = new Vector2(0f, 1f);
        lItem.RectTr.anchorMin = new Vector2(0f, 1f);
        lItem.RectTr.anchorMax = new Vector2(0f, 1f);
        lItem.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellSize.x);
        lItem.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellSize.y);

        lItem.RectTr.localScale = Vector3.one;

        // Only items implementing IResizable get their internal layout resized, with a duration of
        // 0.
        if (lItem is IResizable)
        {
            StartCoroutine((lItem as IResizable).Resize(cellSize, 0));
        }
        return lItem;
    }

    void OnItemClick(IMenu<InfosEnum, InfosEnum> pItem)
    {
        BaseApplication.GetInstance().MenuMgr.NavigateTo(pItem.CurrentData.Url);
    }

    protected IMenu<InfosEnum, InfosEnum> GetItem(string pName)
    {
        // Adding the key on first request keeps CreateItem's MenuItemStock[...] indexer from
        // throwing KeyNotFoundException.
        if (!MenuItemStock.ContainsKey(pName))
        {
            MenuItemStock.Add(pName, new List<IMenu<InfosEnum, InfosEnum>>());
        }
        for (int i = 0; i < MenuItemStock[pName].Count; i++)
        {
            if (MenuItemStock[pName][i].CurrentData == null)
            {
                return MenuItemStock[pName][i];
            }
        }
        return null;
    }

    public IEnumerator OnOpen()
    {
        Debug.Log("MenuList open");
        for (int i = 0; i < mCurrentItems.Count; i++)
        {
            // Handles are kept so OnClose can stop animations still running when the list closes.
            mItemOpenings.Add(StartCoroutine(mCurrentItems[i].OnOpen()));
        }
        UIAnimation lOpenAnim = new UIAnim_ChangeAlphaGroup(RectTr, 0.3f, 1, false);
        yield return lOpenAnim.DoAnimation();
    }
    public IEnumerator OnClose()
    {
        Debug.Log("MenuList close");
        UIAnimation lCloseAnim = new UIAnim_ChangeAlphaGroup(RectTr, 0.3f, 0, false);
        yield return lCloseAnim.DoAnimation();
        for (int i = 0; i < mCurrentItems.Count; i++)
        {
            if (mCurrentItems[i] != null)
            {
                StopCoroutine(mItemOpenings[i]);
                // A null CurrentData marks the item as free for GetItem on the next build.
                mCurrentItems[i].CurrentData = null;
                mCurrentItems[i].RectTr.SetParent(BaseApplication.GetInstance().MenuMgr.Trash);
            }
        }
        mCurrentItems.Clear();
        mItemOpenings.Clear();
        // Waits one frame after recycling the items before destroying the list's own object.
        yield return null;
        try
        {
            Destroy(this.gameObject);
        }
        catch { }
    }

    public void Select(DataNode pNode) { }
    public void Deselect(DataNode pNode) { }

    private void UpdateGridParamaters(Vector2 targetSize)
    {
        spacing = new Vector2(20, 20) * DepartementalMenuManager.ScreenScale;
        // liste menu widht in case of single colum is baseline width (1000) - (page padding 2 x 56) = (888)
        if(targetSize.x == 1000 * DepartementalMenuManager.ScreenScale)
        {
            // The 48 side padding fits three 288 cells and two 20 gaps exactly: 48+288*3+20*2+48 =
            // 1000 at scale 1.
            padding = new RectOffset((int)(48 * DepartementalMenuManager.ScreenScale), (int)(48 * DepartementalMenuManager.ScreenScale), 0, 0);
            // Six or fewer children fill two rows of square 288 cells; more children get the
            // shorter 288x134 cells.
            if(CurrentData.Children.Count <= 6)
            {
                cellSize = new Vector2(288, 288) * DepartementalMenuManager.ScreenScale;
            }
            else
            {
                cellSize = new Vector2(288, 134) * DepartementalMenuManager.ScreenScale;
            }
            columnCount = 3;
        }
        else
        {
            // Any other width, exact float equality included, gives a single column of 288x134
            // cells with 10 side padding.
            padding = new RectOffset((int)(10 * DepartementalMenuManager.ScreenScale), (int)(10 * DepartementalMenuManager.ScreenScale), 0, 0);
            cellSize = new Vector2(288, 134) * DepartementalMenuManager.ScreenScale;
            columnCount = 1;
        }
    }

    /// <summary>
    /// Width is the target width; height is the larger of the viewport height and the number of
    /// rows times (cell height + spacing). For example, 7 items in 3 columns give 3 rows, so 3*134
    /// + 3*20 = 462 at scale 1.
    /// </summary>
    Vector2 GetContentSize(Vector2 targetSize)
    {
        Vector2 result = new Vector2(targetSize.x, 0);

        int viewportHeight = (int)(RectTr.Find("Viewport") as RectTransform).rect.height;
        int rowCount = Mathf.CeilToInt(mCurrentItems.Count / (float)columnCount);
        int estimatedContentHeight = (int)cellSize.y * rowCount;
        estimatedContentHeight += (int)spacing.y * rowCount;
        estimatedContentHeight += padding.top + padding.bottom;

        result.y = Mathf.Max(viewportHeight, estimatedContentHeight);

        return result;
    }

    /// <summary>
    /// Raised and lowered by LaunchAndWait, so it counts item resizes still running.
    /// </summary>
    int coroutineCount = 0;

    /// <summary>
    /// Item resizes start as separate coroutines and are not awaited here; this coroutine ends when
    /// the grouped size and position animations finish.
    /// </summary>
    public IEnumerator Resize(Vector2 targetSize, float animDuration)
    {
        UpdateGridParamaters(targetSize);
        List<Vector2> itemPosition = GetPositionForItems(mCurrentItems.Count);

        // Every item's size and position, plus the Content size, go into one group played by a
        // single DoAnimation.
        UIAnim_Group group = new UIAnim_Group(false);
        for (int i = 0; i < mCurrentItems.Count; i++)
        {
            group.AddAnimation(new UIAnim_ChangeSize(animDuration, mCurrentItems[i].RectTr, cellSize));
            group.AddAnimation(new UIAnim_GoToPosition(animDuration, mCurrentItems[i].RectTr, itemPosition[i]));
        }

        Vector2 contentItemSize = GetContentSize(targetSize);
        group.AddAnimation(new UIAnim_ChangeSize(animDuration, RectTr.Find("Viewport/Content") as RectTransform, contentItemSize));

        for (int i = 0; i < mCurrentItems.Count; i++)
        {
            if (mCurrentItems[i] is IResizable)
            {
                StartCoroutine(LaunchAndWait((mCurrentItems[i] as IResizable).Resize(cellSize, animDuration)));
            }
        }
        yield return group.DoAnimation();
    }

    /// <summary>
    /// Yielding the inner IEnumerator runs it as a nested coroutine, so the decrement happens only
    /// after that item's Resize completes.
    /// </summary>
    IEnumerator LaunchAndWait(IEnumerator coroutine)
    {
        coroutineCount++;
        yield return coroutine;
        coroutineCount--;
    }
}
