/*
 * Plain data types shared by the terrain code: static data for each node, the boundaries of the
 * pyramid, tile lookups and ray segments, forest and water shader settings, the states of the
 * world module, two interfaces, and the image styles that module registers. All but TileNameAndUV
 * and WorldModuleStyle are structs, so assigning one copies its fields. Reference fields such as
 * GameObject and Texture2D stay shared between copies. Apart from constructors that fill fields
 * and the fixed answers of WorldModuleStyle, the types hold no logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Terrain_AutoDDS
{
    /*
     * Données d'un noeud connues au démarrage : fichier MNT et altitudes min/max (en mètres)
     */
    public struct NodeStaticData
    {
        public string hPath;
        public bool heightmapExistsOnDisk;
        public int minAltitude;
        public int maxAltitude;
    }

    /*
     * Contenu du fichier boundaries : zone visible et coin haut-gauche de la pyramide (coordonnées réelles)
     */
    public struct TerrainBoundaries
    {
        public int xmin;
        public int xmax;
        public int ymin;
        public int ymax;
        public int xTopLeft;
        public int yTopLeft;
    }

    /*
     * Nom d'une tuile et coordonnées (u, v) d'un point dans cette tuile
     */
    public class TileNameAndUV
    {
        public string name;
        /// <summary>
        /// Holds exactly two values, u at index 0 and v at index 1. For example, new
        /// TileNameAndUV("t", 0.25f, 0.5f) gives uv = {0.25, 0.5}. Because the array is a
        /// reference, every holder of the same TileNameAndUV sees any change to it.
        /// </summary>
        public float[] uv;

        public TileNameAndUV(string pName, float pU, float pV)
        {
            name = pName;
            // Each construction allocates its own array, so two instances never share uv.
            uv = new float[] { pU, pV };
        }
    }

    /*
     * Segment d'un rayon à l'intérieur de la boîte d'une tuile
     */
    public struct RaymarchingStruct
    {
        public GameObject tileGameObject;
        public Vector3 start;
        public Vector3 end;

        public RaymarchingStruct(GameObject pTile, Vector3 pStart, Vector3 pEnd)
        {
            tileGameObject = pTile;
            start = pStart;
            end = pEnd;
        }
    }

    /// <summary>
    /// Pairs a tile with a single point, where RaymarchingStruct above holds a start and end
    /// segment inside the tile's box.
    /// </summary>
    public struct RaymarchingResultStruct
    {
        public GameObject tileGameObject;
        public Vector3 point;

        public RaymarchingResultStruct(GameObject pTile, Vector3 pPoint)
        {
            tileGameObject = pTile;
            point = pPoint;
        }
    }

    public struct ForestConfig
    {
        public Vector4 m_ScaleOffset;
        public float m_Tess;
    }

    public struct WaterConfig
    {
        public Vector4 m_ScaleOffset;
        public Vector2 m_WaveCenterA;
        public Vector2 m_WaveCenterB;
        public Vector2 m_WaveCenterC;
        public bool m_NoWave;
        public float m_SeaDepth;
        public Color m_SeaColor;
        /// <summary>
        /// Copying a WaterConfig copies this reference only, so all copies point at the same
        /// texture.
        /// </summary>
        public Texture2D m_SeaDepthColorMap;
        public float m_SeaDepthColorMapFactor;
    }

    /*
     * Étapes de la mise à jour du WorldModule (initialisation puis boucle de chargement des tuiles)
     */
    public enum WorldModuleState
    {
        /// <summary>
        /// Values are numbered implicitly from 0 in this order: NotInitialized is 0 and
        /// MeshDataJustUpdated is 18. Inserting a state shifts every later number. Any code that
        /// stores these states as integers or compares them by order depends on this sequence.
        /// </summary>
        NotInitialized,
        Initializing,
        BaseInitLaunched,
        WaitingForBaseInit,
        BaseInitialized,
        CacheInitLaunched,
        WaitingForCacheInit,
        CacheInitialized,
        GPUBuffertsInitialized,
        JustInitialized,
        NodeListJustComputed,
        ReadyToRequest,
        ThreadsReady,
        ThreadsLaunched,
        WaitingForRequestedData,
        RequestedDataRetrieved,
        TexturesReady,
        GPUBuffertsJustSet,
        MeshDataJustUpdated
    }

    /// <summary>
    /// Setup receives the Style to apply, and IsReady lets callers poll whether that setup has
    /// finished.
    /// </summary>
    public interface IWorldManager
    {
        void Setup(Style pStyle);
        bool IsReady();
    }

    /*
     * Prévenu quand l'ensemble des tuiles affichées change
     */
    public interface INodeUpdateListener
    {
        void UpdateActiveNodes(List<string> pNodes);
    }

    /// <summary>
    /// Every entry declared here answers EnumerationType.Style, is linked to the class name
    /// "WorldModule", sits in MenuType.Other and applies to Template.All through the base
    /// constructor. Only the name, the InfosType and the description differ between entries.
    /// </summary>
    public class WorldModuleStyle : InfosEnum
    {
        public override EnumerationType GetEnumType() { return EnumerationType.Style; }
        public override string GetRefClassName() { return "WorldModule"; }
        public override MenuType GetMenuType() { return MenuType.Other; }
        public WorldModuleStyle(string name, InfosType type, string desc)
         : base(name, type, desc, Template.All) { }

        /// <summary>
        /// The three entries below are created on first use of the class, and each one is an image
        /// style.
        /// </summary>
        public static WorldModuleStyle NoDataTile =
            new WorldModuleStyle
            ("NoDataTile",
            InfosType.Image,
            "Texture des zones du terrain sans données");
        public static WorldModuleStyle tree_summer =
            new WorldModuleStyle
            ("tree_summer",
            InfosType.Image,
            "Texture des forêts en été");
        public static WorldModuleStyle tree_winter =
            new WorldModuleStyle
            ("tree_winter",
            InfosType.Image,
            "Texture des forêts en hiver");
    }
}
