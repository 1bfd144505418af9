/*
 * Tests the static Config reader on config.json and the terrainData.txt reader. Each test gets its
 * own folder from TestEnv.Reset, writes files under its config subfolder, then points Config at
 * them. Config keeps its state in static members across tests, so Dispose puts back the working
 * directory, the default configuration and the terrain read-once flag. The tests check values read
 * from the file, the defaults for absent keys, what malformed values give, and that decimals read
 * the same under fr-FR and en-US.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using Xunit;

/*
 * Configuration : config.json (getters, défauts, erreurs) et terrainData.txt, en culture fr-FR
 * (les nombres décimaux aussi dans une culture au point décimal)
 */
public class ConfigTests : IDisposable
{
    /// <summary>
    /// Captured when the test class is built, so Dispose can undo the SetCurrentDirectory calls
    /// some tests make.
    /// </summary>
    readonly string mCwd = Directory.GetCurrentDirectory();
    readonly string mDir = TestEnv.Reset();

    public void Dispose()
    {
        Directory.SetCurrentDirectory(mCwd);
        // A null path goes back to the default file, which the shipped-config test reads this way
        // from streamingAssetsPath.
        Config.ChangeConfiguration(null);
        ResetTerrain();
    }

    // ReadTerrainData ne lit qu'une fois : on remet son drapeau à zéro pour relire
    static void ResetTerrain()
    {
        // Reads a private static field by name, so renaming isInit in Config.Terrain makes
        // GetField return null and every test's Dispose throw.
        typeof(Config.Terrain).GetField("isInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    void Load(string pJson)
    {
        // Always the same path, so a second Load rewrites the file; the ChangeConfiguration call
        // is what makes Config read it again, as the switch-file test shows.
        string lPath = Path.Combine(mDir, "config", "config.json");
        File.WriteAllText(lPath, pJson);
        Config.ChangeConfiguration(lPath);
    }

    [Fact]
    public void ShippedConfigJson_ReadThroughGetters()
    {
        // Points at the repository's StreamingAssets, so these values are those of the shipped
        // config.json and must follow any edit to it.
        Application.streamingAssetsPath = Path.Combine(TestEnv.RepoRoot, "src", "Assets", "StreamingAssets");
        Config.ChangeConfiguration(null);
        Assert.Equal(new[] { "fr" }, Config.Flux.GetLanguages());
        Assert.Equal(new[] { "http://127.0.0.1:8765/data_fr.json" }, Config.Flux.GetDataUrl("fr"));
        Assert.Equal("Departemental", Config.Other.Template);
        Assert.Equal("base", Config.Other.Theme);
        Assert.Equal(new GPSCoords(843000, 6519000), Config.Other.TabCoord);
        Assert.Equal(120, Config.Other.Timeout);
        Assert.Equal(new Vector2Int(1920, 1080), Config.Other.ScreenResolution);
        // The integer literals are widened to float, so the whole array compares as float[].
        Assert.Equal(new[] { 0.3f, 5000, 200, 3000 }, new[] { Config.Camera.NearPlane, Config.Camera.FarPlane,
            Config.Camera.MinAltAboveTerrain, Config.Camera.MaxAltAboveTerrain });
        Assert.Equal(new Vector3(30, 0, 0), Config.Camera.InitialRotation);
    }

    static string[] TerrainPaths()
    {
        // Same order as lShipped below: mnt, rgb, tag, the two nodata files, minmax, boundaries.
        return new[] { Config.Terrain.mntDataPath, Config.Terrain.rgbDataPath, Config.Terrain.tagDataPath,
            Config.Terrain.mntNodataFilePath, Config.Terrain.rgbNodataFilePath, Config.Terrain.minmaxfilepath,
            Config.Terrain.boundariesFilePath };
    }

    [Fact]
    public void ShippedTerrainData_ReadOnceRelativeToWorkingDir()
    {
        // Relative paths in terrainData.txt resolve against the working directory, as the later
        // Path.Combine(TestEnv.RepoRoot, "autre") check shows.
        Directory.SetCurrentDirectory(TestEnv.RepoRoot);
        Application.streamingAssetsPath = Path.Combine(TestEnv.RepoRoot, "src", "Assets", "StreamingAssets");
        ResetTerrain();
        Config.Terrain.ReadTerrainData();
        string lTerrain = Path.Combine(Application.streamingAssetsPath, "terrain");
        string[] lShipped = new[] { "mnt", "rgb", "tag", "nodata_mnt.bin", "nodata_rgb.dds", "minmax.txt", "boundaries.txt" }
            .Select(n => Path.Combine(lTerrain, n)).ToArray();
        Assert.Equal(lShipped, TerrainPaths());
        // maxTileNbrToLoadPerFrame comes from the detail key and rangeForFinestLOD from
        // finest_LOD_range[1-4].
        Assert.Equal(new[] { 120f, 2f }, new[] { Config.Terrain.maxTileNbrToLoadPerFrame, Config.Terrain.rangeForFinestLOD });
        Assert.Equal("", Config.Terrain.forestFilePath);

        // Déjà lu : un autre fichier n'est pas relu
        Application.streamingAssetsPath = mDir;
        // streamingAssetsPath now points at mDir, so this file in mDir/config is the one a fresh
        // read would see.
        File.WriteAllText(Path.Combine(mDir, "config", "terrainData.txt"), "mnt_data_path = autre\nboundaries_file_path =\n");
        Config.Terrain.ReadTerrainData();
        Assert.Equal(lShipped, TerrainPaths());

        // Relu : un chemin des limites vide laisse la valeur précédente
        ResetTerrain();
        // mnt_data_path is replaced, while the empty boundaries_file_path keeps lShipped[6], the
        // previous value.
        Config.Terrain.ReadTerrainData();
        Assert.Equal(Path.Combine(TestEnv.RepoRoot, "autre"), Config.Terrain.mntDataPath);
        Assert.Equal(lShipped[6], Config.Terrain.boundariesFilePath);

        // Fichier absent : erreur journalisée, rien ne change
        File.Delete(Path.Combine(mDir, "config", "terrainData.txt"));
        ResetTerrain();
        // With the file deleted, the values from the previous read stay as they were.
        Config.Terrain.ReadTerrainData();
        Assert.Equal(Path.Combine(TestEnv.RepoRoot, "autre"), Config.Terrain.mntDataPath);
    }

    /// <summary>
    /// Rows: 7 and 3 are read as given; "abc" and "x" leave 120 and 2; range 9 gives 4, "0,5" gives
    /// 1 and "2.5" gives 2, so the range always ends up within 1 to 4.
    /// </summary>
    [Theory]
    [InlineData("7", "3", 7, 3)]
    [InlineData("abc", "x", 120, 2)]
    [InlineData("5", "9", 5, 4)]
    [InlineData("5", "0,5", 5, 1)]
    [InlineData("5", "2.5", 5, 2)]
    public void TerrainData_DetailAndRangeWithParseErrors(string pDetail, string pRange, float pTiles, float pLODRange)
    {
        // Makes "t/mnt" resolve under mDir.
        Directory.SetCurrentDirectory(mDir);
        // The comment line, the line without '=' and the line "a=b=c" sit before detail and the
        // range, so the reader must skip them and keep going for those two values to be read.
        File.WriteAllText(Path.Combine(mDir, "config", "terrainData.txt"), "# commentaire\r\nmnt_data_path = t/mnt\r\n"
            + "ligne sans valeur\r\na=b=c\r\n\r\ndetail = " + pDetail + "\r\nfinest_LOD_range[1-4] = " + pRange + "\r\n");
        ResetTerrain();
        Config.Terrain.ReadTerrainData();
        Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "t", "mnt"), Config.Terrain.mntDataPath);
        Assert.Equal(pTiles, Config.Terrain.maxTileNbrToLoadPerFrame);
        Assert.Equal(pLODRange, Config.Terrain.rangeForFinestLOD);
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData("null", null)]
    [InlineData("\"beaucoup\"", null)]
    [InlineData("0.5", 0.5f)]
    [InlineData("\"1.5\"", 1.5f)]
    public void SnowSettings(string pValue, float? pExpected)
    {
        // A null row writes {}; otherwise the same token goes to all three snow keys. JSON null
        // and a non-numeric string give null, while a number or a numeric string give the value.
        Load(pValue == null ? "{}" : "{\"snowGradientLength\": " + pValue + ", \"snowHeightThreshold\": " + pValue
            + ", \"snowDarkness\": " + pValue + "}");
        // fr-FR uses a comma as its decimal separator, so "1.5" reading as 1.5 under both cultures
        // shows the parse does not follow the thread culture.
        foreach (string lCulture in new[] { "fr-FR", "en-US" })
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lCulture);
            Assert.Equal(pExpected, Config.Terrain.GetSnowGradientLength());
            Assert.Equal(pExpected, Config.Terrain.GetSnowHeightThreshold());
            Assert.Equal(pExpected, Config.Terrain.GetSnowDarkness());
        }
    }

    [Fact]
    public void Flux_LanguagesDataAndOpenCloseUrls()
    {
        // Without keys, the language list defaults to "fr" and the open/close URL list is empty.
        Load("{}");
        Assert.Equal(new[] { "fr" }, Config.Flux.GetLanguages());
        Assert.Empty(Config.Flux.GetOpenCloseUrl());
        // Data URLs are read from one key per language, data_urls_ plus the language code.
        Load("{\"languages\": [\"fr\", \"en\"], \"data_urls_fr\": [\"http://a/fr1\", \"http://a/fr2\"], "
            + "\"data_urls_en\": [\"http://a/en\"], \"openclose_urls\": [\"http://a/pistes\"]}");
        Assert.Equal(new[] { "fr", "en" }, Config.Flux.GetLanguages());
        Assert.Equal(new[] { "http://a/fr1", "http://a/fr2" }, Config.Flux.GetDataUrl("fr"));
        Assert.Equal(new[] { "http://a/en" }, Config.Flux.GetDataUrl("en"));
        Assert.Equal(new[] { "http://a/pistes" }, Config.Flux.GetOpenCloseUrl());
    }

    [Theory]
    [InlineData("", 30, 0, 0)]
    [InlineData(", \"camRotation\": \"(0,0,0)\"", 30, 0, 0)]
    [InlineData(", \"camRotation\": \"(45,90,0)\"", 45, 90, 0)]
    public void Camera_PlanesAltitudesAndRotation(string pRotation, float pX, float pY, float pZ)
    {
        // nearPlane is given as a string and farPlane as a number; both must be read.
        Load("{\"nearPlane\": \"0.5\", \"farPlane\": 8000.5, \"minAltitudeAboveTerrain\": 150, "
            + "\"maxAltitudeAboveTerrain\": 2500" + pRotation + "}");
        Assert.Equal(new[] { 0.5f, 8000.5f, 150, 2500 }, new[] { Config.Camera.NearPlane, Config.Camera.FarPlane,
            Config.Camera.MinAltAboveTerrain, Config.Camera.MaxAltAboveTerrain });
        // An explicit "(0,0,0)" gives the same (30,0,0) as an absent camRotation, while
        // "(45,90,0)" is used as given.
        Assert.Equal(new Vector3(pX, pY, pZ), Config.Camera.InitialRotation);
        // Read again under en-US to check the same values come out under a second culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        Assert.Equal(new[] { 0.5f, 8000.5f }, new[] { Config.Camera.NearPlane, Config.Camera.FarPlane });
    }

    [Fact]
    public void Other_DefaultsAndValues()
    {
        Load("{}");
        // Defaults with an empty file: template Komura, theme base, coordinates (0,0) and a
        // timeout of 15, compared as float.
        Assert.Equal(new object[] { "Komura", "base", new GPSCoords(0, 0), 15f },
            new object[] { Config.Other.Template, Config.Other.Theme, Config.Other.TabCoord, Config.Other.Timeout });
        // screenResolution is a "(width,height)" string and coord a two-number array.
        Load("{\"template\": \"Vertikeasy\", \"theme\": \"hiver\", \"coord\": [912000, 6458000], \"timeout\": 45, "
            + "\"screenResolution\": \"(1080,1920)\"}");
        Assert.Equal(new object[] { "Vertikeasy", "hiver", new GPSCoords(912000, 6458000), 45f, new Vector2Int(1080, 1920) },
            new object[] { Config.Other.Template, Config.Other.Theme, Config.Other.TabCoord, Config.Other.Timeout,
                Config.Other.ScreenResolution });
    }

    [Fact]
    public void Modules_AbsentAndSet()
    {
        GPSCoords lIso, lJourney;
        Load("{}");
        Assert.Null(Config.Modules.GetMobilityHere());
        Assert.Null(Config.Modules.OfficeMail);
        Assert.Empty(Config.Modules.GetSnowMenuIds());
        Assert.Equal(new GPSCoords(0, 0), Config.Modules.WGSWeather);
        // With the keys absent, both out-methods return false.
        Assert.False(Config.Modules.IsoCoord(out lIso) || Config.Modules.DefaultCenterForJourneyCoord(out lJourney));

        // Mobility_Here holds five ';'-separated fields: label, city, address, ','-separated
        // commune codes, and a "(x,y)" point.
        Load("{\"Mobility_Here\": \"Gare Part-Dieu;Lyon;5 place Charles Béraudier;69383,69123;(843000,6519000)\", "
            + "\"office_mail\": \"office@rhone.fr\", \"dpt_landmarks\": [\"69\", \"01\"], \"snow_menus\": [\"ski\"], "
            + "\"coordWeatherWGS\": [4.5, 45.75], \"iso_coord\": [842000, 6520000], \"centerForJourney_coord\": [841000, 6518000]}");
        SearchAdressInfo lHere = Config.Modules.GetMobilityHere();
        // The type is expected to be "ADDRESS" although the string has no such field.
        Assert.Equal(new object[] { "Gare Part-Dieu", "Lyon", "5 place Charles Béraudier", "ADDRESS", new Vector2(843000, 6519000) },
            new object[] { lHere.label, lHere.city, lHere.address, lHere.type, lHere.centerPointLambert });
        Assert.Equal(new[] { "69383", "69123" }, lHere.communeCode);
        Assert.Equal("office@rhone.fr", Config.Modules.OfficeMail);
        Assert.Equal(new[] { "69", "01" }, Config.Modules.GetDptLandmarks());
        Assert.Equal(new[] { "ski" }, Config.Modules.GetSnowMenuIds());
        Assert.Equal(new GPSCoords(4.5, 45.75), Config.Modules.WGSWeather);
        Assert.True(Config.Modules.IsoCoord(out lIso));
        Assert.True(Config.Modules.DefaultCenterForJourneyCoord(out lJourney));
        Assert.Equal(new[] { new GPSCoords(842000, 6520000), new GPSCoords(841000, 6518000) }, new[] { lIso, lJourney });
    }

    [Theory]
    [InlineData("Gare;Lyon;5 place;69123")]
    [InlineData("Gare;Lyon;5 place;69123;(843000)")]
    [InlineData("Gare;Lyon;5 place;69123;(abc,def)")]
    public void MobilityHere_MalformedGivesNull(string pValue)
    {
        Load("{\"Mobility_Here\": \"" + pValue + "\"}");
        Assert.Null(Config.Modules.GetMobilityHere());
    }

    [Theory]
    [InlineData("", true, true)]
    [InlineData("", false, false)]
    [InlineData(", \"WorldModule\": false", true, false)]
    [InlineData(", \"WorldModule\": true", false, true)]
    public void ModuleActivation(string pEntry, bool pDefault, bool pExpected)
    {
        // When the module key is absent, GetModuleActivation returns the given default; a JSON
        // boolean in the file wins over it.
        Load("{\"timeout\": 15" + pEntry + "}");
        Assert.Equal(pExpected, Config.GetModuleActivation("WorldModule", pDefault));
    }

    [Fact]
    public void ChangeConfiguration_SwitchesFileAndRereads()
    {
        Load("{\"template\": \"Komura\"}");
        Assert.Equal("Komura", Config.Other.Template);
        File.WriteAllText(Path.Combine(mDir, "config", "config.json"), "{\"template\": \"Vertikeasy\"}");
        // Rewriting the file at the same path changes nothing: the values already read are kept
        // until ChangeConfiguration is called.
        Assert.Equal("Komura", Config.Other.Template);
        string lOther = Path.Combine(mDir, "autre.json");
        File.WriteAllText(lOther, "{\"template\": \"Departemental\"}");
        Config.ChangeConfiguration(lOther);
        Assert.Equal("Departemental", Config.Other.Template);
    }

    [Fact]
    public void IsDemoMachine_ReadsRegistryValue()
    {
        const string lPath = @"Software\Evlarel\Kelmis";
        // Clé créée par le test (la plus haute absente), supprimée à la fin
        string lCreated = Registry.CurrentUser.OpenSubKey(@"Software\Evlarel") == null ? @"Software\Evlarel"
            : Registry.CurrentUser.OpenSubKey(lPath) == null ? lPath : null;
        // CreateSubKey opens the key writable, creating any missing part of the path.
        RegistryKey lKey = Registry.CurrentUser.CreateSubKey(lPath);
        object lOld = lKey.GetValue("IsDemo");
        try
        {
            // The false argument makes DeleteValue do nothing instead of throwing when IsDemo is
            // absent, which covers the absent case.
            lKey.DeleteValue("IsDemo", false);
            Assert.False(Config.IsDemoMachine());
            // "1" must read as true and "0" as false.
            lKey.SetValue("IsDemo", "1");
            Assert.True(Config.IsDemoMachine());
            lKey.SetValue("IsDemo", "0");
            Assert.False(Config.IsDemoMachine());
        }
        finally
        {
            // Puts back a value that was present before the test.
            if (lOld != null)
                lKey.SetValue("IsDemo", lOld);
            lKey.Close();
            if (lCreated != null)
                Registry.CurrentUser.DeleteSubKeyTree(lCreated);
        }
    }
}
