using UnityEngine;

public class DptMenuStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DepartementalMenu"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    public DptMenuStyle(string name, InfosType type, string desc)
     : base(name, type, desc, Template.Departemental) { }

    public static DptMenuStyle homeDpt_ArrowIcon =
        new DptMenuStyle
        ("homeDpt_ArrowIcon",
        InfosType.Image,
        "(50x50) Icone des flèches précédent/suivant du menu d'accueil (pointe vers la gauche)");
    public static DptMenuStyle homeDpt_ArrowColor =
        new DptMenuStyle
        ("homeDpt_ArrowColor",
        InfosType.Color,
        "Couleur des flèches précédent/suivant du menu d'accueil");
}

/*
 * Menus du template Departemental : un panneau de 1000 pixels de référence de large à gauche de l'écran,
 * où s'ouvre le menu d'un noeud (NavigateTo) ; Trash garde, inactifs, les éléments en attente de réemploi.
 */
public class DepartementalMenuManager : MonoBehaviour
{
    // Taille de l'écran rapportée à la largeur de référence de la mise en page (1920)
    public static float ScreenScale { get { return Screen.width / 1920f; } }

    public Transform Trash { get; private set; }
    public IMenu<InfosEnum, InfosEnum> CurrentMenu { get; private set; }

    RectTransform mPanel;
    // Heure (Time.time) du dernier menu ouvert hors de l'accueil ; négative à l'accueil, qui n'expire pas
    float mLastOpenTime = -1;

    void Awake()
    {
        RectTransform lRoot = new GameObject("DepartementalMenu").AddComponent<RectTransform>();
        lRoot.anchorMin = Vector2.zero;
        lRoot.anchorMax = Vector2.one;
        lRoot.offsetMin = lRoot.offsetMax = Vector2.zero;

        mPanel = new GameObject("MenuPanel").AddComponent<RectTransform>();
        mPanel.SetParent(lRoot);
        mPanel.anchorMin = Vector2.zero;
        mPanel.anchorMax = new Vector2(0, 1);
        mPanel.pivot = new Vector2(0, 0.5f);
        mPanel.offsetMin = mPanel.offsetMax = Vector2.zero;
        mPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1000 * ScreenScale);

        GameObject lTrash = new GameObject("Trash");
        lTrash.transform.SetParent(lRoot);
        lTrash.SetActive(false);
        Trash = lTrash.transform;
    }

    // Retour à l'accueil après Config.Other.Timeout secondes sans menu ouvert
    void Update()
    {
        if (mLastOpenTime >= 0 && Time.time - mLastOpenTime >= Config.Other.Timeout)
        {
            OpenHome(Config.Other.Template);
        }
    }

    /*
     * Ouvre le menu du noeud d'identifiant pUrl, selon le template de menu de son Behaviour
     */
    public void NavigateTo(string pUrl)
    {
        DataNode lNode = DataManager.GetInstance().GetNode(pUrl);
        if (lNode == null)
        {
            Debug.LogError("Noeud introuvable : " + pUrl);
            return;
        }
        Open(lNode.Behaviour.MenuTemplate, lNode);
    }

    /*
     * Ouvre le menu d'accueil du template de la configuration (Config.Other.Template)
     */
    public void OpenHome(string pTemplate)
    {
        if (pTemplate != Template.Departemental.ToString())
        {
            Debug.LogError("Pas de menu d'accueil pour le template " + pTemplate);
            return;
        }
        Open("DptFirstMenuSelection", null);
    }

    // Le style d'un menu est celui du thème qui porte le nom de son template
    void Open(string pTemplate, DataNode pNode)
    {
        GameObject lGO;
        IMenu<InfosEnum, InfosEnum> lMenu = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface(pTemplate, typeof(IMenu<InfosEnum, InfosEnum>), out lGO);
        if (lMenu == null)
        {
            return;
        }
        lMenu.Init(pNode, mPanel, Style.GetStyle(pTemplate));
        if (CurrentMenu != null)
        {
            StartCoroutine(CurrentMenu.OnClose());
        }
        CurrentMenu = lMenu;
        mLastOpenTime = pNode == null ? -1 : Time.time;
        StartCoroutine(lMenu.OnOpen());
    }
}
