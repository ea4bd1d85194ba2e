// Stand-in for Unity's engine core, written from the scripts' calls: objects, components, transforms,
// scene loading and the frame loop that wakes, starts and updates the scripts. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed one compares equal to null.
    /// </summary>
#pragma warning disable CS0660, CS0661
    public class Object
#pragma warning restore CS0660, CS0661
    {
        internal bool destroyed;

        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.destroyed;
            bool bIsNull = b is null || b.destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Components<T>().FirstOrDefault();
        }

        /// <summary>
        /// Clones the object with its children and components, copying serialized fields; references
        /// inside the cloned tree point at the clones.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var clones = new Dictionary<Object, Object>();
            Engine.loading++;
            GameObject copy = Clone(original, clones);
            foreach (var pair in clones.Where(pair => pair.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, clones);
            }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, worldPositionStays);
            Engine.loading--;
            Engine.AwakeAll();
            return copy;
        }

        private static GameObject Clone(GameObject original, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            clones[original] = copy;
            clones[original.transform] = copy.transform;
            foreach (Component component in original.components.Skip(1))
            {
                clones[component] = copy.AddComponent(component.GetType());
            }
            for (int i = 0; i < original.transform.childCount; i++)
            {
                Clone(original.transform.GetChild(i).gameObject, clones).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Copies the fields Unity serializes: public or [SerializeField] ones.
        /// </summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> clones)
        {
            for (Type type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), clones));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> clones)
        {
            switch (value)
            {
                case Object reference:
                    return clones.TryGetValue(reference, out Object clone) ? clone : reference;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), clones), i);
                    }
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, clones));
                    }
                    return listCopy;
                case not null when value is not string && value.GetType().IsClass && value.GetType().Attributes.HasFlag(TypeAttributes.Serializable):
                    object copy = Activator.CreateInstance(value.GetType());
                    CopyFields(value, copy, clones);
                    return copy;
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            this.transform = (Transform)this.AddComponent(typeof(Transform));
            Engine.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            this.components.Add(component);
            Engine.AwakeAll();
            return component;
        }

        public T GetComponent<T>()
        {
            return this.components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Deactivating sends OnDisable to the running scripts that it stops, as Unity does.
        /// </summary>
        public void SetActive(bool value)
        {
            // Only OnDisable is sent: nothing in this stub ever sends OnEnable, unlike Unity,
            // which calls OnEnable on the scripts that an activation starts.
            List<MonoBehaviour> running = Engine.Components<MonoBehaviour>().Where(script => script.awoken && Engine.Runs(script)).ToList();
            this.activeSelf = value;
            running.Where(script => !Engine.Runs(script)).ToList().ForEach(script => Engine.Send(script, "OnDisable"));
            Engine.AwakeAll();
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => this.gameObject.transform;
        /// <summary>
        /// Read-only here, while Unity's Component.tag can also be set.
        /// </summary>
        public string tag => this.gameObject.tag;

        public T GetComponent<T>()
        {
            return this.gameObject.GetComponent<T>();
        }

        public bool CompareTag(string tag)
        {
            return this.gameObject.tag == tag;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it sends no OnEnable or OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // Only constructs the object: no Awake or OnEnable is sent, unlike Unity, which calls
            // them on a newly created ScriptableObject.
            return new T();
        }
    }

    public enum Space
    {
        World,
        Self,
    }

    /// <summary>
    /// Local position, rotation and scale; world values are composed through the parents.
    /// </summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => this.parentTransform;
            set => this.SetParent(value, true);
        }

        public int childCount => this.children.Count;
        public Vector3 lossyScale => this.parentTransform == null ? this.localScale : Vector3.Scale(this.parentTransform.lossyScale, this.localScale);
        public Vector3 right => this.rotation * Vector3.right;
        public Vector3 up => this.rotation * Vector3.up;

        public Quaternion rotation
        {
            get => this.parentTransform == null ? this.localRotation : this.parentTransform.rotation * this.localRotation;
            set => this.localRotation = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value;
        }

        public Vector3 position
        {
            get => this.parentTransform == null ? this.localPosition : this.parentTransform.position + this.parentTransform.rotation * Vector3.Scale(this.parentTransform.lossyScale, this.localPosition);
            set => this.localPosition = this.parentTransform == null ? value : Vector3.Scale(Quaternion.Inverse(this.parentTransform.rotation) * (value - this.parentTransform.position), Inverse(this.parentTransform.lossyScale));
        }

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = this.lossyScale;
            this.parentTransform?.children.Remove(this);
            this.parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                this.localScale = parent == null ? scale : Vector3.Scale(scale, Inverse(parent.lossyScale));
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            this.rotation = relativeTo == Space.World ? turn * this.rotation : this.rotation * turn;
        }

        private static Vector3 Inverse(Vector3 scale)
        {
            return new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z);
        }
    }

    /// <summary>
    /// Stand-in's own player loop, which the host drives: it loads scenes and runs frames as Unity
    /// does, Awake, then Start before a script's first Update, then Update each frame.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Action> pendingScenes = new List<Action>();
        internal static int loading;

        /// <summary>
        /// Loads a scene: its objects are built, then woken once all of them exist.
        /// </summary>
        public static void Load(Action build)
        {
            loading++;
            build();
            loading--;
            AwakeAll();
        }

        /// <summary>
        /// Takes an object and its children out of the scene: a prefab gets no Awake or Update.
        /// </summary>
        public static void Prefab(GameObject root)
        {
            objects.Remove(root);
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Prefab(root.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Sets a serialized field by name, as Unity's loader does from a scene or prefab.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// A frame sends only Start and Update; unlike Unity there is no FixedUpdate, LateUpdate,
        /// OnEnable or coroutine step.
        /// </summary>
        public static void Frame()
        {
            foreach (MonoBehaviour script in Components<MonoBehaviour>().ToList())
            {
                if (Runs(script) && !script.started)
                {
                    script.started = true;
                    Send(script, "Start");
                }
            }
            foreach (MonoBehaviour script in Components<MonoBehaviour>().ToList())
            {
                if (Runs(script) && script.started)
                {
                    Send(script, "Update");
                }
            }
            Input.EndFrame();
            Time.time += Time.deltaTime;
            Action[] scenes = pendingScenes.ToArray();
            pendingScenes.Clear();
            foreach (Action build in scenes)
            {
                Load(build);
            }
        }

        /// <summary>
        /// Runs the frames of that many seconds of game time.
        /// </summary>
        public static void Run(float seconds)
        {
            int frames = (int)MathF.Round(seconds / Time.deltaTime);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Destroys every scene object and clears the engine's state, as a fresh start of the player.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.destroyed = true;
                gameObject.components.ForEach(component => component.destroyed = true);
            }
            objects.Clear();
            pendingScenes.Clear();
            SceneManagement.SceneManager.scenes.Clear();
            Time.time = 0;
            Application.targetFrameRate = -1;
            Input.Clear();
            FMODUnity.RuntimeManager.Clear();
        }

        internal static IEnumerable<T> Components<T>()
        {
            return objects.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.components).OfType<T>();
        }

        internal static void AwakeAll()
        {
            if (loading > 0)
            {
                return;
            }
            foreach (MonoBehaviour script in Components<MonoBehaviour>().Where(script => !script.awoken).ToList())
            {
                if (!script.awoken)
                {
                    script.awoken = true;
                    Send(script, "Awake");
                }
            }
        }

        internal static bool Runs(MonoBehaviour script)
        {
            return script.enabled && !script.destroyed && script.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Calls the script's message method, private or inherited, if it has one.
        /// </summary>
        internal static void Send(MonoBehaviour script, string message)
        {
            for (Type type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>
        /// Stand-in for the build's scene list: the host registers how a scene is built.
        /// </summary>
        public static void Register(string sceneName, Action build)
        {
            scenes[sceneName] = build;
        }

        /// <summary>
        /// Loads the scene on top of the loaded ones (the scripts use Additive only) at the end of
        /// the frame.
        /// </summary>
        public static void LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // The mode is ignored and nothing is returned: Single also loads on top of the loaded
            // scenes here, unlike Unity, which unloads them and returns an AsyncOperation.
            Engine.pendingScenes.Add(scenes[sceneName]);
        }
    }
}
