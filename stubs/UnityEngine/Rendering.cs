// Stand-in of Unity's rendering part: textures, shaders, materials and cameras as data holders; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        BC7 = 25
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit,
        Forward,
        DeferredLighting,
        DeferredShading
    }

    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Structured = 16
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] mRaw;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The textureFormat and mipChain arguments are ignored; Unity keeps them and allocates
        /// pixel memory, while here the texture holds only its size.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Ne lit que la taille de l'image (bloc IHDR d'un PNG) ; autre format : false
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        public void LoadRawTextureData(byte[] data)
        {
            mRaw = data;
        }

        public byte[] GetRawTextureData()
        {
            return mRaw;
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Texture2DArray : Texture
    {
        private readonly Dictionary<int, Array> mElements = new Dictionary<int, Array>();

        public int depth { get; private set; }

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        // Garde une copie des données par élément et niveau de mip
        public void SetPixelData<T>(T[] data, int mipLevel, int element, int sourceDataStartIndex = 0)
        {
            T[] lCopy = new T[data.Length - sourceDataStartIndex];
            Array.Copy(data, sourceDataStartIndex, lCopy, 0, lCopy.Length);
            mElements[element * 32 + mipLevel] = lCopy;
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            height = width;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public sealed class Shader : Object
    {
        // Aucun shader à compiler ici : tout nom de shader "existe"
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        // Sac de propriétés qui accepte toute propriété : HasProperty est toujours vrai
        private readonly Dictionary<string, object> mProps;

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            mProps = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            mProps = new Dictionary<string, object>(source.mProps);
        }

        /// <summary>
        /// Unity answers from the shader's property list; here there is no shader data, so any name
        /// passes.
        /// </summary>
        public bool HasProperty(string name) => true;
        public void SetTexture(string name, Texture value) => mProps[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(mProps, name);
        public void SetFloat(string name, float value) => mProps[name] = value;
        public float GetFloat(string name) => Get<float>(mProps, name);
        public void SetInt(string name, int value) => mProps[name] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => mProps[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(mProps, name);
        public void SetColor(string name, Color value) => mProps[name] = value;
        public Color GetColor(string name) => Get<Color>(mProps, name);
        public void SetBuffer(string name, ComputeBuffer value) => mProps[name] = value;

        internal static T Get<T>(Dictionary<string, object> pProps, string pName)
        {
            object lValue;
            return pProps.TryGetValue(pName, out lValue) && lValue is T ? (T)lValue : default(T);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> mProps = new Dictionary<string, object>();

        public void Clear() => mProps.Clear();
        public void SetFloat(string name, float value) => mProps[name] = value;
        public float GetFloat(string name) => Material.Get<float>(mProps, name);
        public void SetInt(string name, int value) => mProps[name] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => mProps[name] = value;
    }

    public class Renderer : Component
    {
        private Dictionary<string, object> mBlock = new Dictionary<string, object>();

        public bool enabled { get; set; } = true;
        // Pas d'instance de matériau par renderer : material et sharedMaterial désignent le même
        public Material material { get; set; }

        public Material sharedMaterial
        {
            get { return material; }
            set { material = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            mBlock = new Dictionary<string, object>(properties.mProps);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.mProps = new Dictionary<string, object>(mBlock);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public bool usePhysicalProperties { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float depth { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public int cullingMask { get; set; } = -1;

        // Première caméra active de la scène
        public static Camera main
        {
            // Unity picks only cameras tagged MainCamera; this stub has no tag check and returns
            // the first active, enabled camera in scene-list order.
            get
            {
                foreach (GameObject lGo in EngineLoop.sScene)
                {
                    Camera lCam = lGo ? lGo.GetComponent<Camera>() : null;
                    if (lCam && lCam.isActiveAndEnabled)
                    {
                        return lCam;
                    }
                }
                return null;
            }
        }

        // Réglages, position, rotation et calque de l'autre caméra
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            usePhysicalProperties = other.usePhysicalProperties;
            rect = other.rect;
            depth = other.depth;
            renderingPath = other.renderingPath;
            useOcclusionCulling = other.useOcclusionCulling;
            allowDynamicResolution = other.allowDynamicResolution;
            cullingMask = other.cullingMask;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>
        /// Unity renders the six faces into the cubemap and can return false on failure; this stub
        /// renders nothing and always returns true.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap)
        {
            return true;
        }
    }

    public sealed class ComputeBuffer
    {
        private Array mData;

        public int count { get; private set; }
        public int stride { get; private set; }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(Array data)
        {
            mData = (Array)data.Clone();
        }

        public void Release()
        {
            mData = null;
        }
    }

    public static class GUI
    {
        /// <summary>
        /// Unity draws the box or label during OnGUI; these stubs draw nothing.
        /// </summary>
        public static void Box(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text)
        {
        }
    }
}
