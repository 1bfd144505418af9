// Stand-in of the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;

        public virtual string name { get; set; }

        // Comme Unity : un objet détruit vaut null et false
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.mDestroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a ? a : null, b ? b : null);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object lO ? this == lO : o == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Clone(original, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation);
        /// <summary>
        /// In Unity this keeps the object alive when a new scene loads; this stub does nothing with
        /// the target.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // Détruit à la fin de l'image
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                EngineLoop.sDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow() => mDestroyed = true;

        // Copie active dans la scène : un prefab est reconstruit depuis son fichier, un objet de scène est recopié
        static Object Clone(Object pOriginal, Vector3? pPosition, Quaternion pRotation)
        {
            GameObject lGo = pOriginal as GameObject ?? (pOriginal as Component)?.gameObject;
            if (lGo == null)
            {
                Object lObj = (Object)pOriginal.MemberwiseClone();
                lObj.mDestroyed = false;
                return lObj;
            }
            Dictionary<Object, Object> lMap = new Dictionary<Object, Object>();
            GameObject lCopy = lGo.mSource != null ? Resources.Build(lGo.mSource, false) : Resources.Build(() => CopyTree(lGo, lMap));
            foreach (KeyValuePair<Object, Object> lPair in lMap)
            {
                if (lPair.Key is Component lSrc)
                {
                    CopyMembers(lSrc, (Component)lPair.Value, lMap);
                }
            }
            lCopy.name = lGo.name + "(Clone)";
            if (pPosition != null)
            {
                lCopy.transform.position = pPosition.Value;
                lCopy.transform.rotation = pRotation;
            }
            EngineLoop.MakeScene(lCopy);
            EngineLoop.AwakeTree(lCopy);
            return pOriginal is Component lComp ? lCopy.mComponents[lGo.mComponents.IndexOf(lComp)] : (Object)lCopy;
        }

        static GameObject CopyTree(GameObject pSrc, Dictionary<Object, Object> pMap)
        {
            GameObject lGo = new GameObject(pSrc.name) { layer = pSrc.layer, mActiveSelf = pSrc.mActiveSelf };
            pMap[pSrc] = lGo;
            foreach (Component lComp in pSrc.mComponents)
            {
                pMap[lComp] = lGo.AddComponent(lComp.GetType());
            }
            foreach (Transform lChild in pSrc.transform.mChildren)
            {
                CopyTree(lChild.gameObject, pMap).transform.SetParent(lGo.transform, false);
            }
            return lGo;
        }

        // Champs et propriétés publics des composants : valeurs, chaînes et références d'objets (remappées dans la copie)
        static void CopyMembers(Component pSrc, Component pDst, Dictionary<Object, Object> pMap)
        {
            if (pSrc is Transform lTr)
            {
                ((Transform)pDst).CopyFrom(lTr);
                return;
            }
            // Unity clones serialized fields, including private ones marked SerializeField, and
            // runs no property setters; here public settable properties are copied through their
            // setters, and private fields stay as the new component set them.
            foreach (MemberInfo lMember in pSrc.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo lProp = lMember as PropertyInfo;
                FieldInfo lField = lMember as FieldInfo;
                if (lMember.DeclaringType == typeof(Component) || !typeof(Component).IsAssignableFrom(lMember.DeclaringType)
                    || (lField == null && (lProp?.GetSetMethod() == null || lProp.GetGetMethod() == null || lProp.GetIndexParameters().Length > 0)))
                {
                    continue;
                }
                object lValue = lProp != null ? lProp.GetValue(pSrc) : lField.GetValue(pSrc);
                if (lValue is Object lRef && pMap.ContainsKey(lRef))
                {
                    lValue = pMap[lRef];
                }
                else if (lValue != null && !(lValue is Object || lValue is string || lValue.GetType().IsValueType))
                {
                    // Unity copies serialized arrays and lists into the clone; this stub skips
                    // such members, so they keep whatever the freshly added component gave them.
                    continue;
                }
                if (lProp != null)
                {
                    lProp.SetValue(pDst, lValue);
                }
                else
                {
                    lField.SetValue(pDst, lValue);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static int sBuilding;
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mIsScene;
        // Description du prefab (fichier de Resources) dont cet objet est l'asset
        internal Dictionary<string, object> mSource;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            SetTransform(new Transform());
            if (sBuilding == 0)
            {
                mIsScene = true;
                EngineLoop.sScene.Add(this);
            }
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type lType in components)
            {
                AddComponent(lType);
            }
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => mActiveSelf;
        public bool activeInHierarchy => mActiveSelf && (transform.mParent == null || transform.mParent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            mActiveSelf = value;
            EngineLoop.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(transform))
                {
                    SetTransform((Transform)Activator.CreateInstance(componentType, true));
                }
                return transform;
            }
            Component lComp = (Component)Activator.CreateInstance(componentType, true);
            lComp.gameObject = this;
            mComponents.Add(lComp);
            if (lComp is MonoBehaviour lBehaviour)
            {
                EngineLoop.Awake(lBehaviour);
            }
            return lComp;
        }

        // Un RectTransform remplace le Transform en gardant parent, enfants, rotation et échelle
        void SetTransform(Transform pNew)
        {
            Transform lOld = transform;
            pNew.gameObject = this;
            transform = pNew;
            if (lOld == null)
            {
                mComponents.Add(pNew);
                return;
            }
            mComponents[0] = pNew;
            pNew.mParent = lOld.mParent;
            pNew.mChildren = lOld.mChildren;
            pNew.localRotation = lOld.localRotation;
            pNew.localScale = lOld.localScale;
            pNew.mChildren.ForEach(c => c.mParent = pNew);
            if (pNew.mParent != null)
            {
                pNew.mParent.mChildren[pNew.mParent.mChildren.IndexOf(lOld)] = pNew;
            }
            lOld.mDestroyed = true;
        }

        // Le premier composant du type, classe ou interface (covariance comprise)
        public Component GetComponent(Type type) => mComponents.Find(c => type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => mComponents.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        internal override void DestroyNow()
        {
            Array.ForEach(mComponents.ToArray(), Component.Kill);
            foreach (Transform lChild in transform.mChildren.ToArray())
            {
                lChild.gameObject.DestroyNow();
            }
            mDestroyed = true;
            transform.mParent?.mChildren.Remove(transform);
            EngineLoop.sScene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        /// <summary>
        /// Unity refuses to destroy a Transform and only logs an error; this override has no such
        /// check and removes a Transform like any other component.
        /// </summary>
        internal override void DestroyNow()
        {
            Kill(this);
            gameObject.mComponents.Remove(this);
        }

        internal static void Kill(Component pComp)
        {
            if (pComp is MonoBehaviour lBehaviour && lBehaviour.mAwoken)
            {
                EngineLoop.Send(lBehaviour, "OnDestroy");
            }
            pComp.mDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In Unity, changing enabled on a MonoBehaviour sends OnEnable or OnDisable; here it is a
        /// plain flag that sends nothing.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartRoutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopRoutines(this, c => c.mRoutine == routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopRoutines(this, c => c == routine);
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWait;
        internal int mReadyFrame;
        internal bool mDone;
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }
        public virtual float progress { get; protected set; }
    }
}
