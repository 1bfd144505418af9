using System.Collections.Generic;
using UnityEngine;

/*
 * Zones dessinées sur le terrain : pour chaque tuile, l'en-tête donne où lire ses zones dans le buffer
 * des segments envoyé aux shaders (décalage de la première zone, nombre de zones)
 */
public class ZoneModule : MonoBehaviour
{
    // en-tête par tuile : x = décalage de la première zone, y = nombre de zones
    private Dictionary<string, Vector2Int> mHeaders = new Dictionary<string, Vector2Int>();

    public int GetNbOfZonesToReadInHeader(string pNode)
    {
        Vector2Int lHeader;
        return mHeaders.TryGetValue(pNode, out lHeader) ? lHeader.y : 0;
    }

    public int GetOffsetOf1stZoneInHeader(string pNode)
    {
        Vector2Int lHeader;
        return mHeaders.TryGetValue(pNode, out lHeader) ? lHeader.x : 0;
    }
}
