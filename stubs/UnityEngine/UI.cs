// Stand-in for Unity (UnityEngine.Events and UnityEngine.UI): events and the UI components the game
// uses. Nothing is drawn; the console player reads and drives them. Written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Holds the calls the scene gave the event (persistent calls, added with AddSceneCall, which
    /// RemoveAllListeners leaves alone) and the runtime listeners. Invoke runs the scene calls first.
    /// </summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> sceneCalls = new List<Delegate>();
        internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>A copy for a cloned object: the scene calls (retargeted by remap), no runtime listeners.</summary>
        internal UnityEventBase CloneWith(Func<Delegate, Delegate> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in sceneCalls) copy.sceneCalls.Add(remap(d));
            return copy;
        }

        protected Delegate[] Calls()
        {
            var all = new List<Delegate>(sceneCalls);
            all.AddRange(listeners);
            return all.ToArray();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }

        /// <summary>Stand-in only: a call wired in the scene (a persistent call).</summary>
        public void AddSceneCall(UnityAction call) { if (call != null) sceneCalls.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Calls()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>Stand-in only: a call wired in the scene (a persistent call).</summary>
        public void AddSceneCall(UnityAction<T0> call) { if (call != null) sceneCalls.Add(call); }

        /// <summary>Stand-in only: a scene call that ignores the argument (a static-argument persistent call).</summary>
        public void AddSceneCall(UnityAction call) { if (call != null) sceneCalls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls())
            {
                if (call is UnityAction<T0> withArg) withArg(arg0);
                else ((UnityAction)call)();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        /// <summary>interactable, and no CanvasGroup above (or on) it says otherwise.</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] bool m_IsOn;

        /// <summary>Setting a new value fires onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] Text m_TextComponent;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        /// <summary>Setting a new value shows it in textComponent and fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (m_TextComponent != null) m_TextComponent.text = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string value)
        {
            m_Text = value ?? "";
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1f;
    }
}
