using System.Collections;
using UnityEngine;

/*
 * A menu or a menu item: created from its template, filled from a DataNode and a Style.
 * Covariant, so that any item is seen as an IMenu<InfosEnum, InfosEnum>.
 */
public interface IMenu<out TStyle, out TData>
    where TStyle : InfosEnum
    where TData : InfosEnum
{
    RectTransform RectTr { get; set; }
    DataNode CurrentData { get; set; }
    bool IsSelected { get; set; }
    bool IsPopup { get; }

    void Init(DataNode pDesc, Transform pParent, Style pStyle);
    IEnumerator OnOpen();
    IEnumerator OnClose();
    void Select(DataNode pNode);
    void Deselect(DataNode pNode);
}

/*
 * A menu whose layout follows the size it is given.
 */
public interface IResizable
{
    IEnumerator Resize(Vector2 pTargetSize, float pAnimDuration);
}
