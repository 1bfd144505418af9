/*
 * Declares the style entries of a departmental list item, a background and bullet colour and a
 * fallback image, each a static InfosEnum instance tagged Style, reference class
 * "DptFicheListItem" and menu kind MenuItem, with the template fixed to Departemental.
 */
using UnityEngine;
using UnityEngine.UI;
using Behaviours;

public class DptFicheListItemStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DptFicheListItem"; }
    public override MenuType GetMenuType() { return MenuType.MenuItem; }
    public DptFicheListItemStyle(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }

    public static DptFicheListItemStyle Color = 
        new DptFicheListItemStyle
        ("DptFicheListItem_color", 
        InfosType.Color, 
        "Couleur de fond et de la puce");
    public static DptFicheListItemStyle NoImage = 
        new DptFicheListItemStyle
        ("DptFicheListItem_noImage", 
        InfosType.Image,
        "(210x134) Image de remplacement utilisé si la donnée ne contient pas d'images");

}
