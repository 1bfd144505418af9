// Stand-in of Unity's physics part: ray casts against the BoxColliders of the active scene objects.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask lMask;
            lMask.m_Mask = intVal;
            return lMask;
        }

        // Calques intégrés d'Unity, plus le calque 8 "Terrain" du projet
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                case "Terrain": return 8;
                default: return -1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int lMask = 0;
            foreach (string lName in layerNames)
            {
                int lLayer = NameToLayer(lName);
                if (lLayer != -1)
                {
                    lMask |= 1 << lLayer;
                }
            }
            return lMask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal abstract bool Cast(Vector3 pOrigin, Vector3 pDir, out RaycastHit pHit);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Test des plans (slabs) dans l'espace local ; t reste la distance le long du rayon monde (pDir normée)
        internal override bool Cast(Vector3 pOrigin, Vector3 pDir, out RaycastHit pHit)
        {
            pHit = default(RaycastHit);
            Vector3 lO = transform.InverseTransformPoint(pOrigin);
            Vector3 lD = transform.InverseTransformPoint(pOrigin + pDir) - lO;
            float lEnter = float.NegativeInfinity;
            float lExit = float.PositiveInfinity;
            int lAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                float lHalf = Mathf.Abs(size[i]) * 0.5f;
                float lMin = center[i] - lHalf;
                float lMax = center[i] + lHalf;
                if (Mathf.Abs(lD[i]) < 1e-12f)
                {
                    if (lO[i] < lMin || lO[i] > lMax)
                    {
                        return false;
                    }
                    continue;
                }
                float lT1 = (lMin - lO[i]) / lD[i];
                float lT2 = (lMax - lO[i]) / lD[i];
                if (lT1 > lT2)
                {
                    float lTmp = lT1;
                    lT1 = lT2;
                    lT2 = lTmp;
                }
                if (lT1 > lEnter)
                {
                    lEnter = lT1;
                    lAxis = i;
                }
                lExit = Mathf.Min(lExit, lT2);
            }
            // Un rayon qui part de l'intérieur de la boîte ne la touche pas (comme Unity)
            if (lAxis < 0 || lEnter < 0f || lEnter > lExit)
            {
                return false;
            }
            Vector3 lNormal = Vector3.zero;
            lNormal[lAxis] = lD[lAxis] > 0f ? -1f : 1f;
            pHit.point = pOrigin + pDir * lEnter;
            pHit.normal = (transform.rotation * lNormal).normalized;
            pHit.distance = lEnter;
            pHit.collider = this;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// The queryTriggerInteraction argument is ignored here; in Unity it decides whether
        /// trigger colliders can be hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit);
            bool lFound = false;
            foreach (RaycastHit lHit in Cast(origin, direction, maxDistance, layerMask))
            {
                if (!lFound || lHit.distance < hitInfo.distance)
                {
                    hitInfo = lHit;
                    lFound = true;
                }
            }
            return lFound;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        /// <summary>
        /// Unlike Unity, which queries its physics world, this reads the current transforms of
        /// every object in the scene list on each call.
        /// </summary>
        private static List<RaycastHit> Cast(Vector3 pOrigin, Vector3 pDirection, float pMaxDistance, int pLayerMask)
        {
            List<RaycastHit> lHits = new List<RaycastHit>();
            Vector3 lDir = pDirection.normalized;
            foreach (GameObject lGo in EngineLoop.sScene)
            {
                if (!lGo || !lGo.activeInHierarchy || (pLayerMask & (1 << lGo.layer)) == 0)
                {
                    continue;
                }
                foreach (Collider lCol in lGo.GetComponents<Collider>())
                {
                    RaycastHit lHit;
                    if (lCol.enabled && lCol.Cast(pOrigin, lDir, out lHit) && lHit.distance <= pMaxDistance)
                    {
                        lHits.Add(lHit);
                    }
                }
            }
            return lHits;
        }
    }
}
