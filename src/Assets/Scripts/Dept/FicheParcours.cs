/*
 * Declares named configuration entries for a departmental service sheet. Two style classes hold
 * colour and image keys, and one data class holds the field keys and value kinds of a service
 * record. Each entry is a static instance built in a field initializer from a key string, an
 * InfosType and a French description, with the template fixed or defaulted to Departemental. The
 * overrides of GetEnumType, GetRefClassName and GetMenuType tag every entry of a class with the
 * same category, reference class name and menu kind. Nested data fields point at their container
 * entry through the parent argument.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Behaviours;
using System;

/// <summary>
/// Style entries for the "how to get there" tab. Every key starts with "DptFicheGoto_", and every
/// entry is tagged Style, reference class "DptFicheGoto" and menu kind Other.
/// </summary>
public class DptFicheGotoStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DptFicheGoto"; }
    public override MenuType GetMenuType() { return MenuType.Other; }
    /// <summary>
    /// The template parameter defaults to Template.Departemental, so the entries below, which pass
    /// no template, all use that template; the subclass constructor passes it explicitly instead.
    /// </summary>
    public DptFicheGotoStyle(string name, InfosType type, string desc, Template template = Template.Departemental)
     : base(name, type, desc, template) { }

    /// <summary>
    /// Colour entries are typed InfosType.Color. Field names and keys do not match one to one:
    /// gotoColor_selected maps to the key "DptFicheGoto_gotoColorSelected".
    /// </summary>
    public static DptFicheGotoStyle gotoColor = 
        new DptFicheGotoStyle
        ("DptFicheGoto_gotoColor", 
        InfosType.Color, 
        "Couleur utilisée pour le icônes de l'onglet 'Comment s'y rendre ?'");
    public static DptFicheGotoStyle gotoColor_selected = 
        new DptFicheGotoStyle
        ("DptFicheGoto_gotoColorSelected", 
        InfosType.Color, 
        "Couleur utilisée pour le icônes de l'onglet 'Comment s'y rendre ?'");
    /// <summary>
    /// The size at the start of each image description, here 80x80, exists only in the description
    /// text; the entry itself records just InfosType.Image.
    /// </summary>
    public static DptFicheGotoStyle goto_QRIcon = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_QRIcon", 
        InfosType.Image, 
        "(80x80) Icone au dessus du bouton itinéraire sur smartphone dans l'onglet 'Comment s'y rendre'");

    public static DptFicheGotoStyle goto_QRbg = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_QRbg", 
        InfosType.Image, 
        "(250x35) Icone de fond du bouton itinéraire sur smartphone dans l'onglet 'Comment s'y rendre'");
    /// <summary>
    /// The key drops the "Icon" suffix of the field name: goto_addressIcon uses
    /// "DptFicheGoto_goto_address". The distance, walk, cycle and car entries below follow the same
    /// pattern.
    /// </summary>
    public static DptFicheGotoStyle goto_addressIcon = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_address", 
        InfosType.Image, 
        "(40x40) Icone de l'adresse dans l'onglet 'Comment s'y rendre'");
    public static DptFicheGotoStyle goto_distanceIcon = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_distance", 
        InfosType.Image, 
        "(80x80) Icone de l'adresse dans l'onglet 'Comment s'y rendre'");
    public static DptFicheGotoStyle goto_walkIcon = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_walk", 
        InfosType.Image, 
        "(80x80) Icone de la distance à pied dans l'onglet 'Comment s'y rendre'");
    public static DptFicheGotoStyle goto_cycleIcon = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_cycle", 
        InfosType.Image, 
        "(80x80) Icone de la distance en vélo dans l'onglet 'Comment s'y rendre'");
    public static DptFicheGotoStyle goto_carIcon = 
        new DptFicheGotoStyle
        ("DptFicheGoto_goto_car", 
        InfosType.Image, 
        "(80x80) Icone de la distance voiture dans l'onglet 'Comment s'y rendre'");

}

/////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

public class DptFicheServiceStyle : DptFicheGotoStyle
{
    /// <summary>
    /// Overrides all three tags of the base class, so entries declared here report reference class
    /// "DptFicheService" and menu kind Main rather than the Goto values. Their keys start with
    /// "DptFicheService_".
    /// </summary>
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DptFicheService"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    /// <summary>
    /// Unlike the base constructor, this one takes no template argument and always passes
    /// Template.Departemental.
    /// </summary>
    public DptFicheServiceStyle(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }

    public static DptFicheServiceStyle mainColor = 
        new DptFicheServiceStyle
        ("DptFicheService_color", 
        InfosType.Color, 
        "Couleur principale utilisée (separateur, item, etc.)");
    public static DptFicheServiceStyle iconColor = 
        new DptFicheServiceStyle
        ("DptFicheService_iconColor", 
        InfosType.Color, 
        "Couleur utilisée pour le icônes (gris foncé par défaut)");

    public static DptFicheServiceStyle cityIcon = 
        new DptFicheServiceStyle
        ("DptFicheService_cityIcon", 
        InfosType.Image, 
        "(25x25) Icone de l'adresse dans l'onglet 'Comment s'y rendre'");
    public static DptFicheServiceStyle description_phone = 
        new DptFicheServiceStyle
        ("DptFicheService_description_phone", 
        InfosType.Image, 
        "(50x50)Icone de téléphone dans l'onglet 'Description'");
    public static DptFicheServiceStyle description_web = 
        new DptFicheServiceStyle
        ("DptFicheService_description_web", 
        InfosType.Image, 
        "(50x50)Icone du site internet dans l'onglet 'Description'");
    public static DptFicheServiceStyle description_opening = 
        new DptFicheServiceStyle
        ("DptFicheService_description_opening", 
        InfosType.Image, 
        "(50x50)Icone des ouvertures dans l'onglet 'Description'");
    public static DptFicheServiceStyle description_prices = 
        new DptFicheServiceStyle
        ("DptFicheService_description_prices", 
        InfosType.Image, 
        "(50x50)Icone des tarifs dans l'onglet 'Description'");
    public static DptFicheServiceStyle description_language = 
        new DptFicheServiceStyle
        ("DptFicheService_description_language", 
        InfosType.Image, 
        "(50x50)Icone des langues dans l'onglet 'Description'");

    /// <summary>
    /// A 130x35 background image for the site button, sized apart from the 50x50 description icons
    /// above it.
    /// </summary>
    public static DptFicheServiceStyle description_webBg = 
        new DptFicheServiceStyle
        ("DptFicheService_description_webBg", 
        InfosType.Image, 
        "(130x35) Image de fond du bouton voir le site dans l'onglet 'Description'");

}

/// <summary>
/// Data field definitions for a service record, tagged Data, reference class "DptFicheService" and
/// menu kind Main. Unlike the style classes, keys carry no prefix, for example "city" or "postal".
/// </summary>
public class DptFicheServiceData : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Data; }
    public override string GetRefClassName() { return "DptFicheService"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    /// <summary>
    /// pParent defaults to null, which marks a top-level field; a non-null value nests the entry
    /// under another entry, as the Medias children do.
    /// </summary>
    public DptFicheServiceData(string name, InfosType type, string desc, InfosEnum pParent = null)
     : base(name, type, desc, Template.Departemental, pParent) { }

    /// <summary>
    /// The field is named DescriptionCard but its key is "description"; likewise, TypeCard uses the
    /// key "type".
    /// </summary>
    public static DptFicheServiceData DescriptionCard = 
        new DptFicheServiceData
        ("description", 
        InfosType.String,
        "Description du parcours");
    public static DptFicheServiceData city =
        new DptFicheServiceData
        ("city",
        InfosType.String,
        "Ville du service");
    public static DptFicheServiceData postal = 
        new DptFicheServiceData
        ("postal", 
        InfosType.String,
        "Code postale de la ville du service");
    /// <summary>
    /// Per its description, address holds the full address when city and postal are filled, and
    /// only the number and street otherwise.
    /// </summary>
    public static DptFicheServiceData address = 
        new DptFicheServiceData
        ("address", 
        InfosType.String,
        "Adresse du service, complète si les champs 'city' et 'postal' sont remplis, numéro et rue sinon");
    public static DptFicheServiceData TypeCard =
        new DptFicheServiceData
        ("type", 
        InfosType.String, 
        "Type de service, affiché sous le nom et la ville");
    public static DptFicheServiceData web = 
        new DptFicheServiceData
        ("web", 
        InfosType.String, 
        "Url du site web lié au service");
    public static DptFicheServiceData phone = 
        new DptFicheServiceData
        ("phone",
        InfosType.String,
        "Numéro(s) de téléphone lié au service");
    public static DptFicheServiceData opening =
        new DptFicheServiceData
        ("opening",
        InfosType.String,
        "Ouverture du service");
    public static DptFicheServiceData prices =
        new DptFicheServiceData
        ("prices",
        InfosType.String,
        "Prix du service");
    /// <summary>
    /// Array-typed entries: languages, service and equipment are StringArray, images is ImageArray,
    /// and medias is NodeArray, whose items are the nested entries declared after it.
    /// </summary>
    public static DptFicheServiceData languages =
        new DptFicheServiceData
        ("languages",
        InfosType.StringArray, 
        "Langues parlées");
    public static DptFicheServiceData service =
        new DptFicheServiceData
        ("service", 
        InfosType.StringArray,
        "Services");
    public static DptFicheServiceData equipment =
        new DptFicheServiceData
        ("equipment",
        InfosType.StringArray,
        "Equipements");
    public static DptFicheServiceData Images =
        new DptFicheServiceData
        ("images",
        InfosType.ImageArray,
        "Urls des images");
    public static DptFicheServiceData Medias =
        new DptFicheServiceData
        ("medias",
        InfosType.NodeArray,
        "Listes des médias liés au poi, seule la première image est affiché pour le moment");
    /// <summary>
    /// Static field initializers run in textual order, so Medias must be declared above its
    /// children. If this line were moved above it, Medias would still be null here and the entry
    /// would be created with no parent.
    /// </summary>
    public static DptFicheServiceData Medias_URL =
        new DptFicheServiceData
        ("url",
        InfosType.String,
        "url du media, doit se terminé par l'extension du fichier",
        Medias);
    /// <summary>
    /// Shares the key "type" with TypeCard; only the parent argument Medias sets the two apart.
    /// </summary>
    public static DptFicheServiceData Medias_Type =
        new DptFicheServiceData
        ("type",
        InfosType.String,
        "type de media, pas utilisé côté application pour le moment",
        Medias);
    public static DptFicheServiceData Medias_Credits =
        new DptFicheServiceData
        ("credits",
        InfosType.String,
        "Credits liés au média. Pas encore affichés dans l'application.",
        Medias);
    
    /// <summary>
    /// The only Integer-typed field of the record.
    /// </summary>
    public static DptFicheServiceData notation = 
        new DptFicheServiceData
        ("notation",
        InfosType.Integer, 
        "Notation du service (les étoiles pour un hôtel par exemple)");
}
