// Stand-in of the Unity engine: the frame loop, for the host (not in Unity): messages, coroutines, deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> sScene = new List<GameObject>();
        internal static readonly List<Object> sDestroy = new List<Object>();
        static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> sToStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> sMessages = new Dictionary<(Type, string), MethodInfo>();

        // Racines de la scène, actives ou non
        public static IEnumerable<GameObject> RootObjects => sScene.Where(g => g && g.transform.parent == null).ToArray();

        // Une image : Start en attente, Update, coroutines, OnGUI, destructions différées
        public static void RunFrame()
        {
            Time.NextFrame();
            Input.BeginFrame();
            foreach (MonoBehaviour lBehaviour in sToStart.ToArray())
            {
                if (lBehaviour && lBehaviour.isActiveAndEnabled)
                {
                    lBehaviour.mStarted = true;
                    if (Send(lBehaviour, "Start") is IEnumerator lRoutine)
                    {
                        lBehaviour.StartCoroutine(lRoutine);
                    }
                }
            }
            sToStart.RemoveAll(b => !b || b.mStarted);
            sBehaviours.RemoveAll(b => !b);
            SendAll("Update");
            foreach (Coroutine lCo in sCoroutines.ToArray())
            {
                if (!lCo.mDone && Alive(lCo) && Time.frameCount >= lCo.mReadyFrame && Ready(lCo))
                {
                    Step(lCo);
                }
            }
            sCoroutines.RemoveAll(c => c.mDone);
            // OnGUI is sent once per frame here. Unity calls it several times per frame, once for
            // each GUI event such as layout and repaint.
            SendAll("OnGUI");
            Object[] lDestroy = sDestroy.ToArray();
            sDestroy.Clear();
            foreach (Object lObj in lDestroy)
            {
                Object.DestroyImmediate(lObj);
            }
            Input.EndFrame();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        // Pour les tests : la scène est vidée (OnDestroy appelés), coroutines et horloge remises à zéro
        public static void Reset()
        {
            foreach (GameObject lGo in RootObjects)
            {
                Object.DestroyImmediate(lGo);
            }
            sScene.Clear();
            sDestroy.Clear();
            sBehaviours.Clear();
            sToStart.Clear();
            sCoroutines.Clear();
            Resources.sCache.Clear();
            Input.Reset();
            Time.Reset();
        }

        // Fin du programme : OnApplicationQuit sur les comportements de la scène
        public static void Quit() => SendAll("OnApplicationQuit");

        static void SendAll(string pMessage)
        {
            foreach (MonoBehaviour lBehaviour in sBehaviours.ToArray())
            {
                if (lBehaviour && lBehaviour.mStarted && lBehaviour.isActiveAndEnabled)
                {
                    Send(lBehaviour, pMessage);
                }
            }
        }

        // Message Unity (méthode d'instance publique ou privée, sans paramètre) ; une exception est journalisée
        internal static object Send(MonoBehaviour pBehaviour, string pMessage)
        {
            MethodInfo lMethod;
            if (!sMessages.TryGetValue((pBehaviour.GetType(), pMessage), out lMethod))
            {
                for (Type lType = pBehaviour.GetType(); lMethod == null && lType != typeof(MonoBehaviour); lType = lType.BaseType)
                {
                    lMethod = lType.GetMethod(pMessage, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                sMessages[(pBehaviour.GetType(), pMessage)] = lMethod;
            }
            try
            {
                return lMethod?.Invoke(pBehaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Awake(MonoBehaviour pBehaviour)
        {
            if (pBehaviour.mAwoken || !pBehaviour.gameObject.mIsScene || !pBehaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            pBehaviour.mAwoken = true;
            sBehaviours.Add(pBehaviour);
            sToStart.Add(pBehaviour);
            Send(pBehaviour, "Awake");
        }

        internal static void AwakeTree(GameObject pGo)
        {
            if (!pGo.mIsScene || !pGo.activeInHierarchy)
            {
                return;
            }
            foreach (Component lComp in pGo.mComponents.ToArray())
            {
                if (lComp is MonoBehaviour lBehaviour && lBehaviour)
                {
                    Awake(lBehaviour);
                }
            }
            foreach (Transform lChild in pGo.transform.mChildren.ToArray())
            {
                AwakeTree(lChild.gameObject);
            }
        }

        internal static void MakeScene(GameObject pGo)
        {
            pGo.mIsScene = true;
            sScene.Add(pGo);
            foreach (Transform lChild in pGo.transform.mChildren)
            {
                MakeScene(lChild.gameObject);
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour pOwner, IEnumerator pRoutine)
        {
            if (!pOwner || !pOwner.gameObject.mIsScene || !pOwner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + pOwner.name + "' is inactive!");
                return null;
            }
            Coroutine lCo = new Coroutine { mOwner = pOwner, mRoutine = pRoutine };
            lCo.mStack.Push(pRoutine);
            sCoroutines.Add(lCo);
            Step(lCo);
            return lCo;
        }

        internal static void StopRoutines(MonoBehaviour pOwner, Func<Coroutine, bool> pWhich)
        {
            foreach (Coroutine lCo in sCoroutines)
            {
                if (lCo.mOwner == pOwner && pWhich(lCo))
                {
                    lCo.mDone = true;
                }
            }
        }

        // Une coroutine s'arrête avec son objet (détruit ou inactif)
        static bool Alive(Coroutine pCo)
        {
            if (pCo.mOwner && pCo.mOwner.gameObject.activeInHierarchy)
            {
                return true;
            }
            pCo.mDone = true;
            return false;
        }

        static bool Ready(Coroutine pCo) => pCo.mWait is Coroutine lOther ? lOther.mDone : !(pCo.mWait is AsyncOperation lOp) || lOp.isDone;

        // Avance jusqu'au prochain yield ; un IEnumerator est déroulé sur place, une coroutine finie réveille ses attentes
        static void Step(Coroutine pCo)
        {
            pCo.mWait = null;
            while (pCo.mStack.Count > 0)
            {
                IEnumerator lTop = pCo.mStack.Peek();
                bool lMoved;
                try
                {
                    lMoved = lTop.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    pCo.mStack.Clear();
                    break;
                }
                if (!lMoved)
                {
                    pCo.mStack.Pop();
                    continue;
                }
                object lYield = lTop.Current;
                if (lYield is IEnumerator lNested)
                {
                    pCo.mStack.Push(lNested);
                    continue;
                }
                if (lYield is Coroutine lOther && lOther.mDone)
                {
                    continue;
                }
                pCo.mWait = lYield;
                pCo.mReadyFrame = Time.frameCount + 1;
                return;
            }
            pCo.mDone = true;
            foreach (Coroutine lWaiting in sCoroutines.ToArray())
            {
                if (lWaiting.mWait == pCo && !lWaiting.mDone && Alive(lWaiting))
                {
                    Step(lWaiting);
                }
            }
        }
    }
}
