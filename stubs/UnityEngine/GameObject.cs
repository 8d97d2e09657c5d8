// Stand-in for Unity's GameObject (no registry serves UnityEngine): components, activation, tags, layers and scene lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool activeSelfField = true;
        internal bool prefab;
        Transform tr;

        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that the project does not
        /// define is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Host.objects.Add(this);
        }

        public Transform transform => tr;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (tr.parentT is null || tr.parentT.gameObject.activeInHierarchy);
        // Gets lifecycle calls: active in the scene (not a prefab template), not destroyed.
        internal bool Live => !destroyed && !prefab && activeInHierarchy;
        public bool active { get => activeSelf; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (value != activeSelfField)
            {
                bool wasLive = Live;
                activeSelfField = value;
                Host.LiveChanged(this, wasLive);
            }
        }

        // Adds without lifecycle calls; a RectTransform replaces the Transform.
        internal Component Attach(Component c)
        {
            c.go = this;
            if (c is Transform t)
            {
                if (!(tr is null))
                {
                    t.localPosition = tr.localPosition;
                    t.localRotation = tr.localRotation;
                    t.localScale = tr.localScale;
                    t.parentT = tr.parentT;
                    if (!(t.parentT is null))
                    {
                        t.parentT.children[t.parentT.children.IndexOf(tr)] = t;
                    }
                    t.children.AddRange(tr.children);
                    t.children.ForEach(child => child.parentT = t);
                    tr.destroyed = true;
                    comps.Remove(tr);
                }
                tr = t;
                comps.Insert(0, t);
            }
            else
            {
                comps.Add(c);
                if (c is Collider col)
                {
                    Physics.all.Add(col);
                }
            }
            return c;
        }

        /// <summary>
        /// Unlike Unity, which runs Awake (and OnEnable where active) on the new component at once,
        /// this adds it with no lifecycle call.
        /// </summary>
        public Component AddComponent(Type type)
        {
            return Attach((Component)Activator.CreateInstance(type, true));
        }

        public Component GetComponent(Type type) => comps.Find(type.IsInstanceOfType);
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>()).ToArray();
        }

        // This object and every descendant, depth first.
        internal List<GameObject> Tree(List<GameObject> into = null)
        {
            into = into ?? new List<GameObject>();
            into.Add(this);
            foreach (Transform child in tr.children)
            {
                child.gameObject.Tree(into);
            }
            return into;
        }

        // Active scene objects only; "a/b" matches b under a, "/a/b" also needs a to be a root.
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in Host.objects)
            {
                Transform t = g.tr;
                int i = parts.Length - 1;
                while (i >= 0 && !(t is null) && t.gameObject.name == parts[i])
                {
                    t = t.parentT;
                    i--;
                }
                if (i < 0 && (!name.StartsWith("/") || t is null) && g.Live)
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null here, while Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Host.objects.Find(g => g.tag == tag && g.Live);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Host.objects.FindAll(g => g.tag == tag && g.Live).ToArray();
    }
}
