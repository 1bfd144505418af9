using System.Collections;
using System.Collections.Generic;
using Terrain_AutoDDS;
using UnityEngine;

/*
 * Point de départ du programme, tel que Unity le charge depuis sa scène :
 * crée et tient les gestionnaires et les modules que les scripts atteignent par lui.
 */
public class BaseApplication : MonoBehaviour
{
    private static BaseApplication mInstance;

    private readonly List<MonoBehaviour> mModules = new List<MonoBehaviour>();

    public DepartementalMenuManager MenuMgr { get; private set; }

    public CameraManager CameraMgr { get; private set; }

    public ICoordinatesSystem CoordSystem { get; private set; }

    public static BaseApplication GetInstance()
    {
        return mInstance;
    }

    /*
     * Cherche un module parmi ceux de l'application : faux s'il est absent
     */
    public static bool GetModule<T>(out T pModule)
    {
        if (mInstance != null)
        {
            foreach (MonoBehaviour lModule in mInstance.mModules)
            {
                if (lModule is T lFound)
                {
                    pModule = lFound;
                    return true;
                }
            }
        }
        pModule = default(T);
        return false;
    }

    void Awake()
    {
        mInstance = this;
        // résolution forcée par la configuration, avant la mise en page des menus
        Vector2Int lResolution = Config.Other.ScreenResolution;
        Screen.SetResolution(lResolution.x, lResolution.y, true);
        MenuMgr = new GameObject("MenuManager").AddComponent<DepartementalMenuManager>();
        CameraMgr = new GameObject("CameraManager").AddComponent<CameraManager>();

        // chaque module sauf si config.json le désactive
        if (Config.GetModuleActivation("WorldModule"))
        {
            WorldModule lWorld = new GameObject("WorldModule").AddComponent<WorldModule>();
            mModules.Add(lWorld);
            CoordSystem = lWorld;
        }
        if (Config.GetModuleActivation("ZoneModule"))
        {
            mModules.Add(new GameObject("ZoneModule").AddComponent<ZoneModule>());
        }
    }

    void Start()
    {
        StartCoroutine(Launch());
    }

    /*
     * Démarrage : terrain, téléchargement des données, chargement, terrain affiché, menu d'accueil
     */
    private IEnumerator Launch()
    {
        Config.Terrain.ReadTerrainData();
        yield return CoroutineObject.GetInstance().StartCoroutine(DataDownloader.Setup());
        DataManager.GetInstance().Load();

        WorldModule lWorld;
        if (GetModule(out lWorld))
        {
            lWorld.viewer = CameraMgr.GetCamera().transform;
            lWorld.Setup(Style.GetStyle("WorldModule"));
        }
        MenuMgr.OpenHome(Config.Other.Template);
    }
}
