/*
 * ConfigInfos is a class to give all possible keys
 * used by Config class. Theses keys aim to read data contained in the configuration file
 */
public class ConfigInfos : InfosEnum
{
    /// <summary>
    /// These three Node entries have a null parent and serve as the top-level groups that every
    /// other key points to. Static field initializers run in textual order, so the groups must stay
    /// declared above the keys that reference them; moved lower, those keys would receive null as
    /// their parent.
    /// </summary>
    public static ConfigInfos hidden = new ConfigInfos("Hidde info", InfosType.Node, "Paramètres à régler par les développeurs", null);
    public static ConfigInfos required = new ConfigInfos("Required info", InfosType.Node, "Paramètres nécessaire au fonctionnement de l'application", null);
    public static ConfigInfos modules = new ConfigInfos("Modules infos", InfosType.Node, "Infos utiles pour les modules", null);
    
    /// <summary>
    /// The three snow settings share one description and differ only in the key name read from the
    /// file, all typed Float under the hidden group.
    /// </summary>
    public static ConfigInfos terrain_snowGradientLength = new ConfigInfos("snowGradientLength", InfosType.Float, "Paramètre de réglage sur la neige", hidden);
    public static ConfigInfos terrain_snowHeightThreshold = new ConfigInfos("snowHeightThreshold", InfosType.Float, "Paramètre de réglage sur la neige", hidden);
    public static ConfigInfos terrain_snowDarkness = new ConfigInfos("snowDarkness", InfosType.Float, "Paramètre de réglage sur la neige", hidden);
    /// <summary>
    /// Holds a free string rather than an enum, so values outside the two options named in its
    /// description are not rejected here.
    /// </summary>
    public static ConfigInfos terrain_format = new ConfigInfos("terrainFormat", InfosType.String, "(Auto | Manual) format du terrain, manual dans le cas où le terrain est un prefab (cas Vallavan), Auto par défaut", hidden);
    public static ConfigInfos terrain_limits = new ConfigInfos("terrain_limits", InfosType.FloatArray, "Obsolète, utilisé sur les anciens terrains pour limite le rendus du terrain", hidden);
    /// <summary>
    /// The key read from the file is the first constructor argument, not the field name, so this
    /// entry is looked up as "offset" even though the field is terrain_offset.
    /// </summary>
    public static ConfigInfos terrain_offset = new ConfigInfos("offset", InfosType.FloatArray, "Obsolète, utilisé sur les anciens terrains pour calculer l'offset du terrain pour obtenir une géoréférencement correct", hidden);                                              
                                                     
    /// <summary>
    /// Is required because the flux_urls key below depends on its list of language codes.
    /// </summary>
    public static ConfigInfos flux_languages = new ConfigInfos("languages", InfosType.StringArray, "Liste des langues gérer par l'application au format type 'fr','en','de','it','es',...", required);
    public static ConfigInfos flux_openclose_urls = new ConfigInfos("openclose_urls", InfosType.StringArray, "Liste des urls pour l'ouverture/fermeture de piste", hidden);
    /// <summary>
    /// The stored name is only a prefix ending in an underscore, so a lookup must append a language
    /// code, for example "en" giving "data_urls_en", once for each entry of languages.
    /// </summary>
    public static ConfigInfos flux_urls = new ConfigInfos("data_urls_", InfosType.StringArray, "Liste des urls des flux, la valeur doit être suffixée par la langue, et chaque langue renseigné dans 'languages' doit être définies. Exemple : si 'languages' contient 'fr' et 'en' on aura 'data_urls_fr' et data_urls_en'. ", required);

    public static ConfigInfos camera_near = new ConfigInfos("nearPlane", InfosType.Float, "(default : 0.3) Near plane de la camera", hidden);
    public static ConfigInfos camera_far = new ConfigInfos("farPlane", InfosType.Float, "(default : 5000) Far plane de la camera", hidden);
    /// <summary>
    /// The three camera distances are typed Integer, so whole metres are expected, unlike nearPlane
    /// and farPlane, which are Float.
    /// </summary>
    public static ConfigInfos camera_povDistance = new ConfigInfos("povDistance", InfosType.Integer, "(default : 800) Distance en mètre à laquelle la caméra va se placer pour voir un POI", required);
    public static ConfigInfos camera_minAltitudeAboveTerrain = new ConfigInfos("minAltitudeAboveTerrain", InfosType.Integer, "(default : 200) Distance en mètre du zoom camera au plus proche", required);
    public static ConfigInfos camera_maxAltitudeAboveTerrain = new ConfigInfos("maxAltitudeAboveTerrain", InfosType.Integer, "(default : 3000) Distance en mètre du zoom camera au plus loin", required);
    /// <summary>
    /// Typed Vector3 so the whole initial rotation is read as three components.
    /// </summary>
    public static ConfigInfos camera_rotation = new ConfigInfos("camRotation", InfosType.Vector3, "(default : (30,0,0)) Angles initiaux (en degré) de caméra (inclinaison haut/bas (entre 10 et 80), rotation nord sud (entre 0 et 360), ne pas toucher) ", required);
    /// <summary>
    /// Typed Node like the groups, but it has a parent, so it is a nested structure under required
    /// rather than a top-level group.
    /// </summary>
    public static ConfigInfos camera_limit = new ConfigInfos("cam_limit", InfosType.Node, "tableau de tableau de coordonnées GPS en lambert93 définissant le polygone dans lequel la camera peut se déplacer", required);
    
    public static ConfigInfos mobility_Here = new ConfigInfos("Mobility_Here", InfosType.String, "Info récupérer de InstantSystem permettant de définir le point de départ par défaut", modules);
    public static ConfigInfos office_mail = new ConfigInfos("office_mail", InfosType.String, "Mail où seront envoyé les pdf et gpx depuis le module d'envoi", modules);
    public static ConfigInfos dpt_landmarks = new ConfigInfos("dpt_landmarks", InfosType.StringArray, "Liste des départements contenant les villes à afficher", modules);
    public static ConfigInfos snow_menus = new ConfigInfos("snow_menus", InfosType.StringArray, "Liste des identifiants de menus pour lesquels on force le passage du terrain en mode neige (Départemental seulement actuellement)", modules);
    /// <summary>
    /// Coordinate keys here use Vector2, but their descriptions give different systems: WGS for
    /// this one and Lambert93 for the two below.
    /// </summary>
    public static ConfigInfos coordWeatherWGS = new ConfigInfos("coordWeatherWGS", InfosType.Vector2, "Coordonnées WGS pour surcharger le lieu de la météo", modules);
    public static ConfigInfos iso_coord = new ConfigInfos("iso_coord", InfosType.Vector2, "Coordonnnées Lambert93 du centre utilisé pour le calcul des isochrones", modules);
    public static ConfigInfos centerForJourney_coord = new ConfigInfos("centerForJourney_coord", InfosType.Vector2, "Coordonnnées Lambert93 du point de départ de la recherche d'itinéraire", modules);

    public static ConfigInfos template = new ConfigInfos("template", InfosType.String, "(Komura|Departemental|Vertikeasy) template global utilsé", required);
    public static ConfigInfos theme = new ConfigInfos("theme", InfosType.String, "Thème par défaut de template à utiliser", hidden);

    /// <summary>
    /// Unlike the Vector2 coordinate keys, this position is typed FloatArray.
    /// </summary>
    public static ConfigInfos coord = new ConfigInfos("coord", InfosType.FloatArray, "Coordonnées Lambert93 du lieu d'installation et de la pin Vous êtes ici", required);
    public static ConfigInfos timeout = new ConfigInfos("timeout", InfosType.Integer, "Temps en seconde pour revenir automatiquement à l'accueil", required);
    public static ConfigInfos screenResolution = new ConfigInfos("screenResolution", InfosType.Vector2, "Résolution forcée par l'application", required);
    /// <summary>
    /// A Boolean kept under hidden; its description states what the false setting computes instead.
    /// </summary>
    public static ConfigInfos use_cumulative_height = new ConfigInfos("use_cumulative_height", InfosType.Boolean, "Si vrai, le calcul de dénivelé est un vrai dénivelé cumulé (de base on fait du hauteur max - hauteur min)", hidden);

    /// <summary>
    /// Tags every key of this class as belonging to the Config enumeration, distinguishing it from
    /// other InfosEnum subclasses.
    /// </summary>
    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Config;
    }
    /// <summary>
    /// Returns MenuType.Other for all configuration keys.
    /// </summary>
    public override MenuType GetMenuType()
    {
        return MenuType.Other;
    }
    /// <summary>
    /// Returns the fixed label "Configuration" as the reference class name for this key set.
    /// </summary>
    public override string GetRefClassName()
    {
        return "Configuration";
    }

    /// <summary>
    /// Passes Template.All to the base for every key, so no configuration entry is limited to one
    /// template. The parent is optional and defaults to null, which is how the three group nodes
    /// are built.
    /// </summary>
    public ConfigInfos(string name, InfosType type, string desc, ConfigInfos parent = null) : base(name, type, desc, Template.All, parent){
    }


}
