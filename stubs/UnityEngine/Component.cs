// Stand-in for Unity's Component, Behaviour and MonoBehaviour (no registry serves UnityEngine): the parts scripts derive from.
using System;
using System.Collections;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }

        public override string name
        {
            get => go is null ? base.name : go.name;
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        // Engine hooks for the built-in components: once with Awake, and each frame between Update and LateUpdate.
        internal virtual void OnEngineAwake()
        {
        }

        internal virtual void OnEngineFrame()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool onEnabled;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value != enabledField)
                {
                    enabledField = value;
                    Host.EnabledChanged(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time);
        /// <summary>
        /// Writes to standard error in this stub; Unity's print goes through Debug.Log.
        /// </summary>
        public static void print(object message) => Console.Error.WriteLine(message);
    }
}
