/*
 * Tests the startup download of per-language data against an HttpListener on a free loopback port.
 * A background thread serves that listener from the mFiles dictionary. Each test fills mFiles and
 * writes a config whose URL/ placeholders point at that server. It then runs DataDownloader.Setup,
 * or a whole BaseApplication, through EngineLoop frames and checks the day-stamped JSON files left
 * in the temporary StreamingAssets folder. mFiles must be filled before the frames run, because
 * the server thread reads it while they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using Xunit;

/*
 * Démarrage du programme et téléchargement des données par langue, depuis un serveur HTTP local
 */
public class StartTests : IDisposable
{
    /// <summary>
    /// TestEnv.Reset runs as a field initializer, so it runs before the constructor body: each test
    /// instance gets a freshly reset engine and its own empty StreamingAssets folder.
    /// </summary>
    readonly string mStreaming = TestEnv.Reset();
    readonly HttpListener mServer = new HttpListener();
    readonly Dictionary<string, string> mFiles = new Dictionary<string, string>();
    readonly string mUrl;
    /// <summary>
    /// Expected file names are built from this yyyyMMdd stamp, so it has to match the stamp the
    /// downloader puts on the files it writes.
    /// </summary>
    readonly string mToday = DateTime.Now.ToString("yyyyMMdd");

    public StartTests()
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped at once so
        // that HttpListener can take that port for its prefix.
        TcpListener lPort = new TcpListener(IPAddress.Loopback, 0);
        lPort.Start();
        mUrl = "http://127.0.0.1:" + ((IPEndPoint)lPort.LocalEndpoint).Port + "/";
        lPort.Stop();
        mServer.Prefixes.Add(mUrl);
        mServer.Start();
        // A background thread, so a blocked GetContext does not keep the test process alive.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        // Closing the listener makes the pending GetContext in Serve throw, which ends its loop
        // through the catch.
        mServer.Close();
    }

    // sert les fichiers de mFiles, 404 pour les autres chemins
    void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext lContext = mServer.GetContext();
                string lBody;
                lContext.Response.StatusCode = mFiles.TryGetValue(lContext.Request.Url.AbsolutePath, out lBody) ? 200 : 404;
                // lBody stays null for unknown paths, so a 404 carries the placeholder body
                // instead.
                byte[] lBytes = Encoding.UTF8.GetBytes(lBody ?? "introuvable");
                lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
                lContext.Response.Close();
            }
        }
        catch (Exception)
        {
            // serveur arrêté
        }
    }

    void WriteConfig(string pJson)
    {
        // Every "URL/" becomes the server base address, e.g. "URL/a.json" turns into mUrl +
        // "a.json", before Config reloads from the written file.
        File.WriteAllText(Path.Combine(mStreaming, "config", "config.json"), pJson.Replace("URL/", mUrl));
        Config.ChangeConfiguration(Path.Combine(mStreaming, "config", "config.json"));
    }

    string Json(string pLanguage, string pFile = null)
    {
        // With no file name, this reads the first file of today, named with mToday and index 0; a
        // missing file gives null, which the tests use to assert deletion.
        string lPath = Path.Combine(mStreaming, "json-" + pLanguage, pFile ?? mToday + "_data_0.json");
        return File.Exists(lPath) ? File.ReadAllText(lPath) : null;
    }

    string OldFile(string pLanguage)
    {
        Directory.CreateDirectory(Path.Combine(mStreaming, "json-" + pLanguage));
        // A file stamped with a fixed earlier day, with content "ancien", so the tests can see
        // whether cleanup removed or kept it.
        File.WriteAllText(Path.Combine(mStreaming, "json-" + pLanguage, "20200101_data_0.json"), "ancien");
        return "20200101_data_0.json";
    }

    // DataDownloader.Setup jusqu'à sa fin, par la boucle d'images
    void Download()
    {
        bool lDone = false;
        // The local coroutine sets lDone only once Setup's enumerator has finished, so the loop
        // below can tell completion from a timeout.
        IEnumerator Routine()
        {
            yield return DataDownloader.Setup();
            lDone = true;
        }
        CoroutineObject.GetInstance().StartCoroutine(Routine());
        // At most 3000 frames with a 1 ms sleep each; the sleep gives the server thread time to
        // answer between frames.
        for (int lCpt = 0; lCpt < 3000 && !lDone; lCpt++)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(1);
        }
        Assert.True(lDone, "téléchargement non terminé");
    }

    [Fact]
    public void DownloadsEachLanguageAndDeletesOtherDays()
    {
        mFiles["/a.json"] = "{\"a\":1}";
        mFiles["/b.json"] = "{\"b\":2}";
        mFiles["/en.json"] = "{\"en\":3}";
        // Two URLs for fr: their index in the list becomes the file suffix, so a.json goes to
        // _data_0 and b.json to _data_1.
        WriteConfig("{\"languages\":[\"en\",\"fr\"],\"data_urls_fr\":[\"URL/a.json\",\"URL/b.json\"],\"data_urls_en\":[\"URL/en.json\"]}");
        string lOld = OldFile("fr");

        Download();

        Assert.Equal("{\"a\":1}", Json("fr"));
        Assert.Equal("{\"b\":2}", Json("fr", mToday + "_data_1.json"));
        Assert.Equal("{\"en\":3}", Json("en"));
        // The fr file from another day is removed once today's files are written.
        Assert.Null(Json("fr", lOld));
        Assert.False(LoadingManager.isDownloading);
    }

    [Fact]
    public void FailedUrlKeepsOlderFilesThenNextRunReplacesThem()
    {
        mFiles["/a.json"] = "{\"a\":1}";
        // No languages key here; the absent URL gets a 404 from Serve.
        WriteConfig("{\"data_urls_fr\":[\"URL/a.json\",\"URL/absent.json\"]}");
        string lOld = OldFile("fr");

        Download();

        // The failed URL writes nothing for its index, and the older day's file survives the run.
        Assert.Null(Json("fr", mToday + "_data_1.json"));
        Assert.Equal("ancien", Json("fr", lOld));

        // le serveur a de nouveau tout : la course suivante écrit et fait le ménage
        mFiles["/absent.json"] = "{\"c\":3}";
        Download();

        Assert.Equal("{\"c\":3}", Json("fr", mToday + "_data_1.json"));
        Assert.Null(Json("fr", lOld));
    }

    [Fact]
    public void DemoMachineKeepsLanguagesThatHaveFiles()
    {
        mFiles["/fr.json"] = "{\"fr\":1}";
        mFiles["/en.json"] = "{\"en\":2}";
        WriteConfig("{\"languages\":[\"fr\",\"en\"],\"data_urls_fr\":[\"URL/fr.json\"],\"data_urls_en\":[\"URL/en.json\"]}");
        string lOld = OldFile("fr");
        // Writes an IsDemo value under the current user's registry key; the finally block removes
        // the key even if Download fails.
        RegistryKey lKey = Registry.CurrentUser.CreateSubKey(@"Software\Evlarel\Kelmis");
        lKey.SetValue("IsDemo", "1");
        try
        {
            Download();
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Evlarel\Kelmis");
        }

        // On a demo machine fr already has a file, so it is neither downloaded nor cleaned; en had
        // none, so it is downloaded.
        Assert.Equal("ancien", Json("fr", lOld));
        Assert.Null(Json("fr"));
        Assert.Equal("{\"en\":2}", Json("en"));
    }

    static IEnumerable<string> Texts(Transform pTr)
    {
        TMPro.TextMeshProUGUI lText = pTr.GetComponent<TMPro.TextMeshProUGUI>();
        // Depth-first: a node's own text comes first, then its children's texts in child order.
        return (lText ? new[] { lText.text } : new string[0]).Concat(Enumerable.Range(0, pTr.childCount).SelectMany(i => Texts(pTr.GetChild(i))));
    }

    [Fact]
    public void StartsFromConfigAndFeedToHomeMenu()
    {
        string lAssets = Path.Combine(TestEnv.RepoRoot, "src", "Assets", "StreamingAssets");
        Directory.CreateDirectory(Path.Combine(mStreaming, "themes", "base"));
        foreach (string lFile in Directory.GetFiles(Path.Combine(lAssets, "themes", "base")))
        {
            File.Copy(lFile, Path.Combine(mStreaming, "themes", "base", Path.GetFileName(lFile)));
        }
        // la réserve d'éléments du menu d'accueil est statique : elle survit à EngineLoop.Reset
        ((IDictionary)typeof(DptFirstMenuSelection).GetField("MenuItemStock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        mFiles["/data_fr.json"] = File.ReadAllText(Path.Combine(TestEnv.RepoRoot, "stubs", "feed", "data_fr.json"));
        // le config.json livré, sur le serveur du test et sans terrain
        string lConfig = File.ReadAllText(Path.Combine(lAssets, "config", "config.json")).Replace("http://127.0.0.1:8765/", "URL/");
        // The object's opening brace is cut off and replaced by one that starts with both module
        // flags, so a config like {"a":1} becomes {"WorldModule":false,"ZoneModule":false,"a":1}.
        WriteConfig("{\"WorldModule\":false,\"ZoneModule\":false," + lConfig.Substring(lConfig.IndexOf('{') + 1));

        DepartementalMenuManager lMenus = new GameObject("BaseApplication").AddComponent<BaseApplication>().MenuMgr;
        // Frames run until the menu manager has a current menu, up to 3000 of them.
        for (int lCpt = 0; lCpt < 3000 && lMenus.CurrentMenu == null; lCpt++)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(1);
        }

        Assert.Equal(mFiles["/data_fr.json"], Json("fr"));
        Assert.IsType<DptFirstMenuSelection>(lMenus.CurrentMenu);
        Assert.Contains("Office de tourisme de Lyon", Texts(lMenus.CurrentMenu.RectTr));
        // With WorldModule set to false in the config, BaseApplication registers no world module.
        Assert.False(BaseApplication.GetModule(out Terrain_AutoDDS.WorldModule lWorld));
    }
}
