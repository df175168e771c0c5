// Stand-in for the Unity engine's scene objects (UnityEngine.Object, GameObject, Component,
// Transform, MonoBehaviour), with Engine.step, the host's call that runs one fixed step as the
// engine does. Only what the game calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // A root-level copy of a GameObject, with copies of its components, active as the original
        // itself is.
        public static Object Instantiate(Object original) {
            // Only a GameObject can be copied here. Its name is kept without Unity's "(Clone)"
            // suffix, and its children are not copied, whereas Unity clones the whole hierarchy
            // and also accepts components.
            GameObject source = (GameObject)original;
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.SetActive(source.activeSelf);
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components) {
                if (!(component is Transform)) {
                    copy.attach(component.copy());
                }
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public string tag;
        public Transform transform;
        public bool activeSelf { get; private set; }

        public GameObject(string name = "GameObject") {
            this.name = name;
            activeSelf = true;
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string tag) {
            return this.tag == tag;
        }

        public void SetActive(bool value) {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            return attach((Component)Activator.CreateInstance(type));
        }

        internal Component attach(Component component) {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour) {
                Engine.behaviours.Add((MonoBehaviour)component);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        // Itself first, then its children.
        public T GetComponentInChildren<T>() where T : Component {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++) {
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component copy() {
            return (Component)MemberwiseClone();
        }
    }

    // Translation only: position is the parent's position plus localPosition.
    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent {
            get { return parentTransform; }
            set {
                if (parentTransform != null) {
                    parentTransform.children.Remove(this);
                }
                // Setting parent keeps localPosition, so the world position changes. Unity's
                // parent setter keeps the world position instead.
                parentTransform = value;
                if (value != null) {
                    value.children.Add(this);
                }
            }
        }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        internal override Component copy() {
            MonoBehaviour copy = (MonoBehaviour)base.copy();
            copy.awoken = false;
            copy.started = false;
            return copy;
        }
    }

    // The host's side of the engine: the scene's behaviours, and the fixed step that runs them.
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        // Forgets every behaviour, as when a new scene is loaded.
        public static void clear() {
            behaviours.Clear();
        }

        // One fixed step: Awake once, then Start once, then FixedUpdate, on each MonoBehaviour of an
        // active GameObject, in the order they were added. Behaviours added meanwhile join in.
        public static void step() {
            // Awake waits for the next step here, whereas Unity calls Awake as soon as
            // AddComponent or Instantiate runs on an active GameObject.
            for (int i = 0; i < behaviours.Count; i++) {
                wake(behaviours[i]);
            }
            for (int i = 0; i < behaviours.Count; i++) {
                MonoBehaviour behaviour = behaviours[i];
                wake(behaviour);
                if (behaviour.awoken && !behaviour.started) {
                    behaviour.started = true;
                    send(behaviour, "Start");
                }
            }
            for (int i = 0; i < behaviours.Count; i++) {
                if (behaviours[i].started && behaviours[i].gameObject.activeInHierarchy) {
                    send(behaviours[i], "FixedUpdate");
                }
            }
        }

        private static void wake(MonoBehaviour behaviour) {
            if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy) {
                behaviour.awoken = true;
                send(behaviour, "Awake");
            }
        }

        private static void send(MonoBehaviour behaviour, string message) {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) {
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }
}
