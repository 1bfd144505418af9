/*
 * Helpers that read configuration strings into vectors, and that instantiate a Resources prefab to
 * return its component of a given interface type.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class Utils
{
    /*
     * "(1920,1080)" => Vector2(1920, 1080)
     */
    public static Vector2 Str2Vec2(string pValue)
    {
        float[] lValues = Str2Floats(pValue);
        // Fewer than two values throws IndexOutOfRangeException, and extra values are ignored.
        return new Vector2(lValues[0], lValues[1]);
    }

    /*
     * "(30,0,0)" => Vector3(30, 0, 0)
     */
    public static Vector3 Str2Vec3(string pValue)
    {
        float[] lValues = Str2Floats(pValue);
        // Fewer than three values throws IndexOutOfRangeException.
        return new Vector3(lValues[0], lValues[1], lValues[2]);
    }

    static float[] Str2Floats(string pValue)
    {
        // "(1.5, 2)" loses its parentheses and splits into "1.5" and " 2", which parse to 1.5 and
        // 2. An empty or non-numeric part throws FormatException.
        string[] lParts = pValue.Trim().TrimStart('(').TrimEnd(')').Split(',');
        float[] lResult = new float[lParts.Length];
        for (int i = 0; i < lParts.Length; i++)
        {
            lResult[i] = float.Parse(lParts[i].Trim(), CultureInfo.InvariantCulture);
        }
        return lResult;
    }

    /*
     * Instancie le prefab pTemplate (Resources) et renvoie son composant qui implémente pInterfaceType
     */
    public static object CreateObjectWithInterface(string pTemplate, Type pInterfaceType, out GameObject pGameObject)
    {
        GameObject lPrefab = Resources.Load<GameObject>(pTemplate);
        if (lPrefab == null)
        {
            Debug.LogError("Prefab introuvable : " + pTemplate);
            pGameObject = null;
            return null;
        }
        pGameObject = UnityEngine.Object.Instantiate(lPrefab);
        // Renaming drops the "(Clone)" suffix that Instantiate adds, so hierarchy paths can use
        // the template name.
        pGameObject.name = pTemplate;
        // If the prefab has no such component, this returns null while the new instance stays in
        // the scene.
        return pGameObject.GetComponent(pInterfaceType);
    }
}
