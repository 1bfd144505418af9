using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/*
 * Environnement commun des tests : culture des bornes (fr-FR), moteur remis à zéro,
 * Assets du projet pour les prefabs et un StreamingAssets temporaire.
 */
public static class TestEnv
{
    public static readonly string RepoRoot = FindRoot();

    static string FindRoot()
    {
        string lDir = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs parents from the test binaries to the folder holding Kelmis.sln; with none found,
        // the path turns null and throws.
        while (!File.Exists(Path.Combine(lDir, "Kelmis.sln")))
        {
            lDir = Path.GetDirectoryName(lDir);
        }
        return lDir;
    }

    /*
     * Remet le moteur à zéro et renvoie un dossier StreamingAssets vide
     */
    public static string Reset()
    {
        // fr-FR means a decimal comma, as on the kiosks.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        EngineLoop.Reset();
        Application.dataPath = Path.Combine(RepoRoot, "src", "Assets");
        // A new GUID per call gives each test its own empty folder.
        string lStreaming = Path.Combine(Path.GetTempPath(), "kelmis-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(lStreaming, "config"));
        Application.streamingAssetsPath = lStreaming;
        return lStreaming;
    }
}
