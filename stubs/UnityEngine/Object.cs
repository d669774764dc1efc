// Part of the Unity stand-in (not Unity): the object model that the scripts use, with only the members they call.
// A scene is a list of root GameObjects; every GameObject's transform is a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>
        /// Unity copies the component fields and names the copy with a "(Clone)" suffix; this stub
        /// keeps the name and adds fresh components of the same types in their default state, so
        /// text, colors and listeners are not copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject clone = source.Clone();
            return original is GameObject ? (T)(Object)clone : (T)(Object)clone.GetComponent(original.GetType());
        }

        /// <summary>
        /// Unity takes any Object and removes it at the end of the frame; this stub takes only
        /// GameObjects, detaching the object and flagging it and its descendants as destroyed at
        /// once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = (GameObject)obj;
            go.transform.Detach();
            foreach (GameObject g in go.SelfAndDescendants()) { g.destroyed = true; }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent(typeof(RectTransform));
            SceneManager.Roots.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        internal string tag;
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal string Path { get { return transform.parent == null ? name : transform.parent.gameObject.Path + "/" + name; } }

        public void SetActive(bool value)
        {
            if (active == value) { return; }
            active = value;
            Text text = GetComponent<Text>();
            InputField field = GetComponent<InputField>();
            string content = text != null ? text.text : field != null ? field.text : string.Empty;
            Player.Print((value ? "[shown] " : "[hidden] ") + Path + (value && content != string.Empty ? " = " + content : string.Empty));
        }

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return SelfAndDescendants().SelectMany(g => g.components.OfType<T>()).ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject g in child.gameObject.SelfAndDescendants()) { yield return g; }
            }
        }

        /// <summary>
        /// Unity throws for a tag that is not defined; this stub just returns an empty array.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return SceneManager.Objects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name) { tag = tag, active = active };
            foreach (Component component in components.Skip(1)) { copy.AddComponent(component.GetType()); }
            foreach (Transform child in transform.children) { child.gameObject.Clone().transform.SetParent(copy.transform, false); }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        internal virtual string Describe() { return GetType().Name; }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; }

        /// <summary>
        /// Unity keeps the world position when worldPositionStays is true; this stub ignores the
        /// flag.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Detach();
            parent = newParent;
            if (newParent == null) { SceneManager.Roots.Add(gameObject); }
            else { newParent.children.Add(this); }
        }

        internal void Detach()
        {
            if (parent == null) { SceneManager.Roots.Remove(gameObject); }
            else { parent.children.Remove(this); }
            parent = null;
        }

        internal override string Describe() { return null; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        internal override string Describe() { return base.Describe() + (enabled ? string.Empty : " disabled"); }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, Player.AnyInstance);
            return Player.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName) { Player.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { Player.StopCoroutines(this, null); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal string name;
        internal IEnumerator routine;
        internal int resumeFrame;
        internal bool stopped;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
