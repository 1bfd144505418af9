/*
 * Shows the first departemental screen as a paged grid of up to four pooled tiles, and each tile
 * navigates to its node's Url when clicked. Init takes the children of the "dpt_offices" node, or
 * of "departement" when that node is absent. It picks the grid cell size, spacing, column count
 * and padding from how many children there are, computes four slot positions once and builds the
 * first page. The Previous and Next buttons change gridPage and rebuild the page, moving the shown
 * tiles to the menu manager's Trash and creating new ones in the same four slots. Tiles come from
 * a static stock keyed by template name, and a stocked tile is handed out again only when its
 * CurrentData is null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Behaviours;
using System;

/// <summary>
/// Style enumeration entry tied to DptFirstMenuSelection, in the Main menu of the Departemental
/// template.
/// </summary>
public class DptFirstMenuSelectionStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DptFirstMenuSelection"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    public DptFirstMenuSelectionStyle(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }
}

/// <summary>
/// Data enumeration counterpart of DptFirstMenuSelectionStyle, with the same class, menu and
/// template binding.
/// </summary>
public class DptFirstMenuSelectionData : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Data; }
    public override string GetRefClassName() { return "DptFirstMenuSelection"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    public DptFirstMenuSelectionData(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }
}

public class DptFirstMenuSelection : MonoBehaviour, IMenu<DptFirstMenuSelectionStyle, DptFirstMenuSelectionData>
{
    protected List<IMenu<InfosEnum, InfosEnum>> mCurrentItems = new List<IMenu<InfosEnum, InfosEnum>>();
    /// <summary>
    /// Static, so every DptFirstMenuSelection instance shares one pool, keyed by the node's
    /// MenuItemTemplate string.
    /// </summary>
    private static Dictionary<string, List<IMenu<InfosEnum, InfosEnum>>> MenuItemStock = new Dictionary<string, List<IMenu<InfosEnum, InfosEnum>>>();

    GridUtils.GridParameters gridParams;

    public RectTransform RectTr { get; set; }
    public DataNode CurrentData { get; set; }
    public bool IsSelected { get; set; }
    public bool IsPopup { get { return false; } }

    List<DataNode> datas = new List<DataNode>();

    int gridPage;
    /// <summary>
    /// Number of four-tile pages, rounded up: 9 nodes give ceil(2.25) = 3 pages, and 0 nodes give
    /// 0.
    /// </summary>
    private int maxPage
    {
        get
        {
            return Mathf.CeilToInt(datas.Count / 4.0f);
        }
    }

    GameObject previousButton;
    GameObject nextButton;

    List<Vector2> gridPositions = new List<Vector2>();

    public void Init(DataNode pDesc, Transform pParent, Style pStyle)
    {
        RectTr = GetComponent<RectTransform>();
        CurrentData = pDesc;
        RectTr.SetParent(pParent);
        // Zero offsets put the rect's edges exactly on its anchors inside the new parent.
        RectTr.offsetMax = RectTr.offsetMin = Vector2.zero;

        // Init needs child objects named "Previous" and "Next"; Transform.Find returns null
        // otherwise and .gameObject would throw.
        previousButton = RectTr.Find("Previous").gameObject;
        nextButton = RectTr.Find("Next").gameObject;
        previousButton.GetComponent<Button>().onClick.AddListener(OnPreviousClicked);
        nextButton.GetComponent<Button>().onClick.AddListener(OnNextClicked);

        datas.Clear();
        DataNode node = DataManager.GetInstance().GetNode("dpt_offices");
        if (node != null)
        {
            datas.AddRange(node.Children);
        }
        else
        {
            datas.AddRange(DataManager.GetInstance().GetNode("departement").Children);
        }

        // Two or fewer nodes get two 410x350 cells, three nodes get three 266x350 columns, and
        // four or more get two 420x240 columns, which makes a 2x2 page.
        if(datas.Count <= 2)
        {
            gridParams = new GridUtils.GridParameters(new Vector2(410, 350), new Vector2(60, 10),2, new Vector4(60, -75, 60, 0));
        }
        else if(datas.Count == 3)
        {
            gridParams = new GridUtils.GridParameters(new Vector2(266, 350), new Vector2(30,10), 3, new Vector4(70, -75, 70, 0));
        }
        else if(datas.Count == 4)
        {
            gridParams = new GridUtils.GridParameters(new Vector2(420, 240), new Vector2(10,10), 2, new Vector4(75, 0, 75, 0));
        }
        else
        {
            gridParams = new GridUtils.GridParameters(new Vector2(420, 240), new Vector2(10, 10), 2, new Vector4(75, 0, 75, 0));
        }

        gridPage = 0;

        // Four slots are always computed, because no page shows more than four tiles.
        gridPositions = GridUtils.GetPositionForItems(4, gridParams);

        // Only the first page is built here; later pages are built by UpdateItems.
        for (int i = 0; i < datas.Count && i < 4; i++)
        {
            CreateItem(datas[i], gridPositions[i]);
        }

        UpdateNextAndPreviousVisibility();
        SetArrowStyle();
    }

    void SetArrowStyle()
    {
        Style style = Style.GetStyle("DepartementalMenu");
        previousButton.GetComponent<Image>().sprite = style.GetSprite(DptMenuStyle.homeDpt_ArrowIcon);
        nextButton.GetComponent<Image>().sprite = style.GetSprite(DptMenuStyle.homeDpt_ArrowIcon);
        previousButton.GetComponent<Image>().color = style.GetColor(DptMenuStyle.homeDpt_ArrowColor);
        nextButton.GetComponent<Image>().color = style.GetColor(DptMenuStyle.homeDpt_ArrowColor);
    }

    void OnPreviousClicked()
    {
        // The pre-decrement changes gridPage before the clamp, so page 0 goes to -1 and is clamped
        // back to 0.
        gridPage = Mathf.Max(0, --gridPage);
        UpdateItems();
    }

    void OnNextClicked()
    {
        // Clamped to maxPage; with 3 pages, page 1 becomes 2, and Next is then hidden by
        // UpdateNextAndPreviousVisibility.
        gridPage = Mathf.Min(maxPage, ++gridPage);
        UpdateItems();
    }

    void UpdateItems()
    {
        UpdateNextAndPreviousVisibility();

        RemoveItems();
        int stockIndex = 0;
        // Page 1 covers node indices 4 to 7, and stockIndex restarts at 0 so they fill slots 0 to
        // 3.
        for (int i = gridPage * 4; i < (gridPage + 1) * 4 && i < datas.Count; i++)
        {
            CreateItem(datas[i], gridPositions[stockIndex++]);
        }
    }

    void UpdateNextAndPreviousVisibility()
    {
        previousButton.SetActive(gridPage > 0);
        // With 3 pages, Next shows on pages 0 and 1 only; with 0 or 1 page, both arrows are
        // hidden.
        nextButton.SetActive(gridPage < (maxPage - 1));
    }

    void OnItemClick(IMenu<InfosEnum, InfosEnum> pItem)
    {
        string targetUrl = pItem.CurrentData.Url;
        BaseApplication.GetInstance().MenuMgr.NavigateTo(targetUrl);
    }

    void RemoveItems()
    {
        for (int i = 0; i < mCurrentItems.Count; i++)
        {
            // Moving tiles under Trash takes them off screen without destroying them.
            mCurrentItems[i].RectTr.SetParent(BaseApplication.GetInstance().MenuMgr.Trash);
        }
    }

    protected IMenu<InfosEnum, InfosEnum> CreateItem(DataNode pNode, Vector2 pos)
    {
        // A stocked tile with null CurrentData is reused; otherwise a "DptFirstFicheItem" object
        // is created and stored under the node's template name.
        IMenu<InfosEnum, InfosEnum> lItem = GetItem(pNode.Behaviour.MenuItemTemplate);
        if (lItem == null)
        {
            GameObject lGO;
            lItem = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface("DptFirstFicheItem", typeof(IMenu<InfosEnum, InfosEnum>), out lGO);
            if (lGO.GetComponent<Button>() != null)
            {
                // The lambda captures lItem, so a click reports the tile's current CurrentData
                // even after Init rebinds it.
                lGO.GetComponent<Button>().onClick.AddListener(() => OnItemClick(lItem));
            }
            // Add Item to the stock
            MenuItemStock[pNode.Behaviour.MenuItemTemplate].Add(lItem);
        }
        lItem.Init(pNode, null, pNode.Behaviour.MenuItemStyle);
        lItem.RectTr.SetParent(RectTr.Find("GridButton"));

        // A top-left pivot and anchors make pos an offset from the GridButton container's top-left
        // corner.
        lItem.RectTr.pivot = lItem.RectTr.anchorMin = lItem.RectTr.anchorMax = new Vector2(0.0f, 1.0f);
        lItem.RectTr.localScale = Vector3.one;
        lItem.RectTr.anchoredPosition3D = pos;
        lItem.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, gridParams.cellSize.x);
        lItem.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, gridParams.cellSize.y);
        mCurrentItems.Add(lItem);
        // The cast assumes the tile is a DptFirstFicheItem; Resize runs with a duration of 0.
        StartCoroutine((lItem as DptFirstFicheItem).Resize(gridParams.cellSize, 0f));
        return lItem;
    }

    protected IMenu<InfosEnum, InfosEnum> GetItem(string pName)
    {
        // Creating the empty list on first request means CreateItem's later indexed Add always
        // finds the key.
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
        UIAnimation lOpenAnim = new UIAnim_ChangeAlphaGroup(RectTr, 0.3f, 1, false);
        yield return lOpenAnim.DoAnimation();
    }
    public IEnumerator OnClose()
    {
        UIAnimation lCloseAnim = new UIAnim_ChangeAlphaGroup(RectTr, 0.3f, 0, false);
        yield return lCloseAnim.DoAnimation();
        // Any exception thrown by Destroy is swallowed by the empty catch.
        try
        {
            Destroy(this.gameObject);
        }
        catch { }
    }

    public void Select(DataNode pNode) { }
    public void Deselect(DataNode pNode) { }
}
