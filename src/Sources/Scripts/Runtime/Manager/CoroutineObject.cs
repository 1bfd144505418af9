using UnityEngine;

/*
 * L'objet unique qui fait tourner les coroutines statiques (téléchargements),
 * créé au premier appel et gardé d'une scène à l'autre
 */
public class CoroutineObject : MonoBehaviour
{
    private static CoroutineObject mInstance;

    public static CoroutineObject GetInstance()
    {
        if (mInstance == null)
        {
            GameObject lObject = new GameObject("CoroutineObject");
            DontDestroyOnLoad(lObject);
            mInstance = lObject.AddComponent<CoroutineObject>();
        }
        return mInstance;
    }
}
