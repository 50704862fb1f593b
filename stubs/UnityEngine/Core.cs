// Stand-in for the game engine (not the engine itself): objects, game objects, components and
// transforms, with the members that src/, the player and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj) World.destroyQueue.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() => World.Active().SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray();

        public static void DontDestroyOnLoad(Object obj)
        {
            // Only a GameObject is marked here, so a Component passed in is ignored; Unity also
            // accepts a component and keeps its whole GameObject hierarchy.
            if (obj is GameObject go) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, null, true, position, rotation);

        static T Instantiate<T>(T original, Transform parent, bool posed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Cloning anything but a GameObject gives null in this stub, while Unity also clones a
            // component together with its GameObject.
            if (!(original is GameObject source)) return null;
            var clone = World.Clone(source);
            if (posed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            if (parent != null) clone.transform.SetParentQuietly(parent, false);
            World.Appear(clone);
            return clone as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad, isAsset;
        bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            World.objects.Add(this);
            foreach (var t in types.Where(t => t != typeof(RectTransform) && t != typeof(Transform))) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            World.Changed(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b && World.Live(this)) World.Wake(b);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (active) Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (var child in go.transform.children.Where(t => t.gameObject.active)) Collect(child.gameObject, found);
        }

        /// <summary>
        /// The name is matched as a whole, so a path such as "parent/child" finds nothing here,
        /// unlike Unity, which follows the path.
        /// </summary>
        public static GameObject Find(string name) => World.Active().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// Any tag is accepted and an unknown one gives null or an empty array, unlike Unity, which
        /// throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => World.Active().FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => World.Active().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        GameObject owner;
        /// <summary>
        /// The name is copied once when the owner is set, so renaming the GameObject later leaves
        /// the component's old name, where Unity always reports the GameObject's current name.
        /// </summary>
        public GameObject gameObject { get => owner; internal set { owner = value; name = value.name; } }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject is null || !World.Live(gameObject) || !awoken) return;
                World.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine);
        public void StopAllCoroutines() => World.coroutines.RemoveAll(c => c.owner == (object)this);
        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal double until;
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Quaternion rotationLocal = Quaternion.identity;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Quaternion localRotation { get => rotationLocal; set => rotationLocal = value.Normal(); }

        public Vector3 localEulerAngles { get => rotationLocal.eulerAngles; set => rotationLocal = Quaternion.Euler(value); }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform is null ? value : Vector3.Divide(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? rotationLocal : parentTransform.rotation * rotationLocal;
            set => rotationLocal = parentTransform is null ? value.Normal() : Quaternion.Inverse(parentTransform.rotation) * value.Normal();
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Transform root => parentTransform is null ? this : parentTransform.root;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                bool was = gameObject.activeInHierarchy;
                SetParentQuietly(value, true);
                World.Changed(gameObject, was);
            }
        }

        internal void SetParentQuietly(Transform newParent, bool keepWorldPose)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!keepWorldPose) return;
            position = pos;
            rotation = rot;
            localScale = newParent is null ? scale : Vector3.Divide(scale, newParent.lossyScale);
        }

        /// <summary>
        /// Only direct children are searched by exact name; Unity also follows a "child/grandchild"
        /// path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(t => t.gameObject.name == childName);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = rotationLocal * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// The rect is stored as set here, whereas Unity's rect is read-only and computed from
        /// anchors and size.
        /// </summary>
        public Rect rect { get; set; }
    }
}
