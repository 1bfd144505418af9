// Stand-in of the Unity engine: Transform (parent chain of TRS) and RectTransform (Unity's layout arithmetic).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();
        Vector3 mLocalPosition;

        public virtual Vector3 localPosition { get => mLocalPosition; set => mLocalPosition = value; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => mParent; set => SetParent(value); }

        public int childCount => mChildren.Count;
        public Transform GetChild(int index) => mChildren[index];
        /// <summary>
        /// The foreach walks a copy of the children taken when it starts, so children reparented or
        /// destroyed inside the loop are still all visited; Unity's own enumerator reads the live
        /// child list by index, so the same loop can skip children there.
        /// </summary>
        public IEnumerator GetEnumerator() => mChildren.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => mParent == null ? localPosition : mParent.TransformPoint(localPosition);
            set => localPosition = mParent == null ? value : mParent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => mParent == null ? localRotation : mParent.rotation * localRotation;
            set => localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
        }

        public Vector3 lossyScale => mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 lLocal = localRotation * Vector3.Scale(localScale, position) + localPosition;
            return mParent == null ? lLocal : mParent.TransformPoint(lLocal);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 lLocal = Quaternion.Inverse(localRotation) * ((mParent == null ? position : mParent.InverseTransformPoint(position)) - localPosition);
            return new Vector3(lLocal.x / localScale.x, lLocal.y / localScale.y, lLocal.z / localScale.z);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, mParent))
            {
                return;
            }
            Vector3 lPos = position;
            Quaternion lRot = rotation;
            Vector3 lScale = lossyScale;
            mParent?.mChildren.Remove(this);
            mParent = parent;
            parent?.mChildren.Add(this);
            if (worldPositionStays)
            {
                Vector3 lParentScale = parent == null ? Vector3.one : parent.lossyScale;
                position = lPos;
                rotation = lRot;
                localScale = new Vector3(Div(lScale.x, lParentScale.x), Div(lScale.y, lParentScale.y), Div(lScale.z, lParentScale.z));
            }
            EngineLoop.AwakeTree(gameObject);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        // Chemin de noms d'enfants directs : "a/b"
        public Transform Find(string n)
        {
            Transform lTr = this;
            foreach (string lName in n.Split('/'))
            {
                lTr = lTr.mChildren.Find(c => c.name == lName);
                if (lTr == null)
                {
                    return null;
                }
            }
            return lTr;
        }

        internal virtual void CopyFrom(Transform pSrc)
        {
            localPosition = pSrc.localPosition;
            localRotation = pSrc.localRotation;
            localScale = pSrc.localScale;
        }

        internal override void DestroyNow()
        {
            Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 mAnchored;
        float mZ;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get => mAnchored; set => mAnchored = value; }
        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(mAnchored.x, mAnchored.y, mZ); }
            set { mAnchored = value; mZ = value.z; }
        }

        // Le rect du parent ; à la racine (ou sous un Transform simple), l'écran
        Rect ParentRect => mParent is RectTransform lParent ? lParent.rect : new Rect(0f, 0f, Screen.width, Screen.height);

        // Point de référence des ancres : entre anchorMin et anchorMax selon le pivot
        Vector2 AnchorReference
        {
            get
            {
                Rect lParent = ParentRect;
                return lParent.min + Vector2.Scale(lParent.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 lPos = AnchorReference + mAnchored; return new Vector3(lPos.x, lPos.y, mZ); }
            set { mAnchored = (Vector2)value - AnchorReference; mZ = value.z; }
        }

        public Rect rect
        {
            get
            {
                Vector2 lSize = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * lSize.x, -pivot.y * lSize.y, lSize.x, lSize.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return mAnchored - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 lDelta = value - offsetMin;
                sizeDelta -= lDelta;
                mAnchored += Vector2.Scale(lDelta, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return mAnchored + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 lDelta = value - offsetMax;
                sizeDelta += lDelta;
                mAnchored += Vector2.Scale(lDelta, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 lSize = sizeDelta;
            lSize[i] = size - ParentRect.size[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = lSize;
        }

        internal override void CopyFrom(Transform pSrc)
        {
            RectTransform lSrc = (RectTransform)pSrc;
            anchorMin = lSrc.anchorMin;
            anchorMax = lSrc.anchorMax;
            pivot = lSrc.pivot;
            sizeDelta = lSrc.sizeDelta;
            anchoredPosition3D = lSrc.anchoredPosition3D;
            localRotation = lSrc.localRotation;
            localScale = lSrc.localScale;
        }
    }
}
