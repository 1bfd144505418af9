/*
 * Loads an image file into a Texture2D with the given filtering and wrapping. It gives null when
 * the path is null, empty or missing, or when LoadImage rejects the bytes.
 */
using System.IO;
using UnityEngine;

namespace Terrain_AutoDDS
{
    public static class TexturesUtils
    {
        /*
         * Texture lue depuis un fichier image, null si le fichier n'existe pas
         */
        public static Texture2D TextureFromFile(string pPath, FilterMode pFilter, TextureWrapMode pWrap)
        {
            if (string.IsNullOrEmpty(pPath) || !File.Exists(pPath))
            {
                return null;
            }
            // The 2x2 size is only initial: LoadImage resizes the texture to the image.
            Texture2D lTex = new Texture2D(2, 2);
            if (!lTex.LoadImage(File.ReadAllBytes(pPath)))
            {
                return null;
            }
            lTex.filterMode = pFilter;
            lTex.wrapMode = pWrap;
            return lTex;
        }
    }
}
