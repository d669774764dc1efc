// Part of the Unity stand-in (not Unity): the UI components, events and selection that the scripts call, with only
// the members they call. What changes on the screen is printed by the player.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) { call(); } }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) { call(arg0); } }
    }
}

namespace UnityEngine.EventSystems
{
    // which object has the focus; each scene has its own
    public class EventSystem
    {
        public static EventSystem current { get; internal set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        private bool isInteractable = true;

        public bool interactable
        {
            get { return isInteractable; }
            set
            {
                if (isInteractable == value) { return; }
                isInteractable = value;
                Player.Print("[interactable] " + gameObject.Path + " = " + value);
            }
        }

        public void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }

        // what a click by the player does
        internal virtual void Click() { Select(); }

        internal override string Describe() { return base.Describe() + (interactable ? string.Empty : " not-interactable"); }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();

        internal override void Click() { onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        private bool on;
        private ToggleGroup toggleGroup;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get { return on; }
            // Unity refuses to switch off the last on toggle of a group that does not allow
            // switch-off; this stub turns it off anyway.
            set
            {
                if (on == value) { return; }
                on = value;
                if (on && toggleGroup != null) { toggleGroup.TurnOffOthers(this); }
                onValueChanged.Invoke(on);
            }
        }

        public ToggleGroup group
        {
            get { return toggleGroup; }
            // Unity removes the toggle from its old group and accepts null; this stub leaves it in
            // the old group's list and throws on null.
            set
            {
                toggleGroup = value;
                toggleGroup.toggles.Add(this);
                if (on) { toggleGroup.TurnOffOthers(this); }
            }
        }

        /// <summary>
        /// Unity flips isOn on a click; this stub only sets it on.
        /// </summary>
        internal override void Click() { isOn = true; }

        internal override string Describe() { return base.Describe() + (on ? " on" : " off"); }
    }

    // one toggle of the group on at a time
    public class ToggleGroup : Behaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void TurnOffOthers(Toggle toggle)
        {
            foreach (Toggle other in toggles.ToArray())
            {
                if (other != toggle && !other.gameObject.destroyed) { other.isOn = false; }
            }
        }
    }

    public class Text : Behaviour
    {
        private string content = string.Empty;

        public int fontSize { get; set; }

        public string text { get { return content; } set { Player.SetText(gameObject, ref content, value); } }

        internal override string Describe() { return base.Describe() + " \"" + content + "\""; }
    }

    public class InputField : Selectable
    {
        private string content = string.Empty;

        public bool isFocused { get { return EventSystem.current.currentSelectedGameObject == gameObject; } }

        public string text { get { return content; } set { Player.SetText(gameObject, ref content, value); } }

        internal override string Describe() { return base.Describe() + " \"" + content + "\""; }
    }

    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Unity's Image starts with a null sprite; this stub starts with Sprite.Blank.
        /// </summary>
        public Sprite sprite { get; set; } = Sprite.Blank;
        public Sprite overrideSprite { get; set; }

        internal override string Describe()
        {
            return base.Describe() + " " + color + " sprite=" + (overrideSprite ?? sprite).name;
        }
    }
}
