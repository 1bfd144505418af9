/*
 * Builds one menu tile of the Departemental template, with a single style key,
 * "DptFirstFicheItem_color", for its background. Init names the object after its node id, writes
 * the node name into the prefab's "Text" child and tints its Image. Opening, closing and selection
 * do nothing, and Resize hands back a size animation for the caller to run.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DptFirstFicheItemStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DptFirstFicheItem"; }
    public override MenuType GetMenuType() { return MenuType.MenuItem; }
    public DptFirstFicheItemStyle(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }

    public static DptFirstFicheItemStyle Color =
        new DptFirstFicheItemStyle
        ("DptFirstFicheItem_color",
        InfosType.Color,
        "Couleur de fond de l'élément");
}

/*
 * Elément des menus départementaux : une tuile qui montre le nom de son noeud
 * (le menu qui la crée branche son Button)
 */
public class DptFirstFicheItem : MonoBehaviour, IMenu<DptFirstFicheItemStyle, InfosEnum>, IResizable
{
    public RectTransform RectTr { get; set; }
    public DataNode CurrentData { get; set; }
    public bool IsSelected { get; set; }
    public bool IsPopup { get { return false; } }

    public void Init(DataNode pDesc, Transform pParent, Style pStyle)
    {
        RectTr = GetComponent<RectTransform>();
        CurrentData = pDesc;
        // nommé d'après son noeud, pour le retrouver dans la hiérarchie
        name = pDesc.Id;
        if (pParent != null)
        {
            RectTr.SetParent(pParent);
        }
        // Init needs a non-null pDesc, a child named "Text" that carries TextMeshProUGUI, and an
        // Image on this object; if any one is missing, it throws.
        RectTr.Find("Text").GetComponent<TextMeshProUGUI>().text = pDesc.Name;
        // GetColor gives white when the key is absent or unparsable.
        GetComponent<Image>().color = pStyle.GetColor(DptFirstFicheItemStyle.Color);
    }

    public IEnumerator OnOpen()
    {
        // These empty coroutines end on their first step, so a caller that waits on them continues
        // at once.
        yield break;
    }

    public IEnumerator OnClose()
    {
        yield break;
    }

    public void Select(DataNode pNode) { }
    public void Deselect(DataNode pNode) { }

    public IEnumerator Resize(Vector2 pTargetSize, float pAnimDuration)
    {
        // The start size is read when Resize is called, not when the enumerator first runs.
        // Nothing changes until the caller iterates it, and a zero duration jumps straight to
        // pTargetSize on the first step.
        return new UIAnim_ChangeSize(pAnimDuration, RectTr, pTargetSize).DoAnimation();
    }
}
