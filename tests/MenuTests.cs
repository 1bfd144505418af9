/*
 * Runs the departmental menus end to end. Start builds a streaming folder with a copy of the base
 * theme, a config.json and feed files under json-fr, then creates BaseApplication and lets
 * EngineLoop run until the home menu is up. Tests then act through Tap, which invokes a Button's
 * onClick and runs frames, or through NavigateTo. They check which menu is current, the page
 * arrows, the fade, the timeout back to home, item reuse, and the grid layout read from each
 * item's anchoredPosition and rect size. Node and Feed generate the JSON trees the menus show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/*
 * Données, styles et menus départementaux, depuis le démarrage du programme sur un flux écrit par le test
 */
public class MenuTests
{
    // noeud pId : pCounts[0] enfants (pId_0, pId_1...), qui ont chacun pCounts[1] enfants...
    static string Node(string pId, params int[] pCounts)
    {
        // Example: Node("a", 2, 1) gives a with children a_0 and a_1, each with one child, a_0_0
        // and a_1_0; an empty pCounts gives a leaf.
        IEnumerable<string> lChildren = Enumerable.Range(0, pCounts.Length == 0 ? 0 : pCounts[0])
            .Select(i => Node(pId + "_" + i, pCounts.Skip(1).ToArray()));
        return "{\"id\":\"" + pId + "\",\"name\":\"Nom " + pId + "\",\"children\":[" + string.Join(",", lChildren) + "]}";
    }

    static string Feed(string pRoot, params int[] pCounts)
    {
        // The tree is stored under a key equal to its root id, so that id is what GetNode and
        // NavigateTo look up.
        return "{\"" + pRoot + "\":" + Node(pRoot, pCounts) + "}";
    }

    // thème de base, config (Departemental, résolution, retour à l'accueil après 2 s, sans terrain ni téléchargement), fichiers du flux ; démarrage jusqu'au menu d'accueil
    static DepartementalMenuManager Start(int pWidth, int pHeight, params string[] pFeedFiles)
    {
        // The folder returned here is the one the program reads as
        // Application.streamingAssetsPath, which later tests write into directly.
        string lStreaming = TestEnv.Reset();
        string lTheme = Path.Combine(lStreaming, "themes", "base");
        Directory.CreateDirectory(lTheme);
        // Copies the real base theme, so the arrow image, colours and textures checked below come
        // from the shipped theme files.
        foreach (string lFile in Directory.GetFiles(Path.Combine(Application.dataPath, "StreamingAssets", "themes", "base")))
        {
            File.Copy(lFile, Path.Combine(lTheme, Path.GetFileName(lFile)));
        }
        string lConfig = Path.Combine(lStreaming, "config", "config.json");
        File.WriteAllText(lConfig, "{\"template\":\"Departemental\",\"theme\":\"base\",\"data_urls_fr\":[],\"WorldModule\":false,\"ZoneModule\":false,"
            + "\"timeout\":2,\"screenResolution\":\"(" + pWidth + "," + pHeight + ")\"}");
        Config.ChangeConfiguration(lConfig);
        Directory.CreateDirectory(Path.Combine(lStreaming, "json-fr"));
        for (int i = 0; i < pFeedFiles.Length; i++)
        {
            // Files are named data_0, data_1… in argument order; later tests overwrite or delete
            // them by these names.
            File.WriteAllText(Path.Combine(lStreaming, "json-fr", "data_" + i + ".json"), pFeedFiles[i]);
        }
        // les réserves d'éléments sont statiques : elles survivent à EngineLoop.Reset
        foreach (Type lType in new[] { typeof(DptFirstMenuSelection), typeof(DptMenuList) })
        {
            ((IDictionary)lType.GetField("MenuItemStock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
        // Adding the component starts the program, and 20 frames are enough for the home menu to
        // be current.
        new GameObject("BaseApplication").AddComponent<BaseApplication>();
        EngineLoop.RunFrames(20);
        return BaseApplication.GetInstance().MenuMgr;
    }

    static RectTransform Menu(DepartementalMenuManager pMgr)
    {
        return pMgr.CurrentMenu.RectTr;
    }

    static List<RectTransform> Items(Transform pParent)
    {
        // Each item is cast to RectTransform; a child without one would throw here.
        return Enumerable.Range(0, pParent.childCount).Select(i => (RectTransform)pParent.GetChild(i)).ToList();
    }

    static void Tap(Transform pItem)
    {
        // Invokes the click handler directly, with no input event, then runs 20 frames for the
        // transition.
        pItem.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(20);
    }

    static void AssertGrid(List<RectTransform> pItems, Vector2 pCell, params float[] pXY)
    {
        // pXY holds x,y pairs, one per item, in child order.
        Assert.Equal(pXY.Length / 2, pItems.Count);
        for (int i = 0; i < pItems.Count; i++)
        {
            Assert.Equal(new Vector2(pXY[2 * i], pXY[2 * i + 1]), pItems[i].anchoredPosition);
            Assert.Equal(pCell, pItems[i].rect.size);
        }
    }

    [Fact]
    public void HomeShowsOfficesFourAPageAndTapOpensTheOffice()
    {
        // 6 offices with 2 children each, plus 3 departements. The home page holds 4 cells of
        // 420×240 in 2×2: columns at 75 and 505 (420 plus a 10 gap) and rows at 0 and -250 (240
        // plus 10).
        DepartementalMenuManager lMgr = Start(1920, 1080, Feed("dpt_offices", 6, 2), Feed("departement", 3));
        RectTransform lHome = Menu(lMgr);
        Transform lGrid = lHome.Find("GridButton");
        GameObject lPrevious = lHome.Find("Previous").gameObject;
        GameObject lNext = lHome.Find("Next").gameObject;
        Assert.IsType<DptFirstMenuSelection>(lMgr.CurrentMenu);
        Assert.Equal(1f, lHome.GetComponent<CanvasGroup>().alpha);
        AssertGrid(Items(lGrid), new Vector2(420, 240), 75, 0, 505, 0, 75, -250, 505, -250);
        Assert.Equal("Nom dpt_offices_3", Items(lGrid)[3].Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.False(lPrevious.activeSelf);
        Assert.True(lNext.activeSelf);
        // flèches : image et couleur du style DepartementalMenu du thème
        Assert.Equal(50, lNext.GetComponent<Image>().sprite.texture.width);
        Assert.Equal(0xF5 / 255f, lPrevious.GetComponent<Image>().color.r, 3);

        // The second page shows the last 2 of the 6 offices, and Next hides.
        Tap(lNext.transform);
        Assert.Equal(new[] { "dpt_offices_4", "dpt_offices_5" }, Items(lGrid).Select(t => t.name));
        Assert.True(lPrevious.activeSelf);
        Assert.False(lNext.activeSelf);

        Tap(lPrevious.transform);
        Assert.Equal(4, lGrid.childCount);
        Assert.False(lPrevious.activeSelf);

        // Tapping the second office opens a DptMenuList on dpt_offices_1.
        Tap(lGrid.GetChild(1));
        Assert.IsType<DptMenuList>(lMgr.CurrentMenu);
        Assert.Equal("dpt_offices_1", lMgr.CurrentMenu.CurrentData.Id);
        // Unity's Object bool conversion is false once destroyed: opening the list destroys the
        // home menu.
        Assert.False(lHome);
    }

    [Theory]
    [InlineData(2, 410, 60, 470)]
    [InlineData(3, 266, 70, 296)]
    public void HomeGridFollowsTheCountOfDepartementsWithoutOffices(int pCount, float pCellWidth, float pLeft, float pStep)
    {
        DepartementalMenuManager lMgr = Start(1920, 1080, Feed("departement", pCount));
        List<RectTransform> lItems = Items(Menu(lMgr).Find("GridButton"));
        // Two departements: 410-wide cells at 60 and 530 (step 470). Three: 266-wide cells at 70,
        // 366 and 662 (step 296). All cells are 350 high at y 75.
        float[] lXY = Enumerable.Range(0, pCount).SelectMany(i => new[] { pLeft + pStep * i, 75f }).ToArray();
        AssertGrid(lItems, new Vector2(pCellWidth, 350), lXY);
        Assert.Equal("departement_0", lItems[0].name);
        Assert.False(Menu(lMgr).Find("Next").gameObject.activeSelf);
    }

    [Fact]
    public void ListOfFourHasSquareCellsInThreeColumnsAtScreenScale()
    {
        // résolution de la configuration, 960 de large : échelle 0.5, panneau de 500
        DepartementalMenuManager lMgr = Start(960, 540, Feed("dpt_offices", 1, 4));
        lMgr.NavigateTo("dpt_offices_0");
        EngineLoop.RunFrames(20);
        RectTransform lContent = (RectTransform)Menu(lMgr).Find("Viewport/Content");
        Assert.Equal(500, Menu(lMgr).rect.width);
        // Four items give 144 square cells in 3 columns at 24, 178 and 332 (step 154 = 144 + 10),
        // with the fourth on a second row at -154.
        AssertGrid(Items(lContent), new Vector2(144, 144), 24, 0, 178, 0, 332, 0, 24, -154);
        // The content matches the 500 panel width and the 540 screen height.
        Assert.Equal(new Vector2(500, 540), lContent.rect.size);
    }

    [Fact]
    public void OpenListGoesBackHomeAfterTheTimeoutButHomeStays()
    {
        DepartementalMenuManager lMgr = Start(1920, 1080, Feed("dpt_offices", 1, 2));
        IMenu<InfosEnum, InfosEnum> lHome = lMgr.CurrentMenu;
        EngineLoop.RunFrames(90);
        Assert.Same(lHome, lMgr.CurrentMenu);

        // 2 s à 30 images par seconde : 60 images après le tap
        Tap(Items(Menu(lMgr).Find("GridButton"))[0]);
        // Tap already ran 20 frames, so this is 55 frames after the tap, still under 60; the next
        // 10 bring it to 65.
        EngineLoop.RunFrames(35);
        Assert.IsType<DptMenuList>(lMgr.CurrentMenu);
        EngineLoop.RunFrames(10);
        Assert.IsType<DptFirstMenuSelection>(lMgr.CurrentMenu);
        // The home menu is rebuilt with the offices grid.
        Assert.Equal("dpt_offices_0", Items(Menu(lMgr).Find("GridButton"))[0].name);
    }

    [Fact]
    public void ListOfSevenHasFlatCellsThenOneColumnOnceNarrow()
    {
        DepartementalMenuManager lMgr = Start(1920, 600, Feed("dpt_offices", 1, 7));
        lMgr.NavigateTo("dpt_offices_0");
        EngineLoop.RunFrames(20);
        RectTransform lContent = (RectTransform)Menu(lMgr).Find("Viewport/Content");
        // Seven items give 288×134 cells, 3 columns at 48, 356 and 664 (step 308), and rows every
        // 154; the seventh starts a third row.
        AssertGrid(Items(lContent), new Vector2(288, 134), 48, 0, 356, 0, 664, 0, 48, -154, 356, -154, 664, -154, 48, -308);
        Assert.Equal(new Vector2(1000, 600), lContent.rect.size);

        // durée nulle : tout est en place sans attendre d'image
        lMgr.StartCoroutine(((IResizable)lMgr.CurrentMenu).Resize(new Vector2(300, 600), 0));
        // At 300 wide a single column remains at x 10, and the 7 rows of 154 give the content a
        // height of 1078.
        AssertGrid(Items(lContent), new Vector2(288, 134), 10, 0, 10, -154, 10, -308, 10, -462, 10, -616, 10, -770, 10, -924);
        Assert.Equal(new Vector2(300, 1078), lContent.rect.size);
    }

    [Fact]
    public void TapInListOpensChildAndReopenedListReusesItems()
    {
        // Office dpt_offices_0 has 3 children, each with 2 children.
        DepartementalMenuManager lMgr = Start(1920, 1080, Feed("dpt_offices", 1, 3, 2));
        lMgr.NavigateTo("dpt_offices_0");
        RectTransform lFirst = Menu(lMgr);
        // A newly opened menu starts transparent and fades in over the following frames.
        Assert.Equal(0f, lFirst.GetComponent<CanvasGroup>().alpha);
        EngineLoop.RunFrames(3);
        Assert.InRange(lFirst.GetComponent<CanvasGroup>().alpha, 0.1f, 0.9f);
        EngineLoop.RunFrames(20);
        List<RectTransform> lItems = Items(lFirst.Find("Viewport/Content"));

        Tap(lItems[2]);
        Assert.Equal("dpt_offices_0_2", lMgr.CurrentMenu.CurrentData.Id);
        Assert.Equal(2, Menu(lMgr).Find("Viewport/Content").childCount);
        Assert.False(lFirst);
        // The closed list's items are moved under the manager's Trash and their data cleared.
        Assert.All(lItems, i => Assert.Same(lMgr.Trash, i.parent));
        Assert.All(lItems, i => Assert.Null(i.GetComponent<DptFirstFicheItem>().CurrentData));

        lMgr.NavigateTo("dpt_offices_0");
        EngineLoop.RunFrames(20);
        // Reopening the list takes the very same item objects back from the static MenuItemStock
        // pools, in the same order; that is why Start clears those pools.
        Assert.Equal(lItems, Items(Menu(lMgr).Find("Viewport/Content")));
        Assert.Equal("dpt_offices_0_0", lItems[0].GetComponent<DptFirstFicheItem>().CurrentData.Id);

        // noeud absent, ou menu sans prefab : le menu ouvert reste
        IMenu<InfosEnum, InfosEnum> lOpen = lMgr.CurrentMenu;
        lMgr.NavigateTo("absent");
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "json-fr", "data_1.json"),
            "{\"fiche\":{\"behaviour\":{\"menuTemplate\":\"DptFicheService\"}}}");
        // Load reads the feed files again, so the node fiche written into data_1 becomes known.
        DataManager.GetInstance().Load();
        lMgr.NavigateTo("fiche");
        Assert.Same(lOpen, lMgr.CurrentMenu);
    }

    [Fact]
    public void DataManagerMergesFeedFilesAndStyleReadsTheTheme()
    {
        Start(1920, 1080, Feed("dpt_offices", 2, 1),
            "{\"departement\":{\"name\":\"Départements\",\"behaviour\":{\"menuTemplate\":\"T\",\"menuItemTemplate\":\"I\",\"menuItemStyle\":\"DptFicheListItem\"}}}");
        DataManager lData = DataManager.GetInstance();
        Assert.Equal("Nom dpt_offices_1_0", lData.GetNode("dpt_offices_1_0").Name);
        // A child's Url is its id.
        Assert.Equal("dpt_offices_1_0", lData.GetNode("dpt_offices").Children[1].Children[0].Url);
        Assert.Null(lData.GetNode("absent"));
        Behaviours.NodeBehaviour lGiven = lData.GetNode("departement").Behaviour;
        Behaviours.NodeBehaviour lDefault = lData.GetNode("dpt_offices_1").Behaviour;
        // Behaviour keys given in the feed win; a node without them gets DptMenuList and
        // DptFirstFicheItem.
        Assert.Equal(new[] { "T", "I", "DptMenuList", "DptFirstFicheItem" },
            new[] { lGiven.MenuTemplate, lGiven.MenuItemTemplate, lDefault.MenuTemplate, lDefault.MenuItemTemplate });

        // le style nommé par le flux : clés de ListItem.cs ; clé absente : blanc et pas d'image
        Style lStyle = lGiven.MenuItemStyle;
        Assert.Equal(0x1B / 255f, lStyle.GetColor(DptFicheListItemStyle.Color).r, 3);
        Assert.Equal(210, lStyle.GetTexture2D(DptFicheListItemStyle.NoImage, FilterMode.Point, TextureWrapMode.Repeat).width);
        // GetStyle returns the same instance for a name already loaded.
        Assert.Same(lStyle, Style.GetStyle("DptFicheListItem"));
        // A key absent from this style gives white, and an unknown style name still gives a Style,
        // whose sprite is null.
        Assert.Equal(Color.white, lStyle.GetColor(DptMenuStyle.homeDpt_ArrowColor));
        Assert.Null(Style.GetStyle("Absent").GetSprite(DptMenuStyle.homeDpt_ArrowIcon));

        File.Delete(Path.Combine(Application.streamingAssetsPath, "json-fr", "data_0.json"));
        lData.Load();
        // Load rebuilds from the files now on disk, so the nodes of the deleted data_0 are gone.
        Assert.Null(lData.GetNode("dpt_offices"));
    }
}
