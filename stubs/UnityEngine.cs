// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement), not Unity: what the game
// calls, with a flat floor at y = 0 for physics, as the level's scene isn't part of this project.
// GameObject.CreatePrefab and Find, Engine.RunFrame and Reset are the stand-in's own, for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.pending.Add((GameObject)obj);
        /// <summary>
        /// Only a GameObject is accepted, unlike Unity, which also takes a component; for a child
        /// the whole root is kept, where Unity keeps only root objects and warns.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).Root.kept = true;
        public static GameObject Instantiate(GameObject original) => Instantiate(original, null);
        public static GameObject Instantiate(GameObject original, Transform parent) =>
            GameObject.Clone(original, parent, original.transform.position, original.transform.rotation);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            GameObject.Clone(original, null, position, rotation);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept, prefab;
        public string name;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject", params Type[] components) : this(name, false, components) { }

        GameObject(string name, bool prefab, Type[] components, Transform transform = null)
        {
            this.name = name;
            this.prefab = prefab;
            all.Add(this);
            Attach(transform ?? (components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform()));
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        // Stand-in only: a prefab, a template outside the scene that runs no lifecycle.
        public static GameObject CreatePrefab(string name, params Type[] components) => new GameObject(name, true, components);

        /// <summary>
        /// A name with a slash is matched as a whole name here, while Unity reads it as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.InScene && g.activeInHierarchy);
        public Transform transform => (Transform)components[0];
        internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;
        internal bool InScene => !Root.prefab;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal IEnumerable<GameObject> Hierarchy() => transform.children.SelectMany(c => c.gameObject.Hierarchy()).Prepend(this);

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy && InScene && component is Behaviour behaviour)
            {
                behaviour.Wake();
            }
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Components on inactive children are returned too, unlike Unity, whose default skips
        /// inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() => Hierarchy().SelectMany(g => g.components.OfType<T>()).FirstOrDefault();

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy && InScene)
            {
                Propagate(value);
            }
        }

        // Awake and OnEnable, or OnDisable, through this object and its active children.
        void Propagate(bool live)
        {
            foreach (Behaviour behaviour in components.OfType<Behaviour>().ToList())
            {
                if (live)
                {
                    behaviour.Wake();
                }
                else if (behaviour.enabled && behaviour.awake)
                {
                    behaviour.Call("OnDisable");
                }
            }
            foreach (Transform child in transform.children.ToList().Where(c => c.gameObject.activeSelf))
            {
                child.gameObject.Propagate(live);
            }
        }

        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (activeInHierarchy && InScene)
            {
                Propagate(false);
            }
            foreach (GameObject g in Hierarchy().ToList())
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
                all.Remove(g);
            }
            transform.parent?.children.Remove(transform);
        }

        // An active copy of the whole hierarchy; fields that point into it point at the copy's counterparts.
        internal static GameObject Clone(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, map);
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeInHierarchy && copy.InScene)
            {
                copy.Propagate(true);
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var transform = (Transform)Activator.CreateInstance(original.transform.GetType());
            var copy = new GameObject(original.name, false, Type.EmptyTypes, transform) { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = transform;
            foreach (Component component in original.components.Skip(1))
            {
                var counterpart = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(counterpart);
                map[component] = counterpart;
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, map).transform.SetParent(transform);
            }
            return copy;
        }

        // Values, strings and references to objects are copied; other references keep the new instance's own.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // Private fields without SerializeField are copied too, and lists or arrays are not,
            // where Unity's Instantiate copies only serialized fields, lists and arrays included.
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized)
                    {
                        continue;
                    }
                    object value = field.GetValue(from);
                    if (value is Object obj)
                    {
                        field.SetValue(to, map.TryGetValue(obj, out Object counterpart) ? counterpart : obj);
                    }
                    else if (value == null || value is string || value.GetType().IsValueType)
                    {
                        field.SetValue(to, value);
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        [NonSerialized] internal bool awake, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (awake && gameObject.activeInHierarchy)
                {
                    Call(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal bool Live => isEnabled && awake && !destroyed && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!awake)
            {
                awake = true;
                Call("Awake");
            }
            if (isEnabled)
            {
                Call("OnEnable");
            }
        }

        // The lifecycle's methods are found by name, private ones too, as Unity finds them.
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        /// <summary>
        /// Position is stored per object and not relative to the parent, so moving a parent leaves
        /// its children where they are, unlike Unity.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized] Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Camera : Behaviour { }

    public class AudioListener : Behaviour { }

    public class CharacterController : Component
    {
        // The floor at y = 0: the controller doesn't go below it.
        public void Move(Vector3 motion)
        {
            Vector3 position = transform.position + motion;
            position.y = Math.Max(position.y, 0f);
            transform.position = position;
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask { }

    public static class Physics
    {
        // The floor at y = 0 is all there is to touch.
        public static bool CheckSphere(Vector3 position, float radius, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            position.y - radius <= 0f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        /// <summary>
        /// Always true here, while Unity reports whether the application has focus.
        /// </summary>
        public static bool isFocused => true;

        /// <summary>
        /// Only raises quitting; the process goes on running frames, unlike a built Unity player,
        /// which then closes.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(message);
            // The stack trace passed to listeners is always empty here, where Unity can pass the
            // log's stack trace.
            logMessageReceived?.Invoke(message, "", type);
        }

        internal static void Clear()
        {
            logMessageReceived = null;
            quitting = null;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    // Stand-in only: Unity's player loop, run by the host.
    public static class Engine
    {
        internal static readonly List<GameObject> pending = new List<GameObject>();

        // One frame: pending Starts, Update on each live behaviour, then the end-of-frame destroys.
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            List<Behaviour> live = GameObject.all.Where(g => g.InScene && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Behaviour>()).ToList();
            foreach (Behaviour behaviour in live.Where(b => !b.started && b.Live))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (Behaviour behaviour in live.Where(b => b.Live))
            {
                behaviour.Call("Update");
            }
            DestroyPending();
            Time.frameCount++;
        }

        // A fresh engine: every object destroyed, the Application's events emptied.
        public static void Reset()
        {
            pending.AddRange(GameObject.all.Where(g => g.transform.parent == null));
            DestroyPending();
            Application.Clear();
        }

        static void DestroyPending()
        {
            while (pending.Count > 0)
            {
                GameObject gameObject = pending[0];
                pending.RemoveAt(0);
                gameObject.DestroyNow();
            }
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 zero => new Vector2(0f, 0f);
        public Vector2 normalized
        {
            get
            {
                float magnitude = MathF.Sqrt(x * x + y * y);
                return magnitude > 1e-5f ? new Vector2(x / magnitude, y / magnitude) : zero;
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        N.Quaternion Numerics => new N.Quaternion(x, y, z, w);
        static Quaternion From(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

        // Turns the z axis to forward, with the y axis as near upwards as it goes.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward gives NaN components here, where Unity logs a message and returns
            // identity.
            N.Vector3 f = N.Vector3.Normalize(new N.Vector3(forward.x, forward.y, forward.z));
            N.Vector3 r = N.Vector3.Normalize(N.Vector3.Cross(new N.Vector3(upwards.x, upwards.y, upwards.z), f));
            N.Vector3 u = N.Vector3.Cross(f, r);
            return From(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0f, u.X, u.Y, u.Z, 0f, f.X, f.Y, f.Z, 0f, 0f, 0f, 0f, 1f)));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(N.Quaternion.Slerp(a.Numerics, b.Numerics, Math.Clamp(t, 0f, 1f)));

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            N.Vector3 v = N.Vector3.Transform(new N.Vector3(point.x, point.y, point.z), rotation.Numerics);
            return new Vector3(v.X, v.Y, v.Z);
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => MathF.Sqrt(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;

        public static Scene GetActiveScene() => active;

        // The scene's contents are not written: it becomes the active one, and what isn't kept goes.
        public static void LoadScene(string sceneName)
        {
            // The new name is active at once and the old objects go at this frame's end, while
            // Unity's LoadScene completes in the next frame.
            active = new Scene { name = sceneName };
            Engine.pending.AddRange(GameObject.all.Where(g => g.transform.parent == null && g.InScene && !g.kept));
        }
    }
}
