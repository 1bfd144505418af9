/*
 * Drives the application from standard input instead of a screen. It roots the working directory
 * and data paths at the given folder, then adds BaseApplication and runs 150 frames. It then reads
 * click, key and frames commands, applies each one and runs frames, and prints the active
 * interface tree and the terrain tile count after every accepted command. Run paces frames, Find
 * resolves slash paths and Show prints what is displayed. When input ends, the engine is asked to
 * quit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Terrain_AutoDDS;
using UnityEngine;
using UnityEngine.UI;

/*
 * L'hôte : tient lieu d'écran tactile, de clavier et d'affichage.
 * Commandes sur l'entrée standard : click CHEMIN, key NOM, frames N.
 */
public static class Player
{
    public static void Main(string[] pArgs)
    {
        // The root is the first argument or the current directory, made absolute; the src/Assets
        // and StreamingAssets paths below hang from it.
        string lRoot = Path.GetFullPath(pArgs.Length > 0 ? pArgs[0] : ".");
        Directory.SetCurrentDirectory(lRoot);
        // The French culture changes default number parsing; Utils.Str2Floats parses with
        // InvariantCulture, so values written with a dot still read correctly.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        Application.dataPath = Path.Combine(lRoot, "src", "Assets");
        Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");

        // Adding BaseApplication starts its Awake and Launch sequence; the 150 frames give the
        // download, load and home menu time to progress before the first screen dump.
        new GameObject("BaseApplication").AddComponent<BaseApplication>();
        Run(150);
        Show();

        string lLine;
        while ((lLine = Console.ReadLine()) != null)
        {
            // Splits at the first space only: "click A/B C" gives command "click" and argument
            // "A/B C", so paths may contain spaces.
            string[] lCmd = lLine.Trim().Split(new[] { ' ' }, 2);
            string lArg = lCmd.Length > 1 ? lCmd[1].Trim() : "";
            KeyCode lKey;
            int lCount;
            switch (lCmd[0])
            {
                case "click":
                    Button lButton = Find(lArg)?.GetComponent<Button>();
                    // A button under an inactive parent counts as absent, which matches what Show
                    // prints.
                    if (lButton == null || !lButton.gameObject.activeInHierarchy)
                    {
                        Console.WriteLine("erreur : pas de bouton affiché à " + lArg);
                        // continue skips Show, so a failed command prints only its error line.
                        continue;
                    }
                    lButton.onClick.Invoke();
                    Run(30);
                    break;
                // Enum.TryParse is case-sensitive here: "return" fails where "Return" succeeds,
                // and a failed parse falls through to the unknown-command error.
                case "key" when Enum.TryParse(lArg, out lKey):
                    Input.ReleaseKey(lKey);
                    Run(30);
                    break;
                // A zero or negative count runs no frames but still prints the screen.
                case "frames" when int.TryParse(lArg, out lCount):
                    Run(lCount);
                    break;
                default:
                    // A blank line reaches here with an empty command and is ignored without a
                    // message.
                    if (lLine.Trim().Length > 0)
                        Console.WriteLine("erreur : commande inconnue (click CHEMIN, key NOM, frames N) : " + lLine);
                    continue;
            }
            Show();
        }
        // fin de l'entrée : l'application se ferme
        EngineLoop.Quit();
    }

    // des images au rythme de l'affichage (Time.deltaTime), pour laisser finir les fils et les téléchargements
    static void Run(int pCount)
    {
        // Each frame sleeps as long as its deltaTime: at 0.02 s that is 20 ms, so 30 frames take
        // about 0.6 s of real time.
        for (int lCpt = 0; lCpt < pCount; lCpt++)
        {
            EngineLoop.RunFrame();
            Thread.Sleep((int)(Time.deltaTime * 1000));
        }
    }

    static GameObject Find(string pPath)
    {
        // "DepartementalMenu/MenuPanel/X" matches the root "DepartementalMenu" by exact name,
        // taking the first root if names repeat. "MenuPanel/X" is then passed to Transform.Find,
        // which accepts slash paths.
        string[] lParts = pPath.Split(new[] { '/' }, 2);
        GameObject lRoot = EngineLoop.RootObjects.FirstOrDefault(o => o.name == lParts[0]);
        if (lRoot == null || lParts.Length == 1)
        {
            return lRoot;
        }
        Transform lChild = lRoot.transform.Find(lParts[1]);
        return lChild == null ? null : lChild.gameObject;
    }

    // ce qui est à l'écran : les objets d'interface actifs, leurs textes, et les tuiles de terrain affichées (dont celles qui ont leurs données)
    static void Show()
    {
        Console.WriteLine("--- écran ---");
        foreach (GameObject lRoot in EngineLoop.RootObjects.ToList())
        {
            Show(lRoot.transform, lRoot.name);
        }
        WorldModule lWorld;
        int lTiles = 0;
        int lWithData = 0;
        MaterialPropertyBlock lBlock = new MaterialPropertyBlock();
        if (BaseApplication.GetModule(out lWorld))
        {
            foreach (Transform lTile in lWorld.transform)
            {
                // Only tiles that are active and on layer 8 are counted.
                if (lTile.gameObject.activeInHierarchy && lTile.gameObject.layer == 8)
                {
                    lTiles++;
                    // la case 0 des tableaux de textures est la tuile sans données
                    lTile.GetComponent<MeshRenderer>().GetPropertyBlock(lBlock);
                    lWithData += lBlock.GetFloat("_TexArrayIdx") > 0 ? 1 : 0;
                }
            }
        }
        Console.WriteLine("tuiles de terrain : " + lTiles + " (" + lWithData + " avec données)");
    }

    static void Show(Transform pTr, string pPath)
    {
        // An inactive object hides its whole subtree.
        if (!pTr.gameObject.activeInHierarchy)
        {
            return;
        }
        // Only objects with a RectTransform are printed, but children of other objects are still
        // walked, with their names added to the path.
        if (pTr is RectTransform)
        {
            TMPro.TextMeshProUGUI lText = pTr.GetComponent<TMPro.TextMeshProUGUI>();
            Console.WriteLine(lText != null ? pPath + " : \"" + lText.text + "\"" : pPath);
        }
        for (int lCpt = 0; lCpt < pTr.childCount; lCpt++)
        {
            Show(pTr.GetChild(lCpt), pPath + "/" + pTr.GetChild(lCpt).name);
        }
    }
}
