// Stand-in for Unity's player loop (no registry serves UnityEngine): Host runs scenes, frames, lifecycle messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly IEnumerator routine;
        int resumeFrame;
        double resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Due => Host.frame >= resumeFrame && Time.now >= resumeTime - Host.Eps;

        // Runs up to the next yield.
        internal void Step()
        {
            try
            {
                if (routine.MoveNext())
                {
                    resumeFrame = Host.frame + 1;
                    // Only WaitForSeconds delays by time; any other yielded value resumes on the
                    // next frame, so a yielded Coroutine is not waited on, unlike in Unity.
                    resumeTime = routine.Current is WaitForSeconds w ? Time.now + w.seconds : 0;
                    return;
                }
            }
            catch (Exception e)
            {
                Host.Report(e, owner.GetType().Name + " coroutine");
            }
            done = true;
        }
    }

    public static class Host
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static event Action<string> SceneLoaded;
        // Exceptions thrown by scripts; like Unity, each is printed to stderr and the frame goes on.
        public static readonly List<Exception> Errors = new List<Exception>();

        internal const double Eps = 1e-5;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static bool holding;
        internal static int frame;
        internal static string pendingLevel;
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, double time)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static void LoadScene(string name)
        {
            if (!Scenes.TryGetValue(name, out Action build))
            {
                throw new ArgumentException("No scene named " + name + " in Host.Scenes");
            }
            DestroyNow(objects.Concat(prefabs).Where(g => g.transform.parentT is null).ToList<Object>());
            foreach (IList list in new IList[] { objects, prefabs, Physics.all, toStart, coroutines, invokes, toDestroy })
            {
                list.Clear();
            }
            Physics.contacts.Clear();
            pendingLevel = null;
            Application.loadedLevelName = name;
            holding = true;
            try
            {
                build();
            }
            finally
            {
                holding = false;
            }
            foreach (GameObject g in objects.ToArray())
            {
                AwakeComponents(g);
            }
            SceneLoaded?.Invoke(name);
        }

        public static void Frame()
        {
            // Each frame lasts exactly fixedDeltaTime and runs FixedUpdate once; in Unity frame
            // time varies, and FixedUpdate may run zero or several times in a frame.
            Time.deltaTime = Time.fixedDeltaTime;
            Time.now += Time.deltaTime;
            frame++;
            Input.NextFrame();
            Phase("FixedUpdate");
            Physics.Step();
            Phase("Update");
            Array.ForEach(coroutines.ToArray(), Resume);
            coroutines.RemoveAll(c => c.done);
            RunInvokes();
            foreach (GameObject g in objects.ToArray())
            {
                for (int i = 0; i < g.comps.Count && g.Live; i++)
                {
                    Guard(g.comps[i].OnEngineFrame, g.comps[i], "OnEngineFrame");
                }
            }
            Phase("LateUpdate");
            GUI.Boxes.Clear();
            // OnGUI is sent once per frame here, whereas Unity calls it once per GUI event, such
            // as layout and repaint, so often several times a frame.
            Phase("OnGUI");
            while (toDestroy.Count > 0)
            {
                var batch = new List<Object>(toDestroy);
                toDestroy.Clear();
                DestroyNow(batch);
            }
            if (pendingLevel != null)
            {
                LoadScene(pendingLevel);
            }
        }

        public static GameObject MakePrefab(GameObject root)
        {
            root.transform.SetParent(null);
            bool wasLive = root.Live;
            SetPrefab(root, true);
            LiveChanged(root, wasLive);
            return root;
        }

        public static IEnumerable<GameObject> AllObjects() => objects.FindAll(g => !g.destroyed);

        // ---- lifecycle ----

        // Awake (once) and OnEnable for the components of one live object.
        internal static void AwakeComponents(GameObject go)
        {
            foreach (Component c in go.comps.ToArray())
            {
                if (!go.Live || c.destroyed)
                {
                    return;
                }
                if (!c.awoken)
                {
                    c.awoken = true;
                    Guard(c.OnEngineAwake, c, "OnEngineAwake");
                    Send(c, "Awake");
                    if (c is MonoBehaviour mb)
                    {
                        toStart.Add(mb);
                    }
                }
                if (c is Behaviour b && b.enabledField && !b.onEnabled && go.Live && !b.destroyed)
                {
                    b.onEnabled = true;
                    Send(b, "OnEnable");
                }
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.Live)
            {
                AwakeComponents(go);
                foreach (Transform child in go.transform.children.ToArray())
                {
                    ActivateTree(child.gameObject);
                }
            }
        }

        // After activeSelf, the parent or the prefab flag changed: activate, or disable and stop coroutines.
        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            if (!holding && go.Live && !wasLive)
            {
                ActivateTree(go);
            }
            else if (!holding && !go.Live && wasLive)
            {
                go.Tree().SelectMany(g => g.comps).ToList().ForEach(Disable);
            }
        }

        static void Disable(Component c)
        {
            if (c is Behaviour b && b.onEnabled)
            {
                b.onEnabled = false;
                Send(b, "OnDisable");
            }
            coroutines.ForEach(co => co.done |= ReferenceEquals(co.owner, c));
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!holding && b.awoken && b.go.Live && b.enabledField != b.onEnabled)
            {
                b.onEnabled = b.enabledField;
                Send(b, b.enabledField ? "OnEnable" : "OnDisable");
            }
        }

        internal static void SetPrefab(GameObject root, bool prefab)
        {
            foreach (GameObject g in root.Tree().Where(g => g.prefab != prefab))
            {
                g.prefab = prefab;
                (prefab ? objects : prefabs).Remove(g);
                (prefab ? prefabs : objects).Add(g);
            }
        }

        // GameObjects go with their hierarchy: OnDisable for all, then OnDestroy for all that were awoken, then they are gone.
        static void DestroyNow(List<Object> targets)
        {
            var gos = new HashSet<GameObject>(targets.OfType<GameObject>().Where(g => !g.destroyed).SelectMany(g => g.Tree()));
            var comps = gos.SelectMany(g => g.comps).Concat(targets.OfType<Component>().Where(c => !(c is Transform) && !c.destroyed)).Distinct().ToList();
            targets.ForEach(o => o.destroyed |= !(o is GameObject) && !(o is Component));
            comps.ForEach(Disable);
            comps.FindAll(c => c.awoken && !c.destroyed).ForEach(c => Send(c, "OnDestroy"));
            foreach (Component c in comps)
            {
                c.destroyed = true;
                c.go.comps.RemoveAll(x => ReferenceEquals(x, c));
            }
            foreach (GameObject g in gos)
            {
                g.destroyed = true;
                g.transform.parentT?.children.RemoveAll(t => ReferenceEquals(t, g.transform));
            }
            objects.RemoveAll(g => g.destroyed);
            prefabs.RemoveAll(g => g.destroyed);
            Physics.all.RemoveAll(c => c.destroyed);
        }

        // ---- messages ----

        static MethodInfo Method(Type type, string name, int argc)
        {
            if (!methods.TryGetValue((type, name, argc), out MethodInfo m))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; m is null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = Array.Find(t.GetMethods(flags), x => x.Name == name && x.GetParameters().Length == argc && !x.ContainsGenericParameters);
                }
                methods[(type, name, argc)] = m;
            }
            return m;
        }

        // Calls a script method by name, whatever its access; scripts only (MonoBehaviours).
        internal static bool Send(Component c, string method, params object[] args)
        {
            MethodInfo m = c is MonoBehaviour ? Method(c.GetType(), method, args.Length) : null;
            if (!(m is null))
            {
                // The return value is dropped, so a Start or other message written as an
                // IEnumerator never runs its body, whereas Unity runs such a Start as a coroutine.
                Guard(() => m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null), c, method);
            }
            return !(m is null);
        }

        static void Guard(Action action, Component c, string what)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e, c.GetType().Name + "." + what);
            }
        }

        internal static void Report(Exception e, string where)
        {
            Errors.Add(e);
            Console.Error.WriteLine("Exception in " + where + ": " + e);
        }

        // Start is due before the next FixedUpdate, Update or LateUpdate, for enabled behaviours of live objects.
        static void Phase(string method)
        {
            MonoBehaviour[] pending = toStart.ToArray();
            toStart.Clear();
            foreach (MonoBehaviour mb in pending.Where(mb => !mb.destroyed))
            {
                if (mb.go.Live && mb.enabledField)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
                else
                {
                    toStart.Add(mb);
                }
            }
            foreach (GameObject g in objects.ToArray())
            {
                SendToObject(g, method, true);
            }
        }

        // To the enabled (and, for updates, started) scripts of a live object.
        internal static void SendToObject(GameObject go, string method, bool startedOnly, params object[] args)
        {
            for (int i = 0; i < go.comps.Count && go.Live; i++)
            {
                if (go.comps[i] is MonoBehaviour mb && mb.enabledField && !mb.destroyed && (mb.started || !startedOnly))
                {
                    Send(mb, method, args);
                }
            }
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.go.Live)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        static void Resume(Coroutine c)
        {
            if (!c.done && c.Due)
            {
                c.Step();
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, Time.now + delay));

        static void RunInvokes()
        {
            var due = invokes.FindAll(i => Time.now >= i.time - Eps);
            invokes.RemoveAll(i => Time.now >= i.time - Eps);
            foreach (var i in due.Where(i => !i.target.destroyed && !Send(i.target, i.method)))
            {
                Console.Error.WriteLine("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }
    }
}
