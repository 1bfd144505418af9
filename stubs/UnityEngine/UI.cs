// Stand-in of Unity's UI part (UnityEngine.UI, UnityEngine.Events, CanvasGroup): state holders, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> mCalls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            mCalls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            mCalls.Remove(call);
        }

        public void RemoveAllListeners()
        {
            mCalls.Clear();
        }

        /// <summary>
        /// Only listeners added through AddListener run here; Unity's Invoke also runs the
        /// persistent listeners set in the Inspector, which this stub does not have.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction lCall in mCalls.ToArray())
            {
                lCall();
            }
        }
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent mOnClick;

        public bool interactable { get; set; } = true;

        // Créé au premier accès : une copie d'un prefab n'hérite pas des abonnés du prefab
        public ButtonClickedEvent onClick
        {
            get { return mOnClick ?? (mOnClick = new ButtonClickedEvent()); }
            set { mOnClick = value; }
        }
    }
}
