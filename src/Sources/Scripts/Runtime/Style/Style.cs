/*
 * Reads style files of the current theme and answers typed lookups. GetStyle builds the path from
 * Config.Other.Theme and a name, and caches one Style per path. The constructor parses the JSON
 * once. Color, texture and sprite lookups all go through GetValue, using the Value of an InfosEnum
 * key.
 */
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using Terrain_AutoDDS;
using UnityEngine;

/*
 * Un style du thème courant (Config.Other.Theme) : StreamingAssets/themes/<thème>/<nom>.json.
 * Les clés sont les noms (Value) des InfosEnum ; couleurs "#RRGGBB", images = noms de fichiers à côté du json.
 */
public class Style
{
    // Styles déjà lus, par chemin de fichier
    static Dictionary<string, Style> mStyles = new Dictionary<string, Style>();

    string mPath;
    JSONNode mValues;

    /// <summary>
    /// The constructor is private, so only GetStyle creates styles, and each path is read from disk
    /// once.
    /// </summary>
    Style(string pPath)
    {
        mPath = pPath;
        if (File.Exists(pPath))
        {
            mValues = JSON.Parse(File.ReadAllText(pPath));
        }
        else
        {
            Debug.LogWarning("Style introuvable : " + pPath);
            // A missing file becomes an empty object: every lookup then warns and callers fall
            // back to white or null instead of failing.
            mValues = new JSONObject();
        }
    }

    public static Style GetStyle(string pName)
    {
        // The theme is read on each call, so a changed Config.Other.Theme gives a different path
        // and a new cache entry.
        string lPath = Path.Combine(Application.streamingAssetsPath, "themes", Config.Other.Theme, pName + ".json");
        Style lStyle;
        if (!mStyles.TryGetValue(lPath, out lStyle))
        {
            lStyle = new Style(lPath);
            mStyles[lPath] = lStyle;
        }
        return lStyle;
    }

    string GetValue(InfosEnum pKey)
    {
        string lValue = mValues[pKey.Value];
        // Only an absent key warns; a value that is present but malformed passes through.
        if (lValue == null)
        {
            Debug.LogWarning("Clé " + pKey.Value + " absente du style " + mPath);
        }
        return lValue;
    }

    // Blanc si la clé manque
    public Color GetColor(InfosEnum pKey)
    {
        Color lColor;
        string lValue = GetValue(pKey);
        // "#FF8000" parses to orange, while "#GG0000" gives white with no warning.
        if (lValue == null || !ColorUtility.TryParseHtmlString(lValue, out lColor))
        {
            lColor = Color.white;
        }
        return lColor;
    }

    // null si la clé ou l'image manque
    public Texture2D GetTexture2D(InfosEnum pKey, FilterMode pFilterMode, TextureWrapMode pWrapMode)
    {
        string lFile = GetValue(pKey);
        if (lFile == null)
        {
            return null;
        }
        // The file name is relative to the style's own folder, e.g. themes/<theme>/arrow.png
        // beside the json.
        return TexturesUtils.TextureFromFile(Path.Combine(Path.GetDirectoryName(mPath), lFile), pFilterMode, pWrapMode);
    }

    public Sprite GetSprite(InfosEnum pKey)
    {
        Texture2D lTexture = GetTexture2D(pKey, FilterMode.Bilinear, TextureWrapMode.Clamp);
        if (lTexture == null)
        {
            return null;
        }
        // The sprite spans the whole texture, with its pivot in the centre.
        return Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f));
    }
}
