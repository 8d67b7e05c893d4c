// Stand-in for the engine (Unity): objects, game objects, components, transforms and behaviours,
// with the frame loop that the host (the start program or a test) drives once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = string.Empty;
        internal bool Destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>
        /// Takes effect at the end of the frame, as in the engine.
        /// </summary>
        public static void Destroy(Object obj)
        {
            EngineHost.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var clone = EngineHost.Clone(ToGameObject(original));
            clone.transform.SetParent(parent, false);
            return FromClone(original, clone);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = EngineHost.Clone(ToGameObject(original));
            clone.transform.SetParent(parent, false);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return FromClone(original, clone);
        }

        static GameObject ToGameObject(Object original)
        {
            var component = original as Component;
            return component != null ? component.gameObject : (GameObject)original;
        }

        static T FromClone<T>(T original, GameObject clone) where T : Object
        {
            EngineHost.Wake(clone);
            if (original is GameObject)
            {
                return clone as T;
            }
            return clone.GetComponent(original.GetType()) as T;
        }
    }

    public enum PrimitiveType { Cube }

    public enum Space { World, Self }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool IsAsset;
        readonly Transform _transform;
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            _transform = new Transform();
            Attach(_transform);
            EngineHost.Register(this);
        }

        public Transform transform { get { return _transform; } }
        public string tag { get; set; }
        public bool activeSelf { get { return _activeSelf; } }

        internal bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes here, and on true any behaviour not yet awoken gets Awake; unlike
        /// Unity, no OnEnable or OnDisable is ever sent, neither here nor when enabled is set.
        /// </summary>
        public void SetActive(bool value)
        {
            _activeSelf = value;
            if (value)
            {
                EngineHost.Wake(this);
            }
        }

        internal void SetActiveSelf(bool value)
        {
            _activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = EngineHost.Create(componentType);
            Attach(component);
            component.OnAdded();
            EngineHost.Wake(this);
            return component;
        }

        internal void Attach(Component component)
        {
            component.Owner = this;
            Components.Add(component);
        }

        public T GetComponent<T>() where T : class
        {
            return GetComponent(typeof(T)) as T;
        }

        internal Component GetComponent(Type type)
        {
            return Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// The object itself, then its active descendants, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found) where T : class
        {
            found.AddRange(go.Components.Where(c => !c.Destroyed).OfType<T>());
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Collect(child.gameObject, found);
                }
            }
        }

        /// <summary>
        /// Names are compared whole, so a path such as "A/B" matches nothing in this stub, while
        /// Unity's GameObject.Find walks such a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineHost.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        /// <summary>
        /// Any string is accepted as a tag in this stub, and an unknown tag gives an empty array;
        /// Unity throws both when setting and when searching for a tag that is not defined in the
        /// project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = Mesh.UnitCube();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject { get { return Owner; } }
        public Transform transform { get { return Owner.transform; } }

        public string tag
        {
            // Read only in this stub; Unity's Component.tag can also be set, which changes the
            // owner's tag.
            get { return Owner.tag; }
        }

        public override string name
        {
            get { return Owner.name; }
            set { Owner.name = value; }
        }

        public T GetComponent<T>() where T : class { return Owner.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return Owner.GetComponentsInChildren<T>(); }

        internal virtual void OnAdded() { }

        /// <summary>
        /// What Instantiate copies: the public fields, with references into the original
        /// pointing at their clones.
        /// </summary>
        internal virtual void CopyFrom(Component source, Func<object, object> remap)
        {
            // Every public writable field is copied, whatever its type or attributes, and private
            // fields never are; Unity copies serialized data instead, which includes private
            // fields marked SerializeField and leaves out public fields marked NonSerialized or of
            // types it cannot serialize.
            for (var type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly)
                    {
                        field.SetValue(this, remap(field.GetValue(source)));
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so setting it calls nothing; in Unity enabled is a property
        /// whose change sends OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;

        public bool isActiveAndEnabled
        {
            get { return enabled && !Destroyed && Owner != null && Owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;

        public void StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)EngineHost.FindMethod(GetType(), methodName).Invoke(this, null);
            EngineHost.StartCoroutine(this, routine);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineHost.AddInvoke(this, methodName, time, repeatRate);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineHost.IsInvoking(this, methodName);
        }

        public void CancelInvoke()
        {
            EngineHost.CancelInvokes(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            _parent = newParent;
            if (_parent != null)
            {
                _parent._children.Add(this);
            }
            if (!worldPositionStays)
            {
                return;
            }
            position = worldPosition;
            rotation = worldRotation;
            var parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
            localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToList().GetEnumerator();
        }

        /// <summary>
        /// A direct child by name, active or not.
        /// </summary>
        public Transform Find(string childName)
        {
            // Unlike Unity's Transform.Find, a path with slashes is not followed here, only a
            // direct child's name.
            return _children.FirstOrDefault(c => !c.Destroyed && c.name == childName);
        }

        Vector3 lossyScale
        {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        internal Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var local = Matrix4x4.InverseTRS(localPosition, localRotation, localScale);
                return _parent == null ? local : local * _parent.worldToLocalMatrix;
            }
        }

        /// <summary>
        /// Along the object's own axes.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return worldToLocalMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void LookAt(Transform target)
        {
            rotation = Quaternion.LookRotation(target.position - position, Vector3.up);
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            var other = (Transform)source;
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }
    }

    /// <summary>
    /// The host's side of the engine: it builds the scene, calls Begin once, then Tick once a frame
    /// with that frame's delta time. Reset clears the scene for a new one.
    /// </summary>
    public static class EngineHost
    {
        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Object> PendingDestroy = new List<Object>();
        static readonly List<Routine> Routines = new List<Routine>();
        static readonly List<Invoke> Invokes = new List<Invoke>();
        static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// Exceptions that scripts threw; each is logged and the frame goes on.
        /// </summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        static bool IsPlaying { get; set; }
        public static bool QuitRequested { get; internal set; }

        class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public int Frame;
        }

        class Invoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Next;
            public float Rate;
        }

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return Objects.Where(go => !go.Destroyed && !go.IsAsset).ToList();
        }

        /// <summary>
        /// Takes a built object and its children out of the scene, as a prefab is.
        /// </summary>
        public static void MakeAsset(GameObject go)
        {
            go.IsAsset = true;
            foreach (Transform child in go.transform)
            {
                MakeAsset(child.gameObject);
            }
        }

        /// <summary>
        /// Runs every Awake of the scene the host has built; from now on objects made
        /// during play wake at once.
        /// </summary>
        public static void Begin()
        {
            IsPlaying = true;
            foreach (var go in SceneObjects())
            {
                Wake(go);
            }
        }

        public static void Reset()
        {
            foreach (var go in Objects)
            {
                go.Destroyed = true;
                foreach (var c in go.Components)
                {
                    c.Destroyed = true;
                }
            }
            Objects.Clear();
            PendingDestroy.Clear();
            Routines.Clear();
            Invokes.Clear();
            Exceptions.Clear();
            IsPlaying = false;
            QuitRequested = false;
            Time.Reset();
            Input.SetFrame(new KeyCode[0]);
        }

        internal static Component Create(Type type)
        {
            return (Component)Activator.CreateInstance(type);
        }

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var clone = CloneTree(original, map, pairs);
            clone.name = original.name + "(Clone)";
            Func<object, object> remap = value =>
            {
                var obj = value as Object;
                Object mapped;
                return obj != null && map.TryGetValue(obj, out mapped) ? mapped : value;
            };
            foreach (var pair in pairs)
            {
                pair.Value.CopyFrom(pair.Key, remap);
            }
            return clone;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = new GameObject(original.name) { tag = original.tag };
            clone.SetActiveSelf(original.activeSelf);
            map[original] = clone;
            foreach (var component in original.Components.Where(c => !c.Destroyed))
            {
                Component copy = clone.transform;
                if (!(component is Transform))
                {
                    copy = Create(component.GetType());
                    clone.Attach(copy);
                }
                map[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (Transform child in original.transform)
            {
                CloneTree(child.gameObject, map, pairs).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        /// <summary>
        /// Runs Awake on the object's active behaviours that have not woken yet.
        /// </summary>
        internal static void Wake(GameObject go)
        {
            if (!IsPlaying || go.IsAsset || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (behaviour.Awoken)
                {
                    continue;
                }
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = type.FullName + "." + name;
            MethodInfo method;
            if (Methods.TryGetValue(key, out method))
            {
                return method;
            }
            for (var t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                            | BindingFlags.DeclaredOnly;
                method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
            }
            Methods[key] = method;
            return method;
        }

        static void Send(MonoBehaviour behaviour, string message)
        {
            var method = FindMethod(behaviour.GetType(), message);
            if (method == null)
            {
                return;
            }
            Guard(() => method.Invoke(behaviour, null));
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Exceptions.Add(inner);
                Debug.Log(inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (body.MoveNext())
            {
                Routines.Add(new Routine { Owner = owner, Body = body, Frame = Time.frameCount });
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            Invokes.Add(new Invoke { Owner = owner, Method = method, Next = Time.time + delay, Rate = rate });
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return Invokes.Any(i => i.Owner == owner && i.Method == method);
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            Invokes.RemoveAll(i => ReferenceEquals(i.Owner, owner));
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj)
            {
                PendingDestroy.Add(obj);
            }
        }

        /// <summary>
        /// One frame: Start, Update, coroutines, invokes, LateUpdate, then destructions.
        /// </summary>
        public static void Tick(float deltaTime)
        {
            Time.Advance(deltaTime);
            var behaviours = SceneObjects().SelectMany(go => go.Components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours.Where(b => b.isActiveAndEnabled && !b.Started))
            {
                if (!b.Awoken)
                {
                    Wake(b.gameObject);
                }
                b.Started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b.Started))
            {
                if (b.isActiveAndEnabled)
                {
                    Send(b, "Update");
                }
            }
            foreach (var routine in Routines.ToList())
            {
                // A routine whose object is inactive is only skipped and resumes once the object
                // is active again, while Unity stops it for good. Each step runs once a frame
                // whatever was yielded, so a yielded wait does not delay it as it would in Unity.
                if (routine.Frame == Time.frameCount || !routine.Owner
                    || !routine.Owner.gameObject.activeInHierarchy)
                {
                    continue;
                }
                routine.Frame = Time.frameCount;
                var more = false;
                Guard(() => more = routine.Body.MoveNext());
                if (!more)
                {
                    Routines.Remove(routine);
                }
            }
            foreach (var invoke in Invokes.ToList())
            {
                if (!invoke.Owner || invoke.Next > Time.time || !Invokes.Contains(invoke))
                {
                    continue;
                }
                invoke.Next += invoke.Rate > 0 ? invoke.Rate : float.PositiveInfinity;
                Guard(() => EngineHost.FindMethod(invoke.Owner.GetType(), invoke.Method).Invoke(invoke.Owner, null));
            }
            foreach (var b in behaviours.Where(b => b.Started))
            {
                if (b.isActiveAndEnabled)
                {
                    Send(b, "LateUpdate");
                }
            }
            DestroyPending();
        }

        static void DestroyPending()
        {
            // Objects and components go without any OnDestroy call, which Unity sends to destroyed
            // behaviours that had woken.
            foreach (var obj in PendingDestroy.ToList())
            {
                var go = obj as GameObject;
                var component = obj as Component;
                if (go != null)
                {
                    go.transform.SetParent(null, false);
                    MarkDestroyed(go);
                }
                else if (component != null)
                {
                    component.Destroyed = true;
                    component.gameObject.Components.Remove(component);
                }
                else
                {
                    obj.Destroyed = true;
                }
            }
            PendingDestroy.Clear();
            Routines.RemoveAll(r => !r.Owner);
            Invokes.RemoveAll(i => !i.Owner);
            Objects.RemoveAll(go => go.Destroyed);
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform)
            {
                MarkDestroyed(child.gameObject);
            }
            go.Destroyed = true;
            foreach (var c in go.Components)
            {
                c.Destroyed = true;
            }
        }
    }
}
