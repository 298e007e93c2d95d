// A plain stand-in for the Unity engine: objects, components and the transform hierarchy, with
// only the members that the game's scripts and the example host call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null.
        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !Alive(a) && !Alive(b) || ReferenceEquals(a, b) && Alive(a);
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object Clone() => (Object)MemberwiseClone();

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            // Only a GameObject is queued. A component passed here stays attached in this stub,
            // whereas Unity removes it at the end of the frame.
            if (obj is GameObject go)
                Engine.doomed.Add(go);
        }

        public static Object FindObjectOfType(Type type) => Engine.Active<Component>().FirstOrDefault(type.IsInstanceOfType);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        // Copies the object with its children and components; a field that points inside the
        // original points inside the copy.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(map, null);
            foreach (Component c in map.Values.OfType<Component>())
                foreach (var field in c.GetType().GetFields())
                    if (field.GetValue(c) is Object o && map.TryGetValue(o, out Object inside))
                        field.SetValue(c, inside);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = (Transform)Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();

        internal GameObject Copy(Dictionary<Object, Object> map, Transform parent)
        {
            var go = (GameObject)Clone();
            map[this] = go;
            go.components = components.Select(c => (Component)(map[c] = c.Clone())).ToList();
            go.transform = (Transform)map[transform];
            go.transform.children = new List<Transform>();
            go.transform.p = parent;
            parent?.children.Add(go.transform);
            Engine.objects.Add(go);
            foreach (Transform child in transform.children)
                child.gameObject.Copy(map, go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    // No rotation or scale passes down the hierarchy; a position is its parent's plus its own.
    public class Transform : Component
    {
        internal Transform p;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get => p; set => SetParent(value); }

        // Keeps the world position.
        public void SetParent(Transform value)
        {
            Vector3 world = position;
            p?.children.Remove(this);
            p = value;
            p?.children.Add(this);
            position = world;
        }

        public Vector3 position
        {
            get => p == null ? localPosition : p.position + localPosition;
            set => localPosition = p == null ? value : value - p.position;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 eulerAngles { get => localRotation.eulerAngles; set => localRotation.eulerAngles = value; }
        public void Rotate(float x, float y, float z) => eulerAngles += new Vector3(x, y, z);

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// This matches a direct child's name only. Unity's Find also follows a slash-separated
        /// path down to deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
        public int GetSiblingIndex() => p == null ? 0 : p.children.IndexOf(this);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }
}
