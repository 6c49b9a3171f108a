// Stand-in for the Unity engine's object model: GameObject and Transform trees, components,
// MonoBehaviour with coroutines, and the host's part of the player loop (Host.Frame).
// Only the members the game's code calls; the real engine can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)(Object)((GameObject)(Object)original).Clone();
        }

        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.transform.parent = null;
                go.MarkDestroyed();
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public readonly Transform transform;
        public int layer;
        private bool active = true;
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T) return c as T;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            return c;
        }

        /// <summary>Calls the named method on every component that has it, as the engine's messages do.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToArray())
            {
                Host.Call(c, methodName, value);
            }
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour) Host.behaviours.Add((MonoBehaviour)c);
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name) { layer = layer, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components) copy.Attach(c.Copy());
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Clone().transform.parent = copy.transform;
            }
            return copy;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        internal Transform(GameObject owner)
        {
            gameObject = owner;
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        /// <summary>World position; rotation and scale of the parents are left out.</summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Finds a descendant by a path of child names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Host.Routine r = new Host.Routine(routine);
            if (r.Step()) Host.routines.Add(r);
        }
    }

    /// <summary>
    /// The host program's part of the engine. Frame is one frame of the player loop: Start once,
    /// then Update and OnGUI on every live behaviour, then each coroutine runs to its next yield
    /// (a yielded WWW waits until done, a yielded IEnumerator runs nested, anything else waits one frame).
    /// </summary>
    public static class Host
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Routine> routines = new List<Routine>();

        public static void Frame()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.gameObject.destroyed)
                {
                    behaviours.Remove(b);
                    continue;
                }
                if (!b.gameObject.activeInHierarchy) continue;
                if (!b.started)
                {
                    b.started = true;
                    Call(b, "Start", null);
                }
                Call(b, "Update", null);
                Call(b, "OnGUI", null);
            }
            foreach (Routine r in routines.ToArray())
            {
                if (!r.Step()) routines.Remove(r);
            }
            Input.keysDown.Clear();
        }

        /// <summary>Sends a message such as OnApplicationQuit to every live behaviour.</summary>
        public static void Send(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.gameObject.destroyed) Call(b, message, null);
            }
        }

        internal static void Call(object target, string methodName, object value)
        {
            MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal class Routine
        {
            private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            private WWW waiting;

            public Routine(IEnumerator routine)
            {
                stack.Push(routine);
            }

            /// <summary>Runs to the next yield; false once the coroutine has ended.</summary>
            public bool Step()
            {
                if (waiting != null && !waiting.isDone) return true;
                waiting = null;
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator)
                    {
                        stack.Push((IEnumerator)top.Current);
                        continue;
                    }
                    waiting = top.Current as WWW;
                    return true;
                }
                return false;
            }
        }
    }
}
