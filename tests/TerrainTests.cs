/*
 * Starts a BaseApplication whose WorldModule reads a small tile pyramid that each test writes to
 * disk. The pyramid is made of minmax lines, MNT height grids and DDS images. The tests move the
 * module's viewer, run frames so its loading threads can finish, and check which tiles are active
 * and what their renderers, colliders and materials hold. They also check what the altitude and
 * raycast queries return. Start must run first in every test, since it sets mDir and mWorld. View
 * and Frames drive the engine loop that moves the module through its states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Terrain_AutoDDS;
using UnityEngine;
using Xunit;

// Terrain démarré par BaseApplication sur des tuiles du test ; vue par défaut (2000, 1500, 2000) : "02" découpé, "00", "01", "03" non
public class TerrainTests
{
    /// <summary>
    /// Sorted names of the tiles shown from the default view: "02" is split into its four children
    /// and its siblings stay whole, matching the order Shown returns.
    /// </summary>
    static readonly string[] DefaultSet = { "00", "01", "020", "021", "022", "023", "03" };
    // sur "022" (dégradé dès 1000 m) et la plus fine "022222222222" (dès 2000 m), en (u, v) = (0.25, 0.5)
    static readonly Vector3 Gradient = new Vector3(2498.1689453125f, 0, 2498.779296875f);
    /// <summary>
    /// A point on "023", the node written without MNT or image files.
    /// </summary>
    static readonly Vector3 NoMnt = new Vector3(1875, 0, 625);
    string mDir;
    WorldModule mWorld;

    class Listener : INodeUpdateListener
    {
        /// <summary>
        /// Each UpdateActiveNodes call appends the list it got, so the count tells how many changes
        /// were reported.
        /// </summary>
        public List<List<string>> sets = new List<List<string>>();
        public void UpdateActiveNodes(List<string> pNodes) { sets.Add(pNodes); }
    }

    // MNT pSide x pSide : altitude = pAlt + pSlope * (10 * colonne - ligne) ; 67 => (alt + 1000) * 6, 65 => alt + 1000
    static void Mnt(string pPath, int pSide, int pAlt, int pSlope = 0)
    {
        // Row-major grid of pSide*pSide ushorts; e.g. pAlt 1000, slope 1, column 2, row 1 gives
        // 1019, stored as 2019*6 = 12114 for side 67 and as 2019 otherwise.
        File.WriteAllBytes(pPath, Enumerable.Range(0, pSide * pSide).Select(i => pAlt + pSlope * (10 * (i % pSide) - i / pSide))
            .SelectMany(a => BitConverter.GetBytes((ushort)(pSide == 67 ? (a + 1000) * 6 : a + 1000))).ToArray());
    }

    // DDS DXT1 4x4 : en-tête de 128 octets et un bloc (dernier octet pPixel)
    static void Dds(string pPath, byte pPixel = 0)
    {
        // 136 bytes: the 128-byte DDS header (magic, height at offset 12, width at 16, FourCC at
        // 84) followed by one 8-byte DXT1 block.
        byte[] lDds = new byte[136];
        Encoding.ASCII.GetBytes("DDS ").CopyTo(lDds, 0);
        Encoding.ASCII.GetBytes("DXT1").CopyTo(lDds, 84);
        lDds[12] = lDds[16] = 4;
        lDds[135] = pPixel;
        File.WriteAllBytes(pPath, lDds);
    }

    static void Frames(int pCount)
    {
        // The 1 ms sleep per frame lets the module's worker threads progress between frames.
        for (int i = 0; i < pCount; i++, Thread.Sleep(1))
            EngineLoop.RunFrame();
    }

    /// <summary>
    /// Each call resets the engine, so a test may call Start twice; pSide picks the MNT encoding,
    /// pBoundaries whether boundaries.txt exists, pTerrainData appends terrainData.txt lines.
    /// </summary>
    void Start(int pSide = 67, bool pBoundaries = true, string pTerrainData = "", int pFrames = 30)
    {
        mDir = TestEnv.Reset();
        string lT = Path.Combine(mDir, "terrain");
        foreach (string lSub in new[] { "terrain/mnt", "terrain/rgb", "themes/base" })
            Directory.CreateDirectory(Path.Combine(mDir, lSub));
        foreach (string lFile in Directory.GetFiles(Path.Combine(TestEnv.RepoRoot, "src/Assets/StreamingAssets/themes/base"), "WorldModule*"))
            File.Copy(lFile, Path.Combine(mDir, "themes/base", Path.GetFileName(lFile)));
        // noeud, min, max et altitude du MNT (0 : sans MNT ; dégradé dès 1000), puis les ancêtres de la plus fine
        string[][] lNodes = ("0 0 1280 128,00 0 512 256,01 0 512 256,03 0 512 256,02 0 1280 640,020 100 500 300,021 0 800 400,"
            + "022 900 1700 1000,023 0 600 0,022222222222 1900 2700 2000").Split(',').Select(n => n.Split(' '))
            .Concat(Enumerable.Range(4, 8).Select(n => new[] { "022222222222".Substring(0, n), "1900", "2700", "0" })).ToArray();
        // Only name, min and max go to minmax.txt; the fourth field decides whether MNT and DDS
        // files are written.
        File.WriteAllLines(Path.Combine(lT, "minmax.txt"), lNodes.Select(n => string.Join(" ", n.Take(3))));
        // Nodes with altitude "0" ("023" and the finest tile's ancestors of length 4 to 11) get no
        // files; from 1000 up, the MNT gets slope 1.
        foreach (string[] lNode in lNodes.Where(n => n[3] != "0"))
        {
            int lAlt = int.Parse(lNode[3]);
            Mnt(Path.Combine(lT, "mnt", lNode[0] + ".bin"), pSide, lAlt, lAlt >= 1000 ? 1 : 0);
            Dds(Path.Combine(lT, "rgb", lNode[0] + ".dds"), 1);
        }
        // All-zero MNT and a DDS whose block is all zeros, read for nodes without data.
        Mnt(Path.Combine(lT, "nodata_mnt.bin"), pSide, 0);
        Dds(Path.Combine(lT, "nodata_rgb.dds"));
        if (pBoundaries)
            File.WriteAllText(Path.Combine(lT, "boundaries.txt"), "realworld_visible_xmin = 760000\nrealworld_visible_xmax = 880000\nrealworld_visible_ymin = 6480000\n"
                + "realworld_visible_ymax = 6590000\nfullpyramid_topleft_realworld_xcoord = 500000\nfullpyramid_topleft_realworld_ycoord = 6855000\n");
        // T/ and DIR/ are placeholders replaced with the terrain folder and the test folder.
        File.WriteAllText(Path.Combine(mDir, "config/terrainData.txt"), ("mnt_data_path = T/mnt\nrgb_data_path = T/rgb\ntag_data_path = T/tag\nmnt_nodata_file_path = T/nodata_mnt.bin\n"
            + "rgb_nodata_file_path = T/nodata_rgb.dds\nminmax_file_path = T/minmax.txt\nboundaries_file_path = T/boundaries.txt\ndetail = 3\nfinest_LOD_range[1-4] = 2\n" + pTerrainData).Replace("T/", lT + "/").Replace("DIR/", mDir + "/"));
        File.WriteAllText(Path.Combine(mDir, "config/config.json"), "{\"data_urls_fr\":[],\"template\":\"Komura\",\"screenResolution\":\"(1920,1080)\",\"nearPlane\":0.3,\"farPlane\":5000,\"povDistance\":800,\"maxAltitudeAboveTerrain\":3000,"
            + "\"offset\":[600000,6700000],\"terrain_limits\":[-100,-200,300,400],\"cam_limit\":[[[760000,6480000],[880000,6590000]]]}");
        // The static flag is set to false through reflection before each configuration load, so a
        // second Start in one test begins with it false too.
        typeof(Config.Terrain).GetField("isInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Config.ChangeConfiguration(Path.Combine(mDir, "config/config.json"));

        // la caméra (tournée de 30° vers le bas) est le point de vue du WorldModule
        new GameObject("BaseApplication").AddComponent<BaseApplication>().CameraMgr.GetCamera().transform.position = new Vector3(2000, 1500, 2000);
        // The module is taken from the BaseApplication just created; the frames that follow let it
        // load.
        BaseApplication.GetModule(out mWorld);
        Frames(pFrames);
    }

    void View(Vector3 pPosition, Vector3 pEuler)
    {
        mWorld.viewer.position = pPosition;
        mWorld.viewer.rotation = Quaternion.Euler(pEuler);
        Frames(30);
    }

    List<GameObject> Shown()
    {
        // Sorted by name so the result can be compared with DefaultSet and indexed by position.
        return mWorld.GetTiles().Where(t => t.activeSelf).OrderBy(t => t.name).ToList();
    }

    static float Slot(GameObject pTile)
    {
        MaterialPropertyBlock lBlock = new MaterialPropertyBlock();
        pTile.GetComponent<MeshRenderer>().GetPropertyBlock(lBlock);
        // The texture array index is read from the renderer's property block, not from its
        // material.
        return lBlock.GetFloat("_TexArrayIdx");
    }

    [Fact]
    public void StartsThroughEveryStateThenStreamsTheTilesChosenForTheViewer()
    {
        // With zero frames here, the loop below sees every state from the first frame on.
        Start(pFrames: 0);
        FieldInfo lState = typeof(WorldModule).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance);
        List<WorldModuleState> lStates = new List<WorldModuleState>();
        // One state sample per frame, stopping at MeshDataJustUpdated or after 300 frames.
        for (int i = 0; i < 300 && lStates.LastOrDefault() != WorldModuleState.MeshDataJustUpdated; i++)
        {
            Frames(1);
            lStates.Add((WorldModuleState)lState.GetValue(mWorld));
        }
        // Initializing ne dure pas une image ; sur de si petits fichiers, seule l'attente des threads peut se voir
        Assert.Equal("BaseInitLaunched BaseInitialized CacheInitLaunched CacheInitialized GPUBuffertsInitialized JustInitialized NodeListJustComputed "
            + "ReadyToRequest ThreadsReady ThreadsLaunched RequestedDataRetrieved TexturesReady MeshDataJustUpdated",
            string.Join(" ", lStates.Distinct().Where(s => s != WorldModuleState.NotInitialized && s != WorldModuleState.WaitingForRequestedData)));
        Assert.True(mWorld.IsReady());

        // tuiles : noms, place et taille de leur boîte, colliders d'après le minmax, case de texture (0 = sans données)
        List<GameObject> lTiles = Shown();
        Assert.Equal(DefaultSet, lTiles.Select(t => t.name));
        foreach (GameObject lTile in lTiles)
        {
            Bounds lBox = mWorld.Qt.GetAABB(lTile.name);
            Assert.Equal(lBox.center, lTile.transform.position);
            Assert.Equal(new Vector3(lBox.size.x * 0.1f, 1, lBox.size.z * 0.1f), lTile.transform.localScale);
            // Only "023", which has no image file, sits in slot 0.
            Assert.Equal(lTile.name == "023", Slot(lTile) == 0);
        }
        float[] lSlots = lTiles.Select(Slot).ToArray();
        // Seven distinct values for seven tiles: each tile has its own slot.
        Assert.Equal(7, lSlots.Distinct().Count());
        BoxCollider l020 = lTiles[2].GetComponent<BoxCollider>();
        // lTiles[2] is "020" with minmax 100..500: its centre height is (100+500)/2 = 300 and its
        // size 500-100 = 400, both divided by 128.
        Assert.Equal(new Vector3(0, 300 / 128f, 0), l020.center);
        Assert.Equal(new Vector3(10, 400 / 128f, 10), l020.size);
        // lTiles[5] is "023"; despite its 0..600 minmax, its collider has zero height.
        Assert.Equal(new Vector3(10, 0, 10), lTiles[5].GetComponent<BoxCollider>().size);

        // le flux continue ; les écouteurs n'entendent que les changements, les cases libérées sont reprises
        // ("0", sans image rgb, montre dans sa case l'image sans données, pas celle de la tuile d'avant)
        File.Delete(Path.Combine(mDir, "terrain/rgb/0.dds"));
        Listener lListener = new Listener();
        mWorld.RegisterForActiveTilesNotification(lListener);
        View(new Vector3(0, 5000, 0), new Vector3(30, 0, 0));
        Assert.Equal(new[] { "0" }, Shown().Select(t => t.name));
        Assert.Equal(new[] { "0" }, lListener.sets.Single());
        // The single tile "0" reuses one of the slots freed by the previous tiles.
        Assert.Contains(Slot(Shown()[0]), lSlots.Where(x => x > 0));
        IDictionary lRgb = (IDictionary)typeof(Texture2DArray).GetField("mElements", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(mWorld.m_SummerMat.GetTexture("_MainTex"));
        // Its slot holds the no-data block (8 zero bytes), because its own image was deleted.
        Assert.Equal(new byte[8], lRgb[(int)Slot(Shown()[0]) * 32]);
        View(new Vector3(2000, 1500, 2000), new Vector3(30, 0, 0));
        // Coming back to the default view is a second change, so the listener has heard exactly
        // two.
        Assert.Equal(2, lListener.sets.Count);
        // The point lies on "020", whose flat MNT is at 300, read back divided by 128.
        Assert.Equal(300 / 128f, mWorld.GetTerrainAltitudeUnder(new Vector3(600, 0, 1900)));
    }

    [Fact]
    public void LodIsFinerNearTheViewerCoarserBehindItAndStopsAtTheFinestTiles()
    {
        Start();
        View(new Vector3(1250, 1500, 0), new Vector3(30, 0, 0));
        // Looking 30° down from this point, all four children of "02" are active.
        Assert.Empty(new[] { "020", "021", "022", "023" }.Except(mWorld.GetActiveTiles()));
        View(new Vector3(1250, 1500, 0), new Vector3(-60, 180, 0));
        // Turned to face backwards and upwards, "02" stays whole.
        Assert.Contains("02", mWorld.GetActiveTiles());
        Assert.DoesNotContain("020", mWorld.GetActiveTiles());
        // au ras de la tuile la plus fine, le découpage s'arrête à ses 12 caractères
        View(new Vector3(2499, 22, 2499), new Vector3(30, 0, 0));
        Assert.Contains("022222222222", mWorld.GetActiveTiles());
        // Splitting stops at 12 characters, the length of the finest tile in minmax.txt.
        Assert.Equal(12, mWorld.GetActiveTiles().Max(n => n.Length));
    }

    [Fact]
    public void BoundariesSetTheOffsetElseTheConfigOffsetAndLimits()
    {
        Start();
        // Each offset component is minus the middle of the visible range: -(760000+880000)/2 and
        // -(6480000+6590000)/2.
        Assert.Equal(new Vector2(-820000, -6535000), mWorld.Offset);
        GPSCoords lBack = mWorld.WorldToGPS(mWorld.GPSToWorld(new GPSCoords(843000, 250, 6519000)));
        Assert.Equal(new double[] { 843000, 250, 6519000 }, new[] { lBack.longitude, lBack.altitude, lBack.latitude }.Select(d => Math.Round(d)));
        // Half the visible extents divided by 128: 60000/128 = 468.75 and 55000/128 = 429.6875.
        Assert.Equal(new Vector4(-468.75f, 468.75f, -429.6875f, 429.6875f), mWorld.m_SummerMat.GetVector("_Limits"));
        Assert.Equal(800 / 128f, Config.Camera.POVDist);
        Assert.Equal(new[] { new Vector3(-468.75f, 0, -429.6875f), new Vector3(468.75f, 0, 429.6875f) }, Config.Camera.Limits[0]);

        Start(67, false);
        Assert.Equal(new Vector2(-920000, -6380000), mWorld.Offset);
        // Without boundaries.txt, the material limits are the config's terrain_limits unchanged.
        Assert.Equal(new Vector4(-100, -200, 300, 400), mWorld.m_WinterMat.GetVector("_Limits"));
    }

    [Theory]
    [InlineData(67, "Unlit/height_67x67", 1639, 2137)]
    [InlineData(65, "Unlit/height_legacy_65x65", 1630, 2128)]
    public void AltitudesAndTilesUnderAPositionAreThoseOfTheFiles(int pSide, string pShader, int pShownAlt, int pFinestAlt)
    {
        Start(pSide);
        // The MNT side (67 or 65) selects the height shader.
        Assert.Equal(pShader, mWorld.m_SummerMat.shader.name);
        Vector3 lUp = Vector3.up * 20;

        // tuile affichée "022", chargée, et point touché par un rayon vertical
        Assert.Equal("022", mWorld.GetTileNameUnder(Gradient));
        Assert.Equal(new Vector2(0.99853516f, 0.99902344f), mWorld.GetTileTexCoordsUnder(Gradient));
        // Shown altitude on "022", divided by 128; the expected values differ between the two MNT
        // encodings.
        Assert.Equal(pShownAlt / 128f, mWorld.GetTerrainAltitudeUnder(Gradient), 4);
        Assert.Equal(20 - pShownAlt / 128f, mWorld.GetAltitudeFromGround(Gradient + lUp), 4);
        // The maximum comes from the minmax line of "022".
        Assert.Equal(1700, mWorld.GetTerrainMaxAltitudeUnder(Gradient));

        // tuile la plus fine, lue sur le disque
        TileNameAndUV lFinest = mWorld.GetFinestTileNameAndUVUnder(Gradient);
        Assert.Equal("022222222222", lFinest.name);
        Assert.Equal(new[] { 0.25f, 0.5f }, lFinest.uv);
        Assert.Equal(pFinestAlt / 128f, mWorld.VerticalProjectPositionsOnTerrain(Gradient).y, 4);
        // The array overload returns the altitude without the division by 128 that the
        // single-point query applies.
        Assert.Equal(pFinestAlt, mWorld.GetTerrainAltitudeUnder(new[] { Gradient })[0], 2);
        Assert.Equal(20 - pFinestAlt / 128f, mWorld.GetAltitudeFromGround(new[] { Gradient + lUp })[0], 4);

        // noeud sans MNT : altitude nulle, maximum du minmax
        Assert.Equal("023", mWorld.GetTileNameUnder(NoMnt));
        // With no MNT, altitude is 0, so the height above ground is the full 20 offset.
        Assert.Equal(0f, mWorld.GetTerrainAltitudeUnder(NoMnt));
        Assert.Equal(20f, mWorld.GetAltitudeFromGround(NoMnt + lUp));
        // The maximum still comes from the minmax line of "023".
        Assert.Equal(600, mWorld.GetTerrainMaxAltitudeUnder(NoMnt));
        Assert.Equal(0f, mWorld.VerticalProjectPositionsOnTerrain(NoMnt).y);
    }

    [Theory]
    [InlineData("fr-FR")]
    [InlineData("en-US")]
    public void ForestAndWaterConfigFilesReachTheMaterials(string pCulture)
    {
        // forêt : image 2x2, eau : image 4x4 (celles du thème)
        Start(67, true, "forestFilePath = DIR/themes/base/WorldModule_tree_summer.png\nforestConfigPath = DIR/forest.txt\n"
            + "waterFilePath = DIR/themes/base/WorldModule_tree_winter.png\nwaterConfigPath = DIR/water.txt\n", 0);
        File.WriteAllText(Path.Combine(mDir, "forest.txt"), "forest_scale_x = 2.5\ntesselation = 3.5\n");
        File.WriteAllText(Path.Combine(mDir, "water.txt"), "scale_x = 4\noffset_y = 0.5\n_WaveCenterAX = 0.25\n_SeaDepth = 0.5\n_SeaColor = #FF0000\n_NoWave = 1\n");
        // Both cultures must parse "2.5" and "0.5" the same way.
        Thread.CurrentThread.CurrentCulture = new CultureInfo(pCulture);
        Frames(30);
        Assert.Equal("patch64_10b_2planes", mWorld.patch.name);
        foreach (Material lMat in new[] { mWorld.m_SummerMat, mWorld.m_WinterMat })
        {
            Assert.EndsWith("67x67_water", lMat.shader.name);
            Assert.Equal(4, lMat.GetTexture("_Data").width);
            // scale_x 4 and offset_y 0.5 from water.txt, with 1 and 0 for the keys it leaves out.
            Assert.Equal(new Vector4(4, 1, 0, 0.5f), lMat.GetVector("_TillingOffsetData"));
            Assert.Equal(new[] { 3.5f, 0.25f, 0.5f, 1f, 0.0001f }, new[] { "_Tess", "_WaveCenterAX", "_Depth", "_BeachWaveStart", "_WaveLenght" }.Select(lMat.GetFloat));
            Assert.Equal(new Color(1, 0, 0, 0.2862745f), lMat.GetColor("_horizonColor"));
        }
    }

    [Fact]
    public void ModesSwitchTheTilesMaterials()
    {
        Start();
        Func<Material> lMat = () => Shown().Select(t => t.GetComponent<MeshRenderer>().material).Distinct().Single();
        Assert.Same(mWorld.m_SummerMat, lMat());
        mWorld.SetWinterMode();
        Assert.Same(mWorld.m_WinterMat, lMat());
        // les nouvelles tuiles prennent le matériau du mode
        View(new Vector3(1250, 400, 1250), new Vector3(30, 0, 0));
        Assert.True(Shown().Count > DefaultSet.Length);
        Assert.Same(mWorld.m_WinterMat, lMat());
        mWorld.SetSummerMode();
        Assert.Same(mWorld.m_SummerMat, lMat());
        mWorld.SetMode(3);
        Assert.Same(mWorld.m_WinterMat, lMat());
        mWorld.SetMode(2);
        Assert.Same(mWorld.m_SummerMat, lMat());
        mWorld.SetMode(1);
        // Mode 1 deactivates the module's GameObject and mode 0 reactivates it; 2 and 3 pick
        // summer and winter.
        Assert.False(mWorld.gameObject.activeSelf);
        mWorld.SetMode(0);
        Assert.True(mWorld.gameObject.activeSelf);
    }

    [Fact]
    public void RaycastOnTerrainFindsTheGroundPointUnderARay()
    {
        Start();
        Vector3 lOrigin = new Vector3(625, 10, 1863);
        // The ray goes down at 45°, so the drop in height equals the forward distance, checked
        // below.
        Assert.True(mWorld.RaycastOnTerrain(new Ray(lOrigin, new Vector3(0, -1, 1)), out Vector3 lPoint, out GameObject lTile));
        Assert.Equal("020", lTile.name);
        Assert.InRange(lPoint.y, 300 / 128f - 0.1f, 300 / 128f + 0.1f);
        Assert.Equal(10 - lPoint.y, lPoint.z - lOrigin.z, 2);
        // A ray pointing straight up finds no ground.
        Assert.False(mWorld.RaycastOnTerrain(new Ray(lOrigin, Vector3.up), out lPoint));
    }

    [Fact]
    public void DebugModePageUpAndPageDownChangeTheViewRange()
    {
        Start();
        // One key per frame, returning ranges[12] after each.
        Func<KeyCode, float> lPress = k => { Input.ReleaseKey(k); Frames(1); return mWorld.ranges[12]; };
        // Before T is pressed, PageUp leaves the range at 2.
        Assert.Equal(2f, lPress(KeyCode.PageUp));
        lPress(KeyCode.T);
        // Up stops at 4 and down stops at 1; ranges[0] stays 4096.
        Assert.Equal(new[] { 3f, 4f, 4f, 3f, 2f, 1f, 1f }, "UUUDDDD".Select(c => lPress(c == 'U' ? KeyCode.PageUp : KeyCode.PageDown)));
        Assert.Equal(4096f, mWorld.ranges[0]);
    }

    [Fact]
    public void NoDataTreeWaterAndCubeMapComeFromTheStyleAndResources()
    {
        Start();
        Material lSummer = mWorld.m_SummerMat;
        // No no-data texture is set until SetNoDataTile is called.
        Assert.Null(lSummer.GetTexture("_NoDataTex"));
        mWorld.SetNoDataTile();
        Assert.Equal(1, lSummer.GetTexture("_NoDataTex").width);
        mWorld.SetTree();
        // Summer and winter tree textures are the 2x2 and 4x4 theme images.
        Assert.Equal(new[] { 2, 4 }, new[] { lSummer, mWorld.m_WinterMat }.Select(m => m.GetTexture("_Tree").width));
        mWorld.SetWater();
        Assert.Equal(1, lSummer.GetTexture("_BumpMap").width);
        mWorld.SetCubeMap();
        Assert.IsType<Cubemap>(mWorld.m_WinterMat.GetTexture("_CubeTex"));
        // The temporary camera used to build the cube map is gone from the root objects.
        Assert.DoesNotContain(EngineLoop.RootObjects, o => o.name == "Camera Cube Map tmp");
    }
}
