using UnityEngine;

/*
 * Affichage du chargement : le texte en cours et l'état du téléchargement
 */
public static class LoadingManager
{
    public static bool isDownloading = false;

    private static string mInfo;

    public static void SetInfo(string pText)
    {
        // on n'affiche que les changements, pour ne pas inonder la console
        if (pText != mInfo)
        {
            mInfo = pText;
            Debug.Log(pText);
        }
    }
}
