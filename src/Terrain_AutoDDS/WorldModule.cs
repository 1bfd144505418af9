/*
 * Streams a quadtree terrain of replicated patch meshes around a viewer, and answers tile,
 * altitude and coordinate queries against it. Update runs a state machine, one step per frame. It
 * first initializes: the base coroutine builds the quadtree and ranges, cache init creates
 * WorldCacheManager, picks and binds materials and sets the world offset, and GPU buffer setup
 * follows. It then loops: compute the node set from the viewer, let the cache fetch data and build
 * textures, upload zone buffers, and position one pooled tile per node with per-renderer
 * properties. Summer and winter materials are filled in parallel with the same texture arrays and
 * buffers, and the season switch only swaps which one the tiles use. The query methods read
 * m_Cache, Qt, Offset and Scale, so they need the state machine to be past cache init.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

using Debug = UnityEngine.Debug;

namespace Terrain_AutoDDS
{
    /// <summary>
    /// Implements both the world manager and the coordinate system interfaces, so the Offset and
    /// Scale that place the tiles are also the ones GPSToWorld and WorldToGPS use.
    /// </summary>
    public class WorldModule : MonoBehaviour, IWorldManager, ICoordinatesSystem
    {
        /// <summary>
        /// Toggled by the T key in Update. While it is true, PageUp and PageDown change baserng and
        /// OnGUI draws its current value.
        /// </summary>
        public bool debugMode = false;
        /// <summary>
        /// Drives Update. Awake leaves it at NotInitialized, which the switch ignores, so nothing
        /// happens until Setup moves it to Initializing.
        /// </summary>
        private WorldModuleState state;

        /**
        * The patch to replicate
        */
        public GameObject patch;

        /**
        * The viewer position relative to which the resolution of the terrain is computed
        */
        public Transform viewer;

        //Cache / preloading
        /**
        * The number of texture to load
        */
        public int pool;

        /** Ranges for each LOD */
        public float[] ranges;
        /// <summary>
        /// Range of the finest level. BaseInit and the PageUp/PageDown keys keep it between 1 and
        /// 4.
        /// </summary>
        float baserng = 2.0f;
        /// <summary>
        /// Ratio between the ranges of consecutive levels. With 2, every coarser level reaches
        /// twice as far as the next finer one.
        /// </summary>
        private float steprng = 2.0f;

        /* Textures to load */
        private Texture2D m_NoDataTex;
        /// <summary>
        /// Loaded by SetTree from currentStyle and bound to the summer material's _Tree slot.
        /// </summary>
        private Texture2D m_TreeTexSummer;
        private Texture2D m_TreeTexWinter;
        /// <summary>
        /// Loaded from Resources by SetWater and shared by every material that has a _BumpMap slot.
        /// </summary>
        private Texture2D m_WaterNormal;
        /// <summary>
        /// Created on the first SetCubeMap call and rendered into again on later calls.
        /// </summary>
        private Cubemap m_CubeMap;

        /**
       * The tiles being used
       */
        private List<GameObject> tiles;
        /// <summary>
        /// Identifiers of the nodes to draw, rebuilt as a new list from nodeset on each
        /// calculation. Its order fixes which pooled tile shows which node in UpdateMeshData.
        /// </summary>
        private List<String> nodes;
        /// <summary>
        /// Collects nodes during the recursive descent. Because it is a set, a node that is reached
        /// twice is kept once.
        /// </summary>
        private HashSet<string> nodeset;

        public float fpskept = 1.0f;
        /// <summary>
        /// Reset and recounted by UpdateMeshData, so it holds the tile count of the last mesh
        /// update.
        /// </summary>
        private int displayedTilesNb = 0;
        /// <summary>
        /// Created once in LaunchCacheInit. It owns the texture arrays, the per-node static data
        /// and the streamed elevation bytes that rendering and the altitude queries read.
        /// </summary>
        private WorldCacheManager m_Cache;
        /// <summary>
        /// Chooses the material that newly instantiated tiles receive. SetWinterMode and
        /// SetSummerMode flip it.
        /// </summary>
        private bool isWinter = false;

        /// <summary>
        /// Holds 16000 elements of 16 bytes and is bound to both materials as _Segments. It is
        /// created in InitGPUBuffers and released in OnApplicationQuit.
        /// </summary>
        private ComputeBuffer segmentsBuffer;
        /// <summary>
        /// Holds 8000 elements of 16 bytes and is bound as _Headers alongside segmentsBuffer.
        /// </summary>
        private ComputeBuffer headersBuffer;
        /// <summary>
        /// Set at the end of BaseInit and polled by WaitForBaseInit.
        /// </summary>
        private bool isQtReady;
        /// <summary>
        /// Becomes true once the GPU buffers exist, at the end of the initialization chain, and
        /// stays true afterwards.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// One block is reused for all tiles. It is cleared at the start of each tile, so no value
        /// carries over from the previous tile.
        /// </summary>
        private MaterialPropertyBlock propBlock;
        private MeshRenderer rendererHolder;
        /// <summary>
        /// Given to Setup. SetTree reads its tree textures from it.
        /// </summary>
        private Style currentStyle;

        /// <summary>
        /// Created in BaseInit. RaycastOnTerrain moves it onto entry hit points of tile colliders.
        /// </summary>
        public Transform selectionEntryDummy;
        /// <summary>
        /// Moved by RaycastOnTerrain to the exit point found by the reverse cast. Segments for
        /// raymarching are built only while it is not null.
        /// </summary>
        public Transform selectionExitDummy;
        /// <summary>
        /// Moved to the point found by RaymarchTiles when RaycastOnTerrain succeeds.
        /// </summary>
        public Transform raymarchedCollision;

        /// <summary>
        /// Built in BaseInit over a 5000 by 5000 square centred on the origin. Node identifiers are
        /// strings that start with the root "0".
        /// </summary>
        public QuadTree Qt { get; set; }

        /// <summary>
        /// Added to source coordinates before they are multiplied by Scale. SetLimits derives it so
        /// that the pyramid's top-left corner lands at world (-2500, 2500).
        /// </summary>
        public Vector2 Offset { get; set; }
        /// <summary>
        /// Set to 1/128 in BaseInit, so 128 source units make one world unit. The /128 factors in
        /// the altitude code use the same ratio.
        /// </summary>
        public float Scale { get; set; }

        public float noAltitudeValue { get; set; }

        public Material m_SummerMat;
        public Material m_WinterMat;
        /// <summary>
        /// Created in BaseInit, so RegisterForActiveTilesNotification cannot be called before base
        /// init has run.
        /// </summary>
        public List<INodeUpdateListener> nodeUpdtListeners;

        /// <summary>
        /// A non-null argument replaces the current texture. With null, the current texture is
        /// kept, and the style texture is loaded only when none exists yet. Any exception is
        /// swallowed, so a missing style leaves the materials unchanged.
        /// </summary>
        public void SetNoDataTile(Texture2D tex = null)
        {
            try
            {
                if (tex != null) m_NoDataTex = tex;

                if (m_NoDataTex == null)
                {
                    m_NoDataTex = Style.GetStyle("WorldModule").GetTexture2D(WorldModuleStyle.NoDataTile, FilterMode.Trilinear, TextureWrapMode.Clamp);
                }

                if (m_NoDataTex != null)
                {
                    // Repeat overrides the Clamp the texture was loaded with, so it tiles when
                    // sampled outside 0..1.
                    m_NoDataTex.wrapMode = TextureWrapMode.Repeat;

                    // Each material is updated only if its shader has the slot, so shaders without
                    // _NoDataTex are left untouched.
                    if (m_SummerMat && m_SummerMat.HasProperty("_NoDataTex"))
                        m_SummerMat.SetTexture("_NoDataTex", m_NoDataTex);

                    if (m_WinterMat && m_WinterMat.HasProperty("_NoDataTex"))
                        m_WinterMat.SetTexture("_NoDataTex", m_NoDataTex);
                }
            }
            catch { }
        }

        /// <summary>
        /// Needs currentStyle from Setup. A null style throws inside the try, and the catch hides
        /// it, leaving the tree textures unset. Each season loads its own texture only when its
        /// material exposes _Tree.
        /// </summary>
        public void SetTree()
        {
            try
            {
                if (m_SummerMat && m_SummerMat.HasProperty("_Tree"))
                {
                    m_TreeTexSummer = currentStyle.GetTexture2D(WorldModuleStyle.tree_summer, FilterMode.Trilinear, TextureWrapMode.Clamp);
                    if (m_TreeTexSummer != null)
                    {
                        m_TreeTexSummer.wrapMode = TextureWrapMode.Repeat;
                        m_SummerMat.SetTexture("_Tree", m_TreeTexSummer);
                    }
                    else
                    {
                        Debug.LogError("La texture «m_TreeTexSummer» est nulle.");
                    }

                }

                if (m_WinterMat && m_WinterMat.HasProperty("_Tree"))
                {
                    m_TreeTexWinter = currentStyle.GetTexture2D(WorldModuleStyle.tree_winter, FilterMode.Trilinear, TextureWrapMode.Clamp);
                    if (m_TreeTexWinter != null)
                    {
                        m_TreeTexWinter.wrapMode = TextureWrapMode.Repeat;
                        m_WinterMat.SetTexture("_Tree", m_TreeTexWinter);
                    }
                    else
                    {
                        Debug.LogError("La texture «m_TreeTexWinter» est nulle.");
                    }
                }
            }
            catch { }
        }

        public void SetWater()
        {
            try
            {
                bool summerHasBumpMap = m_SummerMat && m_SummerMat.HasProperty("_BumpMap");
                bool winterHasBumpMap = m_WinterMat && m_WinterMat.HasProperty("_BumpMap");
                // The normal map is loaded only when at least one material has _BumpMap. The same
                // texture is then bound to every material that has the slot.
                if (summerHasBumpMap || winterHasBumpMap)
                {
                    m_WaterNormal = Resources.Load("WaterBasicNormals") as Texture2D;
                    if (m_WaterNormal != null)
                    {
                        m_WaterNormal.wrapMode = TextureWrapMode.Repeat;
                        if (summerHasBumpMap)
                            m_SummerMat.SetTexture("_BumpMap", m_WaterNormal);
                        if (winterHasBumpMap)
                            m_WinterMat.SetTexture("_BumpMap", m_WaterNormal);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Renders the scene around a temporary camera into a cubemap of 1024 pixels per face with
        /// mipmaps, and binds it to _CubeTex. The camera copies the application camera when one
        /// exists; otherwise it is built with fixed settings at (0, 30, 0). Either way it lives on
        /// a new GameObject, so the application camera's culling mask is not touched, and that
        /// object is destroyed at the end. Both materials are dereferenced without a null check, so
        /// they must exist.
        /// </summary>
        public void SetCubeMap()
        {
            var hasCubeTex = m_SummerMat.HasProperty("_CubeTex") || m_WinterMat.HasProperty("_CubeTex");
            if (hasCubeTex)
            {
                // create the cubemap texture only once
                if (!m_CubeMap)
                {
                    m_CubeMap = new Cubemap(1024, TextureFormat.ARGB32, true);
                    m_CubeMap.filterMode = FilterMode.Trilinear;
                }
                Camera camera = BaseApplication.GetInstance().CameraMgr.GetCamera();
                GameObject go = null;
                if (camera == null)
                {
                    go = new GameObject("Camera Cube Map tmp");
                    camera = go.AddComponent<Camera>();
                    camera.clearFlags = CameraClearFlags.Skybox;
                    camera.backgroundColor = new Color(0.1921569f, 0.3019608f, 0.4745098f, 0f);
                    camera.fieldOfView = 60f;
                    camera.usePhysicalProperties = false;
                    camera.nearClipPlane = 0.3f;
                    camera.farClipPlane = 5000f;
                    camera.rect = new Rect(Vector2.zero, Vector2.one);
                    camera.depth = 0f;
                    camera.renderingPath = RenderingPath.UsePlayerSettings;
                    camera.useOcclusionCulling = true;
                    camera.allowDynamicResolution = false;
                    camera.transform.position = new Vector3(0f, 30f, 0f);
                }
                else
                {
                    go = new GameObject("Camera Cube Map tmp");
                    var cameraCopie = go.AddComponent<Camera>();
                    cameraCopie.CopyFrom(camera);
                    camera = cameraCopie;
                }
                // The mask starts from bit 0, the Default layer, then adds Water and Terrain and
                // removes UI.
                camera.cullingMask = 1;
                camera.cullingMask |= 1 << LayerMask.NameToLayer("Water");
                camera.cullingMask |= 1 << LayerMask.NameToLayer("Terrain");
                camera.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
                if (camera != null)
                {
                    camera.transform.position = camera.transform.position;
                    // RenderToCubemap renders all six faces from the camera's current position.
                    camera.RenderToCubemap(m_CubeMap);
                }
                if (m_CubeMap)
                {
                    if (m_SummerMat && m_SummerMat.HasProperty("_CubeTex"))
                        m_SummerMat.SetTexture("_CubeTex", m_CubeMap);
                    if (m_WinterMat.HasProperty("_CubeTex"))
                        m_WinterMat.SetTexture("_CubeTex", m_CubeMap);
                }
                // DestroyImmediate removes the temporary camera object within the same frame.
                if (go)
                    DestroyImmediate(go);
            }
        }

        public bool IsReady()
        {
            return isReady;
        }

        /// <summary>
        /// The previous render set, compared with the new one to decide whether listeners are
        /// notified.
        /// </summary>
        private HashSet<string> lastNodeset = null;

        private bool forceUpdate = false;
        /// <summary>
        /// Makes the next node calculation notify listeners even when the set is unchanged. The
        /// flag is cleared after that notification.
        /// </summary>
        public void ForceUpdateTile()
        {
            forceUpdate = true;
        }

        /// <summary>
        /// Parses a key=value text file into TerrainBoundaries. Unknown keys are ignored, and keys
        /// absent from the file keep their default. A value that int.TryParse rejects, such as a
        /// decimal, logs an error and sets that field to 0. Any exception while opening or reading
        /// returns null, which SetLimits treats as the signal to use the Config values. Example:
        /// the line "realworld_visible_xmin = 650000" gives xmin 650000.
        /// </summary>
        public static TerrainBoundaries? ReadTerrainBoundariesData(string fpath)
        {
            TerrainBoundaries bounds = new TerrainBoundaries();
            try
            {
                using (StreamReader reader = new StreamReader(fpath))
                {
                    // reading each line of the boundariesData file
                    string[] content = reader.ReadToEnd().Split('\n');
                    for (int i = 0; i < content.Length; i++)
                    {
                        // Trim removes the trailing carriage return of CRLF files. A line with no
                        // '=' or with more than one splits into a length other than 2, and is
                        // reported as a syntax error unless it is blank.
                        string[] s = content[i].Trim().Split('=');
                        if (s.Length == 2)
                        {
                            string key = s[0].Trim();
                            if (key != null)
                            {
                                switch (key)
                                {
                                    case "realworld_visible_xmin":
                                        // NOTE: Z dans UNITY <=> Y dans le Qgis
                                        int result;
                                        if (int.TryParse(s[1].Trim(), out result))
                                            bounds.xmin = result;
                                        else
                                        {
                                            Debug.LogError("In " + fpath + ": 'realworld_visible_xmin' field could not be parsed");
                                            bounds.xmin = 0;
                                        }
                                        break;
                                    case "realworld_visible_xmax":
                                        result = 0;
                                        if (int.TryParse(s[1].Trim(), out result))
                                            bounds.xmax = result;
                                        else
                                        {
                                            Debug.LogError("In " + fpath + ": 'realworld_visible_xmax' field could not be parsed");
                                            bounds.xmax = 0;
                                        }
                                        break;
                                    case "realworld_visible_ymin":
                                        result = 0;
                                        if (int.TryParse(s[1].Trim(), out result))
                                            bounds.ymin = result;
                                        else
                                        {
                                            Debug.LogError("In " + fpath + ": 'realworld_visible_ymin' field could not be parsed");
                                            bounds.ymin = 0;
                                        }
                                        break;
                                    case "realworld_visible_ymax":
                                        result = 0;
                                        if (int.TryParse(s[1].Trim(), out result))
                                            bounds.ymax = result;
                                        else
                                        {
                                            Debug.LogError("In " + fpath + ": 'realworld_visible_ymax' field could not be parsed");
                                            bounds.ymax = 0;
                                        }
                                        break;
                                    case "fullpyramid_topleft_realworld_xcoord":
                                        result = 0;
                                        if (int.TryParse(s[1].Trim(), out result))
                                            bounds.xTopLeft = result;
                                        else
                                        {
                                            Debug.LogError("In StreamingA" + fpath + " 'fullpyramid_topleft_realworld_xcoord' field could not be parsed");
                                            bounds.xTopLeft = 0;
                                        }
                                        break;
                                    case "fullpyramid_topleft_realworld_ycoord":
                                        result = 0;
                                        if (int.TryParse(s[1].Trim(), out result))
                                            bounds.yTopLeft = result;
                                        else
                                        {
                                            Debug.LogError("In StreamingA" + fpath + " 'fullpyramid_topleft_realworld_ycoord' field could not be parsed");
                                            bounds.yTopLeft = 0;
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                        else if (!String.IsNullOrEmpty(content[i].Trim()))
                            Debug.LogError("Syntax error in boundariesData file : " + content[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // Returning null here, rather than a partly filled struct, sends SetLimits to the
                // Config fallback.
                Debug.LogWarning("boundariesData could not be read:" + e.Message);
                return null;
            }
            return bounds;
        }

        /// <summary>
        /// Fills ranges from the finest level upwards: ranges[12] is baserng and each coarser entry
        /// is multiplied by steprng. With baserng 2 and steprng 2 this gives ranges[12]=2,
        /// ranges[11]=4 and ranges[0]=8192. The fixed index 12 matches the 13-entry array that
        /// BaseInit allocates, so this cannot run before BaseInit.
        /// </summary>
        private void UpdateRanges()
        {
            int k = 12;
            ranges[k] = baserng;
            for (int i = k - 1; i >= 0; i--)
                ranges[i] = ranges[i + 1] * steprng;
        }

        /// <summary>
        /// Reused by RaycastOnTerrain, which clears it on each call.
        /// </summary>
        private List<RaymarchingStruct> raymarchList;

        /// <summary>
        /// Deactivating the GameObject also stops Update, so the state machine pauses at its
        /// current state until Activate.
        /// </summary>
        public void Activate()
        {
            this.gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// The only transition out of NotInitialized shown here. The style has to be given here
        /// before SetTree can use it.
        /// </summary>
        public void Setup(Style pStyle)
        {
            state = WorldModuleState.Initializing;
            currentStyle = pStyle;
        }

        /// <summary>
        /// Returns the current list object itself. A later calculation assigns a new list, so a
        /// caller holding this reference keeps the older set and does not see later updates.
        /// </summary>
        public List<string> GetActiveTiles()
        {
            return nodes;
        }

		/// <summary>
		/// DontDestroyOnLoad keeps this object, with its child tiles and dummies, alive across
		/// scene loads.
		/// </summary>
		public void Awake()
        {
            state = WorldModuleState.NotInitialized;
            DontDestroyOnLoad(this.gameObject);
        }

		/**
        * Update the tiles to display
        */
		public void Update()
        {
            // Advances one step per frame. Initialization spans several frames: base init, cache
            // init, GPU buffers, then isReady. After that the loop runs node calculation, request
            // and thread preparation, thread launch, waiting for data, texture creation and mesh
            // update, then returns to node calculation. The states from NodeListJustComputed to
            // TexturesReady are returned by m_Cache, so the cache decides when the loop advances.
            switch (state)
            {
                case WorldModuleState.Initializing:
                    // Starts the BaseInit coroutine. The check that it has finished happens on the
                    // next frame.
                    state = LaunchBaseInit();
                    break;
                case WorldModuleState.BaseInitLaunched:
                case WorldModuleState.WaitingForBaseInit:
                    state = WaitForBaseInit();
                    break;
                case WorldModuleState.BaseInitialized:
                    state = LaunchCacheInit();
                    break;
                case WorldModuleState.CacheInitLaunched:
                case WorldModuleState.WaitingForCacheInit:
                    state = WaitForCacheInit();
                    break;
                case WorldModuleState.CacheInitialized:
                    state = InitGPUBuffers();
                    break;
                case WorldModuleState.GPUBuffertsInitialized:
                    // isReady is raised here, once the GPU buffers exist, and this is the only
                    // place that sets it.
                    state = WorldModuleState.JustInitialized;
                    isReady = true;
                    break;
                case WorldModuleState.JustInitialized:
                case WorldModuleState.MeshDataJustUpdated:
                    // Recomputes the render set from the viewer. Both the first pass and every
                    // finished mesh update come back here.
                    state = LaunchRenderSetOfNodeCalculation();
                    break;
                case WorldModuleState.NodeListJustComputed:
                    // The cache receives the node list and returns the next state.
                    state = m_Cache.PrepareRequests(nodes);
                    break;
                case WorldModuleState.ReadyToRequest:
                    state = m_Cache.PrepareThreads();
                    break;
                case WorldModuleState.ThreadsReady:
                    // With doNoMore set, no fetch threads are launched, and the loop goes straight
                    // to building textures from whatever has been retrieved.
                    if (!doNoMore)
                        state = m_Cache.LaunchThreads(1);
                    else
                        state = WorldModuleState.RequestedDataRetrieved;
                    break;
                case WorldModuleState.ThreadsLaunched:
                case WorldModuleState.WaitingForRequestedData:
                    state = m_Cache.WaitForRequestedData();
                    break;
                case WorldModuleState.RequestedDataRetrieved:
                    // The per-frame tile budget comes from Config, truncated to int.
                    state = m_Cache.MakeTexturesFromRetrievedData((int)Config.Terrain.maxTileNbrToLoadPerFrame);
                    break;
                case WorldModuleState.TexturesReady:
                    // Texture arrays, zone buffers and tile objects are updated in this order
                    // within one frame. The final assignment sets the next state to
                    // MeshDataJustUpdated whatever the calls return.
                    m_Cache.UpdateTextureArray();
                    state = SetGPUBuffers();
                    state = UpdateMeshData();
                    state = WorldModuleState.MeshDataJustUpdated;
                    break;

                default:
                    break;
            }

            // Checked every frame, whatever the state.
            if (Input.GetKeyUp(KeyCode.T))
                debugMode = !debugMode;

            // adjusting view distance
            if (debugMode)
            {
                if (Input.GetKeyUp(KeyCode.PageUp))
                {
                    // PageUp adds 1 up to 4, PageDown subtracts 1 down to 1, and the ranges are
                    // rebuilt immediately. For example, baserng 3 gives ranges[12]=3 and
                    // ranges[0]=12288.
                    baserng = Mathf.Min(baserng + 1.0f, 4.0f);
                    UpdateRanges();
                }
                else if (Input.GetKeyUp(KeyCode.PageDown))
                {
                    baserng = Mathf.Max(baserng - 1.0f, 1.0f);
                    UpdateRanges();
                }
            }

        }
        /// <summary>
        /// Public switch that the ThreadsReady state reads.
        /// </summary>
        public bool doNoMore = false;

        private IEnumerator BaseInit()
        {
            // All of BaseInit's work runs before its single yield. StartCoroutine executes up to
            // that yield immediately, so isQtReady is already true when WaitForBaseInit runs on
            // the next frame.
            propBlock = new MaterialPropertyBlock();

            raymarchList = new List<RaymarchingStruct>();

            // Loads noData.png from StreamingAssets. If that fails, the field stays null and
            // SetNoDataTile can supply a texture later.
            m_NoDataTex = TexturesUtils.TextureFromFile(Path.Combine(Application.streamingAssetsPath, "noData.png"), FilterMode.Trilinear, TextureWrapMode.Clamp);
            if (null != m_NoDataTex)
            {
                m_NoDataTex.wrapMode = TextureWrapMode.Repeat;
            }

            // The three dummies are parented to this object, so they persist together with it.
            selectionEntryDummy = new GameObject("SelectionEntryDummy").transform;
            selectionEntryDummy.SetParent(this.transform);

            selectionExitDummy = new GameObject("SelectionExitDummy").transform;
            selectionExitDummy.SetParent(this.transform);

            raymarchedCollision = new GameObject("RaymarchedCollision").transform;
            raymarchedCollision.SetParent(this.transform);

            // The two-plane patch is used when a forest or data file path is configured, and the
            // single-plane patch otherwise.
            if (Config.Terrain.forestFilePath.Length != 0 || Config.Terrain.dataFilePath.Length != 0)
            {
                patch = Resources.Load<GameObject>("patch64_10b_2planes");
            }
            else
            {
                patch = Resources.Load<GameObject>("patch64_10b");
            }

            // Scale has to be set here, before SetLimits runs during cache init, because Offset
            // and the _Limits conversion both divide or multiply by it.
            Scale = 1 / 128.0f;
            nodeset = new HashSet<string>();
            nodes = new List<string>();

            tiles = new List<GameObject>(512);

            // definition the QuadTree with the entire terrain boundaries
            Bounds surface = new Bounds(Vector3.zero, new Vector3(5000, 1, 5000));
            // The root spans x and z from -2500 to 2500. lodNb is passed to the quadtree and also
            // sizes ranges.
            int lodNb = 12;
            Qt = new QuadTree(surface, lodNb, 1000);

            // One range per level, 0 to 12.
            ranges = new float[lodNb + 1];

            // A Config value of 0 means unset and selects 2. Other values are clamped to 1..4, so
            // 0.5 becomes 1 and 10 becomes 4.
            if (Config.Terrain.rangeForFinestLOD == 0)
                baserng = 2.0f;
            else
                baserng = Mathf.Clamp(Config.Terrain.rangeForFinestLOD, 1f, 4f);
            UpdateRanges();

            nodeUpdtListeners = new List<INodeUpdateListener>();

            // Last step before the yield. WaitForBaseInit checks only this flag.
            isQtReady = true;

            yield return null;
        }

        WorldModuleState LaunchBaseInit()
        {
            StartCoroutine(BaseInit());
            return WorldModuleState.BaseInitLaunched;
        }

        public WorldModuleState WaitForBaseInit()
        {
            // Both BaseInitLaunched and WaitingForBaseInit are routed here.
            if (!isQtReady)
                return WorldModuleState.WaitingForBaseInit;

            return WorldModuleState.BaseInitialized;
        }

        private void SetupForestConfig()
        {
            // Reads the forest config file again on each call. Its tiling/offset vector and
            // tessellation are pushed to each material whose shader exposes the property. Both
            // materials are dereferenced directly, so they must exist.
            var forestConfig = ReadForestConfig();
            if (m_SummerMat.HasProperty("_TillingOffsetData"))
            {
                m_SummerMat.SetVector("_TillingOffsetData", forestConfig.m_ScaleOffset);
            }
            if (m_WinterMat.HasProperty("_TillingOffsetData"))
            {
                m_WinterMat.SetVector("_TillingOffsetData", forestConfig.m_ScaleOffset);
            }

            if (m_SummerMat.HasProperty("_Tess"))
            {
                m_SummerMat.SetFloat("_Tess", forestConfig.m_Tess);
            }

            if (m_WinterMat.HasProperty("_Tess"))
            {
                m_WinterMat.SetFloat("_Tess", forestConfig.m_Tess);
            }
        }

        private void SetupWaterConfig()
        {
            // Reads the water config file again on each call. Tiling, the three wave centres, wave
            // suppression, depth, colour and the optional depth colour map go to each material
            // that exposes them. It also writes _TillingOffsetData, so when it runs after
            // SetupForestConfig the water values replace the forest ones.
            var waterConfig = ReadWaterConfig();

            if (m_SummerMat.HasProperty("_TillingOffsetData"))
            {
                m_SummerMat.SetVector("_TillingOffsetData", waterConfig.m_ScaleOffset);
            }
            if (m_WinterMat.HasProperty("_TillingOffsetData"))
            {
                m_WinterMat.SetVector("_TillingOffsetData", waterConfig.m_ScaleOffset);
            }

            // Each wave centre is sent as two separate floats, one for x and one for y.
            if (m_SummerMat.HasProperty("_WaveCenterAX"))
            {
                m_SummerMat.SetFloat("_WaveCenterAX", waterConfig.m_WaveCenterA.x);
            }
            if (m_WinterMat.HasProperty("_WaveCenterAX"))
            {
                m_WinterMat.SetFloat("_WaveCenterAX", waterConfig.m_WaveCenterA.x);
            }
            if (m_SummerMat.HasProperty("_WaveCenterAY"))
            {
                m_SummerMat.SetFloat("_WaveCenterAY", waterConfig.m_WaveCenterA.y);
            }
            if (m_WinterMat.HasProperty("_WaveCenterAY"))
            {
                m_WinterMat.SetFloat("_WaveCenterAY", waterConfig.m_WaveCenterA.y);
            }

            if (m_SummerMat.HasProperty("_WaveCenterBX"))
            {
                m_SummerMat.SetFloat("_WaveCenterBX", waterConfig.m_WaveCenterB.x);
            }
            if (m_WinterMat.HasProperty("_WaveCenterBX"))
            {
                m_WinterMat.SetFloat("_WaveCenterBX", waterConfig.m_WaveCenterB.x);
            }
            if (m_SummerMat.HasProperty("_WaveCenterBY"))
            {
                m_SummerMat.SetFloat("_WaveCenterBY", waterConfig.m_WaveCenterB.y);
            }
            if (m_WinterMat.HasProperty("_WaveCenterBY"))
            {
                m_WinterMat.SetFloat("_WaveCenterBY", waterConfig.m_WaveCenterB.y);
            }
            if (m_SummerMat.HasProperty("_WaveCenterCX"))
            {
                m_SummerMat.SetFloat("_WaveCenterCX", waterConfig.m_WaveCenterC.x);
            }
            if (m_WinterMat.HasProperty("_WaveCenterCX"))
            {
                m_WinterMat.SetFloat("_WaveCenterCX", waterConfig.m_WaveCenterC.x);
            }
            if (m_SummerMat.HasProperty("_WaveCenterCY"))
            {
                m_SummerMat.SetFloat("_WaveCenterCY", waterConfig.m_WaveCenterC.y);
            }
            if (m_WinterMat.HasProperty("_WaveCenterCY"))
            {
                m_WinterMat.SetFloat("_WaveCenterCY", waterConfig.m_WaveCenterC.y);
            }

            // With _NoWave, the wave start is set to 1 and the wave length to 0.0001, and only
            // when the shader has both properties. Otherwise the shader keeps its own values.
            if (waterConfig.m_NoWave && m_SummerMat.HasProperty("_BeachWaveStart") && m_SummerMat.HasProperty("_WaveLenght"))
            {
                m_SummerMat.SetFloat("_BeachWaveStart", 1f);
                m_SummerMat.SetFloat("_WaveLenght", 0.0001f);
            }
            if (waterConfig.m_NoWave && m_WinterMat.HasProperty("_BeachWaveStart") && m_WinterMat.HasProperty("_WaveLenght"))
            {
                m_WinterMat.SetFloat("_BeachWaveStart", 1f);
                m_WinterMat.SetFloat("_WaveLenght", 0.0001f);
            }

            if (m_SummerMat.HasProperty("_Depth"))
            {
                m_SummerMat.SetFloat("_Depth", waterConfig.m_SeaDepth);
            }
            if (m_WinterMat.HasProperty("_Depth"))
            {
                m_WinterMat.SetFloat("_Depth", waterConfig.m_SeaDepth);
            }

            if (m_SummerMat.HasProperty("_horizonColor"))
            {
                m_SummerMat.SetColor("_horizonColor", waterConfig.m_SeaColor);
            }
            if (m_WinterMat.HasProperty("_horizonColor"))
            {
                m_WinterMat.SetColor("_horizonColor", waterConfig.m_SeaColor);
            }

            // Both the map and its factor are applied only when a map was loaded, so the factor
            // from the file has no effect without _SeaDepthColorMap.
            if (m_SummerMat.HasProperty("_Texture_BeauFond") && waterConfig.m_SeaDepthColorMap)
            {
                m_SummerMat.SetTexture("_Texture_BeauFond", waterConfig.m_SeaDepthColorMap);
            }
            if (m_WinterMat.HasProperty("_Texture_BeauFond") && waterConfig.m_SeaDepthColorMap)
            {
                m_WinterMat.SetTexture("_Texture_BeauFond", waterConfig.m_SeaDepthColorMap);
            }

            if (m_SummerMat.HasProperty("_Factor_BeauFond") && waterConfig.m_SeaDepthColorMap)
            {
                m_SummerMat.SetFloat("_Factor_BeauFond", waterConfig.m_SeaDepthColorMapFactor);
            }
            if (m_WinterMat.HasProperty("_Factor_BeauFond") && waterConfig.m_SeaDepthColorMap)
            {
                m_WinterMat.SetFloat("_Factor_BeauFond", waterConfig.m_SeaDepthColorMapFactor);
            }
        }

        WorldModuleState LaunchCacheInit()
        {
            // Optional GPU Cache manager
            if (null == m_Cache)
            {
                // NOTE: la liste est dans l'ordre dans lequel les textures
                // ont été mises dans la Texture Array.
                // C'est l'ordre dans lequel il faut les charger dans le constructeur.
                m_Cache = new WorldCacheManager(Config.Terrain.minmaxfilepath, Config.Terrain.mntDataPath, Config.Terrain.rgbDataPath, Config.Terrain.tagDataPath, Config.Terrain.mntNodataFilePath, Config.Terrain.rgbNodataFilePath, Config.Terrain.forestFilePath, Config.Terrain.waterFilePath, Config.Terrain.dataFilePath);
            }

            // Creates the cache once, then picks the material shaders and binds the cache's
            // textures and data maps. It also sets the world offset and terrain limits and starts
            // the cache's static data coroutine. With a 67-sample heightmap side, shader variants
            // are chosen with data first, then water, then forest, and any material still unset
            // falls back to the plain variant; materials that already exist are kept. Any other
            // side size replaces both materials with the 65-sample shaders on every call.
            TerrainBoundaries? terrainBoundaries;

            // NOTE: 67 is the mntSideSize of the DDS tera module
            if (m_Cache.mntSideSize == 67)
            {
                // seasonal shaders
                if (m_Cache.dataText)
                {
                    // materials are only created once
                    if (!m_SummerMat)
                    {
                        // Shader.Find returns null when the shader is not available. The material
                        // is then left unset, and the plain fallback below picks it up.
                        var sharedMaterialSummer = Shader.Find("Unlit/height_67x67_forest_water");
                        if (sharedMaterialSummer)
                            m_SummerMat = new Material(sharedMaterialSummer);
                    }
                    if (!m_WinterMat)
                    {
                        var sharedMaterialWinter = Shader.Find("Unlit/height_snowy_67x67_forest_water");
                        if (sharedMaterialWinter)
                            m_WinterMat = new Material(sharedMaterialWinter);
                    }
                }
                else if (m_Cache.waterText)
                {
                    // materials are only created once
                    if (!m_SummerMat)
                    {
                        var sharedMaterialSummer = Shader.Find("Unlit/height_67x67_water");
                        if (sharedMaterialSummer)
                            m_SummerMat = new Material(sharedMaterialSummer);
                    }
                    if (!m_WinterMat)
                    {
                        var sharedMaterialWinter = Shader.Find("Unlit/height_snowy_67x67_water");
                        if (sharedMaterialWinter)
                            m_WinterMat = new Material(sharedMaterialWinter);
                    }
                }
                else if (m_Cache.forestText)
                {
                    if (!m_SummerMat)
                    {
                        var sharedMaterialSummer = Shader.Find("Unlit/height_67x67_forest");
                        if (sharedMaterialSummer)
                            m_SummerMat = new Material(sharedMaterialSummer);
                    }

                    if (!m_WinterMat)
                    {
                        var sharedMaterialWinter = Shader.Find("Unlit/height_snowy_67x67_forest");
                        if (sharedMaterialWinter)
                            m_WinterMat = new Material(sharedMaterialWinter);
                    }
                }

                // seasonal shader without water nor forest
                if (!m_SummerMat)
                {
                    var sharedMaterialSummer = Shader.Find("Unlit/height_67x67");
                    if (sharedMaterialSummer)
                        m_SummerMat = new Material(sharedMaterialSummer);
                }
                if (!m_WinterMat)
                {
                    var sharedMaterialWinter = Shader.Find("Unlit/height_snowy_67x67");
                    if (sharedMaterialWinter)
                    {
                        m_WinterMat = new Material(sharedMaterialWinter);
                        // we want to have zones painted in different colors than the snow
                        // so we need the "land cover" files
                        if (!Directory.Exists(Config.Terrain.tagDataPath))
                            m_WinterMat.SetInt("_HasClassif", 0);
                        else
                            m_WinterMat.SetInt("_HasClassif", 1);
                    }
                }

                // SNOW CONFIGURATION IN THE REGISTRY
				if (m_WinterMat)
				{
					// Each value is optional. An unset value leaves the shader's own default.
					var gradientLength = Config.Terrain.GetSnowGradientLength();
					var moutainHeight = Config.Terrain.GetSnowHeightThreshold();
					var snowDarknessValue = Config.Terrain.GetSnowDarkness();

					if (gradientLength.HasValue) m_WinterMat.SetFloat("_SnowGradientLength", (float)gradientLength);
                    if (moutainHeight.HasValue) m_WinterMat.SetFloat("_SnowHeightThreshold", (float)moutainHeight);
                    if (snowDarknessValue.HasValue) m_WinterMat.SetFloat("_SnowDarkness", (float)snowDarknessValue);
				}
            }
            else
            {
                m_SummerMat = new Material(Shader.Find("Unlit/height_legacy_65x65"));
                m_WinterMat = new Material(Shader.Find("Unlit/height_snowy_65x65"));

            }

            // Applied after both branches, so the legacy materials get it as well.
            m_SummerMat.enableInstancing = false;
            m_WinterMat.enableInstancing = false;

			if (m_Cache.rgbTextureArray)
			{
				if (m_SummerMat.HasProperty("_MainTex"))
					m_SummerMat.SetTexture("_MainTex", m_Cache.rgbTextureArray);

				if (m_WinterMat.HasProperty("_MainTex"))
					m_WinterMat.SetTexture("_MainTex", m_Cache.rgbTextureArray);
			}

            // Only the winter material receives the tag texture array.
            if (m_Cache.tagTextureArray)
            {
                if (m_WinterMat.HasProperty("_TagTex"))
                    m_WinterMat.SetTexture("_TagTex", m_Cache.tagTextureArray);
            }

            if (m_Cache.heightmapTextureArray)
            {
                if (m_SummerMat.HasProperty("_HTextures"))
                    m_SummerMat.SetTexture("_HTextures", m_Cache.heightmapTextureArray);

                if (m_WinterMat.HasProperty("_HTextures"))
                    m_WinterMat.SetTexture("_HTextures", m_Cache.heightmapTextureArray);
            }

            // m_NoDataTex here is whatever BaseInit loaded from StreamingAssets or SetNoDataTile
            // set earlier.
            if (m_NoDataTex)
            {
                if (m_SummerMat.HasProperty("_NoDataTex"))
                    m_SummerMat.SetTexture("_NoDataTex", m_NoDataTex);
                if (m_WinterMat.HasProperty("_NoDataTex"))
                    m_WinterMat.SetTexture("_NoDataTex", m_NoDataTex);
            }

            if (m_Cache.forestText)
            {
                // Forest, water and data textures all go to the same _Data slot, so when several
                // exist the later block wins: data over water over forest. Each block also applies
                // its configs. With data, both configs run, water last, so the water tiling is the
                // one kept.
                if (m_SummerMat.HasProperty("_Data"))
                    m_SummerMat.SetTexture("_Data", m_Cache.forestText);
                if (m_WinterMat.HasProperty("_Data"))
                    m_WinterMat.SetTexture("_Data", m_Cache.forestText);

                // forest config
                SetupForestConfig();

            }

            if (m_Cache.waterText)
            {
                if (m_SummerMat.HasProperty("_Data"))
                    m_SummerMat.SetTexture("_Data", m_Cache.waterText);
                if (m_WinterMat.HasProperty("_Data"))
                    m_WinterMat.SetTexture("_Data", m_Cache.waterText);
                // water config
                SetupWaterConfig();

            }

            if (m_Cache.dataText)
            {
                if (m_SummerMat.HasProperty("_Data"))
                    m_SummerMat.SetTexture("_Data", m_Cache.dataText);
                if (m_WinterMat.HasProperty("_Data"))
                    m_WinterMat.SetTexture("_Data", m_Cache.dataText);
                // forest config
                SetupForestConfig();

                // water config
                SetupWaterConfig();

            }

            // set the world offset
            terrainBoundaries = ReadTerrainBoundariesData(Config.Terrain.boundariesFilePath);
            // A missing or unreadable boundaries file gives null, which switches SetLimits to the
            // Config.Terrain values.
            SetLimits(terrainBoundaries);
            // Runs as a coroutine. WaitForCacheInit polls m_Cache.isReady until it completes.
            StartCoroutine(m_Cache.BuildStaticData());
            return WorldModuleState.CacheInitLaunched;
        }

        /// <summary>
        /// Sets Offset so that the pyramid's top-left source coordinate maps to world (-2500,
        /// 2500), the root's min-x, max-z corner. It also sends the visible rectangle to both
        /// materials as _Limits. Example with Scale 1/128: worldboundsSize is (-320000, 320000), a
        /// top-left of (600000, 200000) gives Offset (-920000, 120000), and GPSToWorld then maps
        /// (600000, 200000) to x -2500, z 2500.
        /// </summary>
        public void SetLimits(TerrainBoundaries? tBounds)
        {
            if (tBounds != null)
            {
                // with StreamingA, set the real coordinates defining the center
                Vector2 topLeftCorner = new Vector2(tBounds.Value.xTopLeft, tBounds.Value.yTopLeft);
                Vector2 worldboundsSize = new Vector2(-2500, 2500) / Scale;
                this.Offset = (topLeftCorner - worldboundsSize) * -1;

                // set the limits of the terrain (for the raymarching in fragment shader)
                Vector3 minCorner = GPSToWorld(new GPSCoords(tBounds.Value.xmin, tBounds.Value.ymin));
                // Both corners go through GPSToWorld with the Offset just assigned, so Offset must
                // be set first. They are packed below as (minX, maxX, minZ, maxZ) in world units.
                Vector3 maxCorner = GPSToWorld(new GPSCoords(tBounds.Value.xmax, tBounds.Value.ymax));
                Vector4 limits = new Vector4(minCorner.x, maxCorner.x, minCorner.z, maxCorner.z);
                m_SummerMat.SetVector("_Limits", limits);
                m_WinterMat.SetVector("_Limits", limits);
            }
            else
            {
                // use the Config defined values
                Vector2 topLeftCorner = Config.Terrain.TerrainOffset;
                // Same corner mapping, with the top-left taken from Config.Terrain.TerrainOffset.
                Vector2 worldboundsSize = new Vector2(-2500, 2500) / Scale;
                this.Offset = (topLeftCorner - worldboundsSize) * -1;

                // set the limits of the terrain (for the raymarching in fragment shader)
                var limits = Config.Terrain.TerrainLimits;
                // The Config limits are sent as given, with no conversion through GPSToWorld.
                m_SummerMat.SetVector("_Limits", limits);
                m_WinterMat.SetVector("_Limits", limits);
            }
        }

        public WorldModuleState WaitForCacheInit()
        {
            // Both CacheInitLaunched and WaitingForCacheInit are routed here until the cache
            // reports ready.
            if (!m_Cache.isReady)
                return WorldModuleState.WaitingForCacheInit;

            return WorldModuleState.CacheInitialized;
        }

        WorldModuleState LaunchRenderSetOfNodeCalculation()
        {
            // Keeps a copy of the previous set, clears nodeset, and descends from root "0" at
            // level 0 using the viewer's position and forward. The new list is copied from the
            // set, so tile order follows HashSet enumeration. Listeners receive the list only when
            // the set differs from the previous one or a forced update is pending.
            if (null != Qt)
            {
                lastNodeset = new HashSet<string>(nodeset);
                nodeset.Clear();

                // sqrt(2·e²) is the half-diagonal e·√2 of a square with half-extent e. With the
                // 5000-wide root, e is 2500 and the result is about 3535.5.
                float diagLength = Mathf.Sqrt(2 * Qt.GetAABB("0").extents.x * Qt.GetAABB("0").extents.x);

                int rootLevel = 0;

                BuildRenderSetOfNode_rec_opt("0", rootLevel, diagLength, viewer.position, viewer.forward);
            }
            else
            {
                Debug.LogError("BuildRenderSetOfNode: Null QuadTree Error");
            }


            // A new list object is created on every call, so references handed out earlier keep
            // the previous node set.
            nodes = new List<string>(nodeset);

            //notification for tiles update only on tile set change
            if (!nodeset.SetEquals(lastNodeset) || forceUpdate)
            {
                forceUpdate = false;
                // SetEquals ignores order, so an identical set enumerated in another order does
                // not notify.
                for (int i = 0; i < nodeUpdtListeners.Count; i++)
                    nodeUpdtListeners[i].UpdateActiveNodes(nodes);
            }

            return WorldModuleState.NodeListJustComputed;
        }

        WorldModuleState InitGPUBuffers()
        {
            // The staging arrays match the buffers exactly: 64000 floats are 16000 elements of
            // four floats, and 32000 ints are 8000 elements of four ints. Both buffers are bound
            // to both materials. This runs once, from the CacheInitialized state.
            mSaveData = new float[64000];
            mSaveHeaders = new int[32000];
            segmentsBuffer = new ComputeBuffer(8000 * 2, 4 * 4, ComputeBufferType.Default);
            headersBuffer = new ComputeBuffer(8000, 4 * 4, ComputeBufferType.Default);

            m_WinterMat.SetBuffer("_Segments", segmentsBuffer);
            m_WinterMat.SetBuffer("_Headers", headersBuffer);

            m_SummerMat.SetBuffer("_Segments", segmentsBuffer);
            m_SummerMat.SetBuffer("_Headers", headersBuffer);

            return WorldModuleState.GPUBuffertsInitialized;
        }

        WorldModuleState SetGPUBuffers()
        {
            // NOTE: le buffer doit absolument être d'une taille fixe donc le contenu de
            // mHeadersBufferFromZoneModule et mDataBufferFromZoneModule est copié dans un buffer static beaucoup plus grand
            // puis envoyé au GPU
            if (null != mHeadersBufferFromZoneModule && null != mDataBufferFromZoneModule)
            {
                // Uploads the zone data handed over by RefreshZoneBuffer by copying it into the
                // start of the fixed staging arrays. Array.Copy throws if the incoming data exceed
                // 64000 floats or 32000 ints. The pending references are cleared after the upload,
                // so each refresh reaches the GPU once.
                System.Array.Copy(mDataBufferFromZoneModule, mSaveData, mDataBufferFromZoneModule.Length);
                System.Array.Copy(mHeadersBufferFromZoneModule, mSaveHeaders, mHeadersBufferFromZoneModule.Length);
                headersBuffer.SetData(mSaveHeaders);
                segmentsBuffer.SetData(mSaveData);

                mHeadersBufferFromZoneModule = null;
                mDataBufferFromZoneModule = null;
            }

            return WorldModuleState.GPUBuffertsJustSet;
        }

        WorldModuleState WorldModuleStateUpdateMeshData()
        {
            return WorldModuleState.MeshDataJustUpdated;
        }

        //Buff of the zoneModule
        private int[] mHeadersBufferFromZoneModule;
        /// <summary>
        /// Pending zone arrays from RefreshZoneBuffer. Both are non-null only between a refresh and
        /// the next SetGPUBuffers.
        /// </summary>
        private float[] mDataBufferFromZoneModule;

        /// <summary>
        /// Fixed-size copies that are uploaded whole, because the GPU buffers keep the size set in
        /// InitGPUBuffers.
        /// </summary>
        private int[] mSaveHeaders;
        private float[] mSaveData;

        public bool setbuffbool = false;

        /// <summary>
        /// Stores the references only. The upload happens at the next TexturesReady step, so any
        /// changes the caller makes to these arrays before then are included.
        /// </summary>
        public void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer)
        {
            mHeadersBufferFromZoneModule = pHeaderBuffer;
            mDataBufferFromZoneModule = pDataBuffer;
        }

        void SetTileAABB(GameObject tile, string nodeIdent)
        {
            // Fits the tile's BoxCollider to the node's altitude span from static data. Source
            // altitudes are converted to world units by /128, and the box is centred vertically
            // between min and max. Example: min 100 and max 740 give a centre 3.28125 units up and
            // a height of 5. The x/z size of 10 is multiplied by the tile's scale of bounds.size ×
            // 0.1, so the box covers the node's footprint. Nodes without static data or without a
            // heightmap on disk keep the collider the pooled tile already had.
            Vector3 center = Vector3.zero;
            Vector3 size = new Vector3(10, 0, 10);

            if (m_Cache.nodeStaticDataDict.ContainsKey(nodeIdent))
            {
                NodeStaticData data = m_Cache.nodeStaticDataDict[nodeIdent];
                if (data.heightmapExistsOnDisk)
                {
                    center = tile.transform.InverseTransformPoint(tile.transform.position + new Vector3(0, (data.maxAltitude / 128.0f + data.minAltitude / 128.0f) / 2.0f, 0));
                    size = new Vector3(size.x, data.maxAltitude / 128.0f - data.minAltitude / 128.0f, size.z);
                    if (size.x < 0 || size.y < 0 || size.z < 0)
                    {
                        size = Vector3.zero;
                        Debug.LogError("Error : bad minmax values for : " + nodeIdent + " (" + data.minAltitude + ", " + data.maxAltitude + "). Setting bounds to zero");
                    }
                    // A maximum of exactly -1000 adds 20 units of height, so such tiles still get
                    // a box of some thickness.
                    if (data.maxAltitude == -1000)
                        size += Vector3.up * 20;
                    tile.GetComponent<BoxCollider>().center = center;
                    tile.GetComponent<BoxCollider>().size = size;
                }
            }
        }

        WorldModuleState UpdateMeshData()
        {
            // Matches tile i to nodes[i], instantiating from patch when the pool is too short.
            // Tiles are only ever added, and any surplus is deactivated afterwards. Each tile is
            // moved to its node's centre, scaled to the node's size, renamed to the node
            // identifier and given a collider. It also receives per-renderer values (_TrueLOD,
            // zone header offset and count, texture array layer) through the shared property
            // block.
            displayedTilesNb = 0;
            int tilesIndex = 0;
            for (; tilesIndex < nodes.Count; tilesIndex++)
            {
                propBlock.Clear();

                Bounds bounds = Qt.GetAABB(nodes[tilesIndex]);
                int trueLod = Qt.GetLevel(nodes[tilesIndex]);
                if (tiles.Count <= tilesIndex)
                {
					tiles.Add(Instantiate(patch, bounds.center, Quaternion.identity));
					// Layer 8 is the layer that RaycastOnTerrain checks hits against.
					tiles[tilesIndex].layer = 8; // Terrain layer
					tiles[tilesIndex].transform.SetParent(this.transform);

                    // Only new tiles get the current season's material here. Existing tiles keep
                    // the material they already have.
                    if(isWinter)
                    {
                        tiles[tilesIndex].GetComponent<MeshRenderer>().material = m_WinterMat;
                    }
                    else
                    {
                        tiles[tilesIndex].GetComponent<MeshRenderer>().material = m_SummerMat;
                    }
				}
                
                tiles[tilesIndex].SetActive(true);
                tiles[tilesIndex].transform.position = bounds.center;
                // Scales x and z by a tenth of the node size, so a 5000-wide root gets 500 and a
                // 2500-wide child gets 250.
                tiles[tilesIndex].transform.localScale = new Vector3(bounds.size.x * 0.1f, 1.0f, bounds.size.z * 0.1f);

                propBlock.SetFloat("_TrueLOD", trueLod);

                // Raycast-based queries find the node through this name, because GetTileNameUnder
                // returns the hit collider's name.
                tiles[tilesIndex].name = nodes[tilesIndex];

                ZoneModule thezoneModule;
                // The zone module is optional. Without it, the property block carries no zone
                // header values for this tile.
                if (BaseApplication.GetModule<ZoneModule>(out thezoneModule))
                {
                    int nbOfZonesToRead = thezoneModule.GetNbOfZonesToReadInHeader(nodes[tilesIndex]);
                    int offsetOfFirstZone = thezoneModule.GetOffsetOf1stZoneInHeader(nodes[tilesIndex]);

                    propBlock.SetInt("_OffsetInHeader", offsetOfFirstZone);
                    propBlock.SetInt("_CountInHeader", nbOfZonesToRead);

                    m_WinterMat.SetBuffer("_Segments", segmentsBuffer);
                    m_WinterMat.SetBuffer("_Headers", headersBuffer);
                }

                SetTileAABB(tiles[tilesIndex], nodes[tilesIndex]);

                // Nodes the cache has not mapped use texture array layer 0.
                if (m_Cache.ident2texarrayMapper.ContainsKey(nodes[tilesIndex]))
                {
                    // this mapper has to lead to a texture array index is any loaded textures and the sea other wise
                    propBlock.SetFloat("_TexArrayIdx", m_Cache.ident2texarrayMapper[nodes[tilesIndex]]);
                }
                else
                {
                    // this mapper has to lead to a texture array index is any loaded textures and the sea other wise
                    propBlock.SetFloat("_TexArrayIdx", 0f);
                }

                displayedTilesNb++;

                // A property block sets per-renderer values without creating material instances,
                // so all tiles keep sharing m_SummerMat or m_WinterMat.
                tiles[tilesIndex].GetComponent<MeshRenderer>().SetPropertyBlock(propBlock);
            }

            // Removing unused tiled
            for (int unusedTilesIndex = tilesIndex; unusedTilesIndex < tiles.Count; unusedTilesIndex++)
            {
                // Deactivated tiles stay in the pool for reuse and no longer take part in
                // raycasts.
                tiles[unusedTilesIndex].SetActive(false);
            }

            return WorldModuleState.MeshDataJustUpdated;
        }

        float SqrCameraNodeDistance_opt(string node, Vector3 viewPos)
        {
            // Lowers the viewer by the node's maximum altitude in world units before asking the
            // quadtree for the squared distance, so height above the terrain top counts rather
            // than height above zero. Example: maxAltitude 1280 lowers the viewer by 10. A node
            // without static data uses -1000, which raises the viewer by 1000 units.
            float heightPatch = -1000f;
            if (m_Cache.nodeStaticDataDict.ContainsKey(node))
                heightPatch = m_Cache.nodeStaticDataDict[node].maxAltitude / 128.0f;
            Vector3 current = viewPos - Vector3.up * heightPatch;
            return Qt.SqrDistance(node, current);
        }

        void BuildRenderSetOfNode_rec_opt(string node, int nodeLvl, float diagLength, Vector3 viewPos, Vector3 viewForward)
        {
            // A node is drawn as it is when it is a leaf, when its centre lies more than
            // diagLength behind the viewer along the forward axis, or when the viewer is outside
            // either its own range or its children's range. Otherwise each of its four children is
            // visited with half the diagonal. Both ranges must hold, so with baserng 2 and steprng
            // 2 the root splits only within 4096 units and a level-11 node only within 2.
            // ranges[nodeLvl + 1] has to exist, so only nodes above level 12 can split.
            Bounds nodeBounds = Qt.GetAABB(node);

            float sqrDist = SqrCameraNodeDistance_opt(node, viewPos);
            // Projection of the centre offset onto the view direction. Negative values are behind
            // the viewer.
            float camNodeCenterVectorWiForwardProj =
                            Vector3.Dot(nodeBounds.center - viewPos, viewForward);
            // A node counts as behind only when its centre is more than diagLength behind, so
            // nodes whose centre is just behind the viewer are still refined.
            if (Qt.IsLeaf(node) ||
                camNodeCenterVectorWiForwardProj <= -diagLength /* is not front means that the node is behind the camera*/)
            {
                nodeset.Add(node);
                return;
            }

            float curThresh = this.ranges[nodeLvl];
            if (sqrDist <= curThresh * curThresh)
            {
                int childLvl = nodeLvl + 1;
                float childThresh = this.ranges[childLvl];
                if (sqrDist <= childThresh * childThresh)
                {
                    float childDiagLength = diagLength * 0.5f;

                    for (int i = 0; i < 4; i++)
                    {
                        BuildRenderSetOfNode_rec_opt(Qt.GetChild(node, i), childLvl, childDiagLength, viewPos, viewForward);
                    }
                }
                else
                {
                    nodeset.Add(node);
                }
            }
            else
            {
                nodeset.Add(node);
            }

        }

        public void RegisterForActiveTilesNotification(INodeUpdateListener listener)
        {
            // Listeners receive the node list from LaunchRenderSetOfNodeCalculation.
            // nodeUpdtListeners is created in BaseInit.
            nodeUpdtListeners.Add(listener);
        }

        #region Utility

        public string GetTileNameUnder(Vector3 pos)
        {
            // Casts down from 10000 units above pos against Terrain-layer colliders. The closest
            // hit's name is the node identifier set in UpdateMeshData, and an empty string means
            // nothing was hit. The colliders are the boxes from SetTileAABB, so the hit lands on a
            // box rather than on the rendered surface.
            RaycastHit hit;
            var mask = LayerMask.GetMask("Terrain");
            if (Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, mask))
                return hit.collider.name;
            return "";
        }

        public TileNameAndUV GetFinestTileNameAndUVUnder(Vector3 pos) {
            // Equals 2.44140625 exactly, the side of a 5000-unit square halved eleven times.
            const float finestLodTileSide = 10000f / 4096; //based on the fact that the terrain is 5x5km and lod goes from 0 to 12
            // Index 0 stays '0' for the root. Each pass of the loop writes one quadrant digit, at
            // indices 1 to 11.
            StringBuilder tileName = new StringBuilder("000000000000", 12);

            float x = pos.x;
            float z = pos.z;

            // init QT root values
            float xCenterSub = 0.0f; // xCenter - (currentSiblingLevelWidth / 2);
            // The centre coordinates track the centre of the current parent square, starting at
            // the root's centre, the origin.
            float zCenterSub = 0.0f; // zCenter - (currentSiblingLevelWidth / 2);
            float currentRootWidth = 5000.0f;// currentSiblingLevelWidth * 2;

            float[] uv = new float[2];

            float offsetedX=0, offsetedZ=0;
            // The side of the child chosen in each pass is this value before it is halved. The
            // loop runs 11 times, and the last pass picks a 2.44140625-wide tile because the
            // comparison is inclusive.
            float currentSiblingLevelWidth = 2500f;
            int level = 0;
            while (currentSiblingLevelWidth >= finestLodTileSide)
            {
                level++;
                currentRootWidth = currentSiblingLevelWidth;
                currentSiblingLevelWidth *= 0.5f;
                // Digits are '0' left-top, '1' left-bottom, '2' right-top and '3' right-bottom,
                // where left means x below the centre and top means z above it. A point exactly on
                // a centre line goes right in x and bottom in z.
                if (x < xCenterSub)
                {
                    // offsetedX and offsetedZ are the chosen child's min-x and min-z edges. They
                    // are taken from the parent centre before that centre moves to the child's
                    // centre.
                    offsetedX = xCenterSub - currentRootWidth;
                    if (z > zCenterSub)
                    {
                        offsetedZ = zCenterSub;
                        tileName[level] = '0';
                        zCenterSub += (currentSiblingLevelWidth);
                    }
                    else
                    {
                        offsetedZ = zCenterSub - currentRootWidth;
                        tileName[level] = '1';
                        zCenterSub -= (currentSiblingLevelWidth);
                    }
                    xCenterSub -= currentSiblingLevelWidth;
                }
                else
                {
                    offsetedX = xCenterSub;
                    if (z > zCenterSub)
                    {
                        offsetedZ = zCenterSub;
                        tileName[level] = '2';
                        zCenterSub += (currentSiblingLevelWidth);
                    }
                    else
                    {
                        offsetedZ = zCenterSub - currentRootWidth;
                        tileName[level] = '3';
                        zCenterSub -= (currentSiblingLevelWidth);
                    }
                    xCenterSub += (currentSiblingLevelWidth);
                }
                // UV is the fraction across the chosen child's side. It is overwritten on each
                // pass, so only the finest tile's UV remains. Example for pos (1000, 0, 1000):
                // pass 1 picks '2' with uv (0.4, 0.4), and pass 2 picks '1' from edges (0, 0) with
                // uv (0.8, 0.8). Positions outside the root still get edge digits, with UVs
                // outside 0..1.
                uv[0] = (x - offsetedX) / currentRootWidth;
                uv[1] = (z - offsetedZ) / currentRootWidth;
            }

            return new TileNameAndUV(tileName.ToString(), uv[0], uv[1]);
        }
        
        public string[] GetNonLODTileNameUnder(List<Vector3> pos)
        {
            // Computed arithmetically for each position with no physics, so it also works for
            // tiles that are not currently displayed.
            string[] ret = new string[pos.Count];
            for(int i = 0; i < ret.Length; i++)
            {
                ret[i] = GetFinestTileNameAndUVUnder(pos[i]).name;
            }
            return ret;
        }

        public Vector2 GetTileTexCoordsUnder(Vector3 pos)
        {
            // Returns the hit point's x and z as fractions of the collider's world-size footprint,
            // measured from its min corner. This assumes the box is centred on the tile's position
            // in x and z, as SetTileAABB leaves it. A miss returns (0, 0), the same value as a hit
            // in that corner.
            RaycastHit hit;
            var mask = LayerMask.GetMask("Terrain");
            if (Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, mask))
            {
                Transform t = hit.transform;
                Vector3 objSize = hit.collider.gameObject.GetComponent<BoxCollider>().size;
                objSize = new Vector3(objSize.x * t.localScale.x,
                    objSize.y * t.localScale.y, objSize.z * t.localScale.z);
                Vector3 offsetedPointCoord = hit.point - t.position + (objSize * 0.5f);
                return new Vector2(offsetedPointCoord.x / objSize.x, offsetedPointCoord.z / objSize.z);
            }
            return Vector2.zero;
        }

        public RaycastHit GetRaycastHitFromTileUnder(Vector3 pos)
        {
            RaycastHit hit;
            var mask = LayerMask.GetMask("Terrain");
            // On a miss the returned hit is the default, with a null collider.
            Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, mask);
            return hit;
        }

        // returns altitude relatively to ground at given 3D position (in Unity world unit)
        public float[] GetAltitudeFromGround_deprec(Vector3[] pos)
        {
            // Calls the raycast-based single-position overload for each point, so the results
            // depend on which tiles are displayed and at what LOD.
            float[] ret = new float[pos.Length];
            for (int i = 0; i < pos.Length; i++)
            {
                ret[i] = GetAltitudeFromGround(pos[i]);
            }
            return ret;
        }
        public float[] GetAltitudeFromGround(Vector3[] pos)
        {
            // Uses VerticalProjectPositionsOnTerrain, which reads finest-tile heightmaps from
            // disk, so the result does not depend on the displayed tiles. Points with no data are
            // measured from a ground height of 0.
            float[] ret = new float[pos.Length];
            var groundPositions = VerticalProjectPositionsOnTerrain(pos);
            for (int i = 0; i < pos.Length; i++)
            {
                ret[i] = pos[i].y - groundPositions[i].y;
            }
            return ret;
        }

        public float GetAltitudeFromGround(Vector3 pos)
        {
            // Samples the streamed elevation of the displayed tile under pos, found by raycast,
            // which may be a coarse LOD. In the 67 format the grid has a one-sample border: row
            // (int)(64 - v·64 + 1) and column (int)(u·64 + 1), so v 1 maps to row 1 and v 0 to row
            // 65. A raw 16-bit value r decodes as (r/6 - 1000)/128, so r 12000 gives 7.8125. The
            // 65 format has no border and decodes as (r - 1000)/128. Without data, the ground
            // counts as 0.
            Vector2 uvCoords = GetTileTexCoordsUnder(pos);
            string tileNodeIdent = GetTileNameUnder(pos);
            float altitude = 0;
            if (m_Cache.nodeStaticDataDict.ContainsKey(tileNodeIdent) && m_Cache.nodeStreamedElevationDataDict.ContainsKey(tileNodeIdent))
            {
                // Getting the elevation texture and infering altitude
                byte[] elevationTexture = m_Cache.nodeStreamedElevationDataDict[tileNodeIdent];
                if (m_Cache.mntSideSize == 67)
                {
                    int index = ((int)(64 - uvCoords.y * 64 + 1) * 67 + (int)(uvCoords.x * 64 + 1));
                    altitude = (BitConverter.ToUInt16(elevationTexture, index * 2) / 6f - 1000f) / 128.0f;
                }
                else
                {
                    int index = (int)(64 - uvCoords.y * 64) * 65 + (int)(uvCoords.x * 64);
                    altitude = (BitConverter.ToUInt16(elevationTexture, index * 2) - 1000) / 128.0f;
                }
                return pos.y - altitude;
            }
            else
            {
                return pos.y;
            }
        }

        public float[] GetTerrainAltitudeUnder(Vector3[] pos)
        {
            // Returns the projected ground height divided by the application coordinate system's
            // Scale, turning world units into source units. The single-position overload returns
            // world units instead.
            float[] ret = new float[pos.Length];
            var groundPositions = VerticalProjectPositionsOnTerrain(pos);
            for (int i = 0; i < pos.Length; i++)
            {
                ret[i] = groundPositions[i].y / BaseApplication.GetInstance().CoordSystem.Scale;
            }
            return ret;
        }

        public float GetTerrainAltitudeUnder(Vector3 pos)
        {
            // Same lookup as GetAltitudeFromGround, but it returns the ground height itself in
            // world units, clamped at 0. It returns 0 when no data exists.
            Vector2 uvCoords = GetTileTexCoordsUnder(pos);
            string tileNodeIdent = GetTileNameUnder(pos);
            float altitude = 0;
            if (m_Cache.nodeStaticDataDict.ContainsKey(tileNodeIdent) && m_Cache.nodeStreamedElevationDataDict.ContainsKey(tileNodeIdent))
            {
                // Getting the elevation texture and infering altitude
                byte[] elevationTexture = m_Cache.nodeStreamedElevationDataDict[tileNodeIdent];
                if (m_Cache.mntSideSize == 67)
                {
                    int index = ((int)(64 - uvCoords.y * 64 + 1) * 67 + (int)(uvCoords.x * 64 + 1));
                    altitude = (BitConverter.ToUInt16(elevationTexture, index * 2) / 6f - 1000f) / 128.0f;
                }
                else
                {
                    int index = (int)(64 - uvCoords.y * 64) * 65 + (int)(uvCoords.x * 64);
                    altitude = (BitConverter.ToUInt16(elevationTexture, index * 2) - 1000) / 128.0f;
                }

                if(altitude < 0)
                {
                    altitude = 0;
                }
            }

            return altitude;
        }

        public int GetTerrainMaxAltitudeUnder(Vector3 pos)
        {
            // Returns source units straight from the static data, with no /128, and -1000 when the
            // tile under pos is unknown.
            string tileNodeIdent = GetTileNameUnder(pos);
            int altitude = -1000;
            if (m_Cache.nodeStaticDataDict.ContainsKey(tileNodeIdent))
            {
                altitude = m_Cache.nodeStaticDataDict[tileNodeIdent].maxAltitude;
            }
            return altitude;
        }

        public Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos)
        {
            // For each point, finds the finest tile arithmetically, reads that tile's heightmap
            // file the first time the tile appears in this call, and decodes the sample as
            // GetAltitudeFromGround does. The local dictionary caches files only for the duration
            // of one call. Heights below 0 are clamped to 0, tiles without static data or a
            // heightmap give 0, and x and z are kept.
            Dictionary<string, byte[]> nodeStaticElevDataArray = new Dictionary<string, byte[]>();
            Vector3[] ret = new Vector3[pos.Length];

            for (int i = 0; i < pos.Length; i++)
            {
                TileNameAndUV nameAndUV = GetFinestTileNameAndUVUnder(pos[i]);
                string tileNodeIdent = nameAndUV.name;

                int index;
                // The index uses the UV within the finest tile, not within a displayed LOD tile.
                if (m_Cache.mntSideSize == 67)
                {
                    index = ((int)(64 - nameAndUV.uv[1] * 64 + 1) * 67 + (int)(nameAndUV.uv[0] * 64 + 1));
                }
                else
                {
                    index = (int)(64 - nameAndUV.uv[1] * 64) * 65 + (int)(nameAndUV.uv[0] * 64);
                }

                if (nodeStaticElevDataArray.ContainsKey(tileNodeIdent))
                {
                    // Getting the elevation texture and infering altitude
                    if (m_Cache.mntSideSize == 67)
                        ret[i] = new Vector3(pos[i].x, (BitConverter.ToUInt16(nodeStaticElevDataArray[tileNodeIdent], index * 2) / 6f - 1000f) / 128.0f, pos[i].z);
                    else 
                        ret[i] = new Vector3(pos[i].x, (BitConverter.ToUInt16(nodeStaticElevDataArray[tileNodeIdent], index * 2) - 1000) / 128.0f, pos[i].z);
                    if (ret[i].y < 0) ret[i] = new Vector3(ret[i].x, 0, ret[i].z);
                }
                else if (m_Cache.nodeStaticDataDict.ContainsKey(tileNodeIdent) && m_Cache.nodeStaticDataDict[tileNodeIdent].heightmapExistsOnDisk)
                {
                    string fullElevPath = m_Cache.nodeStaticDataDict[tileNodeIdent].hPath;
                    nodeStaticElevDataArray.Add(tileNodeIdent, File.ReadAllBytes(fullElevPath));
                    // Getting the elevation texture and infering altitude

                    if (m_Cache.mntSideSize == 67)
                        ret[i] = new Vector3(pos[i].x, (BitConverter.ToUInt16(nodeStaticElevDataArray[tileNodeIdent], index * 2) / 6f - 1000f) / 128.0f, pos[i].z);
                    else
                        ret[i] = new Vector3(pos[i].x, (BitConverter.ToUInt16(nodeStaticElevDataArray[tileNodeIdent], index * 2) - 1000) / 128.0f, pos[i].z);

                    if (ret[i].y < 0)
                        ret[i] = new Vector3(ret[i].x, 0, ret[i].z);
                }
                else
                {
                    // no data available here
                    ret[i] = new Vector3(pos[i].x, 0, pos[i].z);
                }
            }

            return ret;
        }

        public Vector3 VerticalProjectPositionsOnTerrain(Vector3 pos)
        {
            // Reads the heightmap file on every call, with no caching. Otherwise it follows the
            // same rules as the array overload.
            TileNameAndUV nameAndUV = GetFinestTileNameAndUVUnder(pos);
            string tileNodeIdent = nameAndUV.name;

            int index;
            if (m_Cache.mntSideSize == 67)
            {
                index = ((int)(64 - nameAndUV.uv[1] * 64 + 1) * 67 + (int)(nameAndUV.uv[0] * 64 + 1));
            }
            else
            {
                index = (int)(64 - nameAndUV.uv[1] * 64) * 65 + (int)(nameAndUV.uv[0] * 64);
            }

            if (m_Cache.nodeStaticDataDict.ContainsKey(tileNodeIdent) && m_Cache.nodeStaticDataDict[tileNodeIdent].heightmapExistsOnDisk)
            {
                string fullElevPath = m_Cache.nodeStaticDataDict[tileNodeIdent].hPath;
                Vector3 ret;

                // Getting the elevation texture and infering altitude
                if (m_Cache.mntSideSize == 67)
                    ret = new Vector3(pos.x, (BitConverter.ToUInt16(File.ReadAllBytes(fullElevPath), index * 2) / 6f - 1000f) / 128.0f, pos.z);
                else 
                    ret = new Vector3(pos.x, (BitConverter.ToUInt16(File.ReadAllBytes(fullElevPath), index * 2) - 1000) / 128.0f, pos.z);

                if (ret.y < 0)
                    ret = new Vector3(ret.x, 0, ret.z);
                return ret;
            }
            else
            {
                // no data available here
                return new Vector3(pos.x, 0, pos.z);
            }
        }


        public Vector2 GetOffset()
        {
            return Offset;
        }

        public float GetScale()
        {
            return Scale;
        }

        public Vector3 GPSToWorld(GPSCoords gpsCoords)
        {
            // Computes x = (longitude + Offset.x)·Scale, y = altitude·Scale and z = (latitude +
            // Offset.y)·Scale. Example with Offset (-920000, 120000) and Scale 1/128: longitude
            // 600128 and latitude 199872 give x -2499 and z 2499.
            Vector3 pos = Vector3.zero;
            pos.x = (float)(gpsCoords.longitude + Offset.x);
            pos.y = (float)(gpsCoords.altitude);
            pos.z = (float)(gpsCoords.latitude + Offset.y);
            // Multiplying the whole vector scales the altitude as well.
            return pos * Scale;

        }

        public Vector3[] GPSToWorld(GPSCoords[] gpsCoordsArray)
        {
            Vector3[] positions = new Vector3[gpsCoordsArray.Length];
            for (int i = 0; i < gpsCoordsArray.Length; i++)
            {
                positions[i] = this.GPSToWorld(gpsCoordsArray[i]);
            }
            return positions;
        }

        public GPSCoords WorldToGPS(Vector3 worldPosition)
        {
            // Inverse of GPSToWorld: divides by Scale, then subtracts Offset from x and z.
            // Altitude is only divided.
            return new GPSCoords(
               (float)(worldPosition.x / Scale - Offset.x),
               (float)(worldPosition.y / Scale),
               (float)(worldPosition.z / Scale - Offset.y));
        }

        public GPSCoords[] WorldToGPS(Vector3[] worldPositions)
        {
            GPSCoords[] gpsCoordsArray = new GPSCoords[worldPositions.Length];
            for (int i = 0; i < worldPositions.Length; i++)
            {
                gpsCoordsArray[i] = WorldToGPS(worldPositions[i]);
            }
            return gpsCoordsArray;
        }
        #endregion

        #region Weather

        /**
         * Sets the current displayed terrain mode map
         * @param pIndex The terrain mode map index to be displayed
         */
        public void SetMode(int pIndex)
        {
            // 0 shows the terrain, 1 hides it, and 2 and 3 switch season. Other values do nothing.
            switch (pIndex)
            {
                case 0: Activate(); break;
                case 1: Deactivate(); break;
                case 2: SetSummerMode(); break;
                case 3: SetWinterMode(); break;
            }
        }

        /**
         * Switch to winter mode
         */
        public void SetWinterMode()
        {
            // Does nothing when already in winter. Otherwise it assigns the winter material to
            // every pooled tile, inactive ones included.
            if (!isWinter)
            {
                for (int i = 0; i < tiles.Count; i++)
                {
                    tiles[i].GetComponent<MeshRenderer>().material = m_WinterMat;
                }
                isWinter = true;
                Debug.Log("winter is coming");
            }
        }

        /**
         * Switch to summer mode
         */
        public void SetSummerMode()
        {
            // Reassigns the summer material on every call, without the early exit that
            // SetWinterMode has.
            isWinter = false;
            for (int i = 0; i < tiles.Count; i++)
            {
                tiles[i].GetComponent<MeshRenderer>().material = m_SummerMat;
            }
        }

        public List<GameObject> GetTiles()
        {
            // Returns the live pool, including deactivated tiles beyond the current node count.
            return tiles;
        }

        public RaymarchingResultStruct RaymarchTiles(List<RaymarchingStruct> tilesToRaymarch, float epsilon, int stepNumber)
        {
            // Walks each entry-to-exit segment in list order, sampling stepNumber points from its
            // start. The first sample whose height above ground is below epsilon ends the search,
            // and the point half a step back is returned. The exit point itself is never sampled.
            // If nothing is hit, the last segment's end and tile are returned, and an empty list
            // gives the default struct with a null tile. Example: an 8-unit segment with 40 steps
            // has a step of 0.2, so a hit at step 10 returns a point 1.9 units from the start.
            for (int i = 0; i < tilesToRaymarch.Count; i++)
            {
                RaymarchingStruct tileToRaymarch = tilesToRaymarch[i];
                Vector3 start = tileToRaymarch.start;
                Vector3 end = tileToRaymarch.end;

                Vector3 head = end - start;
                Vector3 direction = head.normalized;
                float stepSize = head.magnitude / stepNumber;

                // The start is tested first, and step 0 samples the same point again.
                if (GetAltitudeFromGround(start) < epsilon)
                {
                    return new RaymarchingResultStruct(tilesToRaymarch[i].tileGameObject, start);
                }

                Vector3 currentPoint;
                for (int step = 0; step < stepNumber; step++)
                {
                    currentPoint = start + (direction * step * stepSize);
                    // Each sample casts a ray inside GetAltitudeFromGround, so one segment costs
                    // up to stepNumber+1 raycasts.
                    if (GetAltitudeFromGround(currentPoint) < epsilon)
                    {
                        return new RaymarchingResultStruct(tilesToRaymarch[i].tileGameObject, currentPoint + (direction * stepSize * -0.5f));
                    }
                }
            }

            if (tilesToRaymarch.Count > 0)
            {
                return new RaymarchingResultStruct(tilesToRaymarch[tilesToRaymarch.Count - 1].tileGameObject, tilesToRaymarch[tilesToRaymarch.Count - 1].end);
            }

            return default(RaymarchingResultStruct);
        }

        void OnApplicationQuit()
        {
            // Releases the GPU memory of the two compute buffers created in InitGPUBuffers.
            segmentsBuffer.Release();
            headersBuffer.Release();
        }

        public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint)
        {
            GameObject tmp;
            // Calls the full overload and discards its tile result.
            return RaycastOnTerrain(ray, out collisionPoint, out tmp);
        }

        public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint, out GameObject tile)
        {
            // Casts the ray up to 10000 units against Terrain-layer colliders, ignoring triggers,
            // and sorts the hits by distance. For each hit tile, a reverse cast from the ray's far
            // end finds that tile's exit point, matched by name, and the pair becomes a segment.
            // RaymarchTiles then tests the segments against elevation data with epsilon 0 and 40
            // steps. It returns true whenever at least one segment exists, even if no sample fell
            // under the ground, and the point is then the last segment's exit.
            var mask = LayerMask.GetMask("Terrain");
            RaycastHit[] hits = Physics.RaycastAll(ray, 10000, mask, QueryTriggerInteraction.Ignore);
            //Sorting hits based on their distance
            Array.Sort(hits, CompareHits);
            raymarchList.Clear();

            for (int index = 0; index < hits.Length; index++)
            {
                if (hits[index].transform.gameObject.layer == 8)//This is a hardcoded number, Terrain Layer
                {
                    if (selectionEntryDummy != null)
                    {
                        // Each hit overwrites this position, so after the loop the entry dummy
                        // sits on the farthest hit.
                        selectionEntryDummy.position = hits[index].point;
                    }
                    if (selectionExitDummy != null)
                    {
                        // Starting 10000 units along the ray and casting back hits each box from
                        // its far side, which gives exit points. Tile names are node identifiers
                        // and are unique among active tiles, so the name test pairs the entry and
                        // exit of the same tile.
                        Vector3 fakeStart = ray.GetPoint(10000);
                        Vector3 fakeDirection = ray.direction * -1;
                        RaycastHit[] reverseHits = Physics.RaycastAll(new Ray(fakeStart, fakeDirection),
                            10000, mask, QueryTriggerInteraction.Ignore);

                        if (reverseHits.Length != 0)
                        {
                            for (int reverseHitsIdx = 0; reverseHitsIdx < reverseHits.Length; reverseHitsIdx++)
                            {
                                if (reverseHits[reverseHitsIdx].transform.gameObject.name == hits[index].transform.gameObject.name)
                                {
                                    selectionExitDummy.position = reverseHits[reverseHitsIdx].point;
                                    raymarchList.Add(new RaymarchingStruct(hits[index].transform.gameObject//The go
                                        , hits[index].point, reverseHits[reverseHitsIdx].point));
                                }
                            }
                        }
                    }
                }
            }
            // Epsilon 0 accepts a sample only when it lies strictly below the ground height, with
            // 40 steps per segment.
            RaymarchingResultStruct raymarchedResult = RaymarchTiles(raymarchList, 0, 40);
            collisionPoint = Vector3.zero;
            tile = null;

            if (raymarchedResult.tileGameObject != null)
            {
                raymarchedCollision.position = raymarchedResult.point;
              
                collisionPoint = raymarchedResult.point;
                tile = raymarchedResult.tileGameObject;
                return true;
            }

            return false;
        }

        public int CompareHits(RaycastHit x, RaycastHit y)
        {
            // Sorts by ascending distance, so the nearest hit comes first.
            return x.distance.CompareTo(y.distance);
        }

        #endregion
        #region ConfigurationReader
        /// <summary>
        /// This function reads forest configuration file
        /// </summary>
        /// <returns>A populated ForestConfig struct.</returns>
        private ForestConfig ReadForestConfig()
        {
            // Starts from scale (1, 1), offset (0, 0) and tessellation 6, and overrides them from
            // key=value lines. An empty path returns the defaults, and a field that fails to parse
            // keeps its default. A missing file logs an error and pauses the editor with
            // Debug.Break; the StreamReader then throws, the catch logs it, and the defaults are
            // returned.
            ForestConfig forestConfig = new ForestConfig();
            forestConfig.m_ScaleOffset = new Vector4(1f, 1f, 0f, 0f);
            forestConfig.m_Tess = 6.0f;
            if (Config.Terrain.forestConfigPath != "")
            {
                // Path.Combine with a single argument returns that path unchanged.
                string fpath = Path.Combine(Config.Terrain.forestConfigPath);
                try
                {
                    if (File.Exists(fpath) == false)
                    {
                        Debug.LogError("No ConfigurationManager.forestConfigPath defined ! ");
                        Debug.Break();
                    }
                    using (StreamReader reader = new StreamReader(fpath))
                    {
                        // reading each line of the configuration file
                        string[] content = reader.ReadToEnd().Split('\n');
                        for (int i = 0; i < content.Length; i++)
                        {
                            string[] line = content[i].Trim().Split('=');
                            if (line.Length == 2)
                            {
                                float bufferFloat = 0;
                                // float.TryParse uses the current culture, so '.' is first
                                // replaced with the culture's decimal separator. This way "1.5"
                                // parses as 1.5 under a comma-decimal culture too.
                                string caughtValue = line[1].Trim().Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                switch (line[0].Trim())
                                {
                                    case "forest_scale_x":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            forestConfig.m_ScaleOffset.x = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_scale_x' field could not be parsed");
                                        break;
                                    case "forest_scale_y":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            forestConfig.m_ScaleOffset.y = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_scale_y' field could not be parsed");
                                        break;
                                    case "forest_offset_x":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            forestConfig.m_ScaleOffset.z = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_offset_x' field could not be parsed");
                                        break;
                                    case "forest_offset_y":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            forestConfig.m_ScaleOffset.w = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_offset_y' field could not be parsed");
                                        break;
                                    case "tesselation":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            forestConfig.m_Tess = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'tesselation' field could not be parsed");
                                        break;
                                }
                            }
                            else if (!String.IsNullOrEmpty(content[i].Trim()))
                                Debug.LogError("Syntax error in " + fpath + ": " + content[i]);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(fpath + " could not be read:");
                    Debug.LogError(e.Message);
                }
            }
            return forestConfig;
        }

        /// <summary>
        /// This function reads water configuration file
        /// </summary>
        /// <returns>A populated WaterConfig struct.</returns>
        private WaterConfig ReadWaterConfig()
        {
            // Uses the same format and error handling as ReadForestConfig. Defaults are scale
            // (1,1), offset (0,0), depth 0.97, a fixed sea colour, and no depth colour map with
            // factor 0. Fields not set here, such as the wave centres and _NoWave, start at their
            // type defaults.
            WaterConfig waterConfig = new WaterConfig();
            waterConfig.m_ScaleOffset = new Vector4(1f, 1f, 0f, 0f);
            waterConfig.m_SeaDepth = 0.97f;
            waterConfig.m_SeaColor = new Color(0.1074671f, 0.1748042f, 0.1981132f, 0.2862745f);
            waterConfig.m_SeaDepthColorMap = null;
            waterConfig.m_SeaDepthColorMapFactor = 0f;
            if (Config.Terrain.waterConfigPath != "")
            {
                string fpath = Path.Combine("" + Config.Terrain.waterConfigPath);
                try
                {
                    if (File.Exists(fpath) == false)
                    {
                        Debug.LogError("No ConfigurationManager.waterConfigPath defined ! ");
                        Debug.Break();
                    }
                    using (StreamReader reader = new StreamReader(fpath))
                    {
                        // reading each line of the configuration file
                        string[] content = reader.ReadToEnd().Split('\n');
                        for (int i = 0; i < content.Length; i++)
                        {
                            string[] line = content[i].Trim().Split('=');
                            if (line.Length == 2)
                            {
                                float bufferFloat = 0;
                                string caughtValue = line[1].Trim().Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                // The unmodified value, used for the keys that are not numbers:
                                // the colour string and the file path.
                                string selfValue = line[1].Trim();
                                switch (line[0].Trim())
                                {
                                    case "scale_x":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_ScaleOffset.x = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'scale_x' field could not be parsed");
                                        break;
                                    case "scale_y":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_ScaleOffset.y = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'scale_y' field could not be parsed");
                                        break;
                                    case "offset_x":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_ScaleOffset.z = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'offset_x' field could not be parsed");
                                        break;
                                    case "offset_y":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_ScaleOffset.w = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": 'offset_y' field could not be parsed");
                                        break;
                                    case "_WaveCenterAX":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_WaveCenterA.x = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_WaveCenterAX' field could not be parsed");
                                        break;
                                    case "_WaveCenterAY":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_WaveCenterA.y = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_WaveCenterAY' field could not be parsed");
                                        break;
                                    case "_WaveCenterBX":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_WaveCenterB.x = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_WaveCenterBX' field could not be parsed");
                                        break;
                                    case "_WaveCenterBY":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_WaveCenterB.y = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_WaveCenterBY' field could not be parsed");
                                        break;
                                    case "_WaveCenterCX":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_WaveCenterC.x = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_WaveCenterCX' field could not be parsed");
                                        break;
                                    case "_WaveCenterCY":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_WaveCenterC.y = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_WaveCenterCY' field could not be parsed");
                                        break;
                                    case "_NoWave":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_NoWave = bufferFloat > 0.5f;
                                        else
                                            Debug.LogError(fpath + ": '_NoWave' field could not be parsed");
                                        break;
                                    case "_SeaDepth":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_SeaDepth = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_SeaDepth' field could not be parsed");
                                        break;
                                    case "_SeaColor":
                                        Color tmp;
                                        // Parsed as an HTML colour string such as "#1B2C33", with
                                        // its alpha then forced to 0.2862745. A string that cannot
                                        // be parsed falls back to a fixed colour that differs from
                                        // the default one.
                                        if (ColorUtility.TryParseHtmlString(selfValue, out tmp))
                                        {
                                            waterConfig.m_SeaColor = tmp;
                                            waterConfig.m_SeaColor.a = 0.2862745f;
                                        }
                                        else
                                            waterConfig.m_SeaColor = new Color(0.09f, 0.169f, 0.239f, 0.2862745f);
                                        break;
                                    case "_SeaDepthColorMap":
                                        // The path is taken as written, so a path containing '='
                                        // splits the line into three parts and is rejected as a
                                        // syntax error.
                                        string filePath = selfValue;
                                        if (File.Exists(filePath))
                                            waterConfig.m_SeaDepthColorMap = TexturesUtils.TextureFromFile(filePath, FilterMode.Trilinear, TextureWrapMode.Clamp);
                                        else
                                            Debug.LogError(fpath + ": '" + filePath + "' le fichier n'existe pas.");
                                        break;
                                    case "_SeaDepthColorMapFactor":
                                        if (float.TryParse(caughtValue, out bufferFloat))
                                            waterConfig.m_SeaDepthColorMapFactor = bufferFloat;
                                        else
                                            Debug.LogError(fpath + ": '_SeaDepthColorMapFactor' field could not be parsed");
                                        break;
                                }
                            }
                            else if (!String.IsNullOrEmpty(content[i].Trim()))
                                Debug.LogError("Syntax error in " + fpath + ": " + content[i]);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(fpath + " could not be read:");
                    Debug.LogError(e.Message);
                }
            }
            return waterConfig;
        }

        #endregion

        public bool HasForest()
        {
            // The texture converts to bool through Unity's object check and is true when the cache
            // loaded a forest texture. m_Cache must exist, so this works only after cache init.
            return m_Cache.forestText;
        }

        void OnGUI()
        {
            // Drawn only in debug mode, anchored 320 pixels from the right edge of the screen.
            if (debugMode)
            {
                GUI.Box(new Rect(Screen.width-320, 510, 300, 50), "Terrain debug");
                GUI.Label(new Rect(Screen.width-300, 530, 200, 40), "baserng (PgUp/PgDwn)= " + baserng);
            }
        }
    }
}
