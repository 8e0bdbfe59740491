// Stand-in for Unity's player loop: the one scene, its frames, the messages it sends by name,
// coroutines, delayed destruction and Instantiate's cloning. Tests and the example drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float until, int frame)> coroutines =
            new List<(MonoBehaviour, IEnumerator, float, int)>();
        private static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool loaded;
        private static int frameCount;
        private static float fixedTime;

        // A prefab: an object outside the scene, for Instantiate to clone.
        public static GameObject NewPrefab(string name) => new GameObject(name, false);

        // One frame: fixed steps each followed by a physics step, then Update, coroutines,
        // LateUpdate and the destroys that are due. The first frame loads the scene (Awake, OnEnable).
        public static void Frame(float dt = 1f / 60f)
        {
            if (!loaded)
                foreach (var go in scene.Where(g => g.activeInHierarchy).ToList())
                    foreach (var c in go.components.ToList()) Wake(c);
            loaded = true;
            frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            while (fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Each("Update");
            foreach (var co in coroutines.ToList())
            {
                if (co.frame == frameCount || Time.time + 1e-5f < co.until) continue;
                coroutines.Remove(co);
                if (co.owner != null && co.owner.gameObject.activeInHierarchy) Advance(co.owner, co.routine);
            }
            Each("LateUpdate");
            Input.EndFrame();
            foreach (var d in destroys.Where(d => d.at <= Time.time + 1e-5f).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++) Frame();
        }

        // Clears the scene between tests: everything is destroyed as at the end of a frame.
        public static void Reset()
        {
            foreach (var go in scene.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            scene.Clear();
            coroutines.Clear();
            destroys.Clear();
            loaded = false;
            Time.time = fixedTime = 0f;
            Physics2D.touching.Clear();
        }

        internal static IEnumerable<T> Live<T>() =>
            scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        internal static void Send(Component c, string message, object arg = null)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return;
            try { method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null); }
            catch (Exception e) { Debug.LogError(e); }
        }

        private static void Each(string message)
        {
            foreach (var b in Live<Behaviour>())
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                if (!b.started) { b.started = true; Send(b, "Start"); }
                Send(b, message);
            }
        }

        internal static void Wake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.destroyed) Send(c, "OnEnable");
        }

        internal static void SetLive(GameObject go, bool live)
        {
            if (!loaded) return;
            foreach (var c in go.components.ToList())
                if (live && !c.awoken) Wake(c);
                else if (c.awoken && c is Behaviour b && b.enabled) Send(c, live ? "OnEnable" : "OnDisable");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine) => Advance(owner, routine);

        private static void Advance(MonoBehaviour owner, IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            // Any yielded value other than WaitForSeconds, null included, resumes on the next
            // frame. Unity instead runs a yielded IEnumerator or Coroutine as a nested routine.
            float until = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            coroutines.Add((owner, routine, until, frameCount));
        }

        internal static void Destroy(Object obj, float t) => destroys.Add((obj, Time.time + t));

        private static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject root)
            {
                var tree = root.transform.Subtree().Select(t => t.gameObject).ToList();
                foreach (var c in tree.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList())
                    if (c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
                foreach (var c in tree.SelectMany(g => g.components).ToList())
                    if (c.awoken) Send(c, "OnDestroy");
                root.transform.parent = null;
                foreach (var go in tree)
                {
                    go.components.ForEach(c => c.destroyed = true);
                    go.destroyed = true;
                    scene.Remove(go);
                }
            }
            else if (obj is Component c)
            {
                if (c.awoken && c is Behaviour b && b.isActiveAndEnabled) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        // Instantiate: every component and its field values are copied, and references that
        // pointed inside the original point inside the clone. The clone wakes at once.
        internal static GameObject Clone(GameObject original, (Vector3 position, Quaternion rotation)? place)
        {
            var map = new Dictionary<Object, Object>();
            var originals = original.transform.Subtree().Select(t => t.gameObject).ToList();
            foreach (var old in originals)
            {
                var copy = new GameObject(old.name, false);
                map[old] = copy;
                map[old.transform] = copy.transform;
                foreach (var c in old.components.Where(c => !(c is Transform)))
                {
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.components.Add(n);
                    map[c] = n;
                }
            }
            foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);

            var clones = originals.Select(o => (GameObject)map[o]).ToList();
            var root = clones[0];
            root.name = original.name + "(Clone)";
            root.transform.parent = null;
            foreach (var go in clones.Skip(1)) go.transform.parent.children.Add(go.transform);
            if (place is var (position, rotation)) { root.transform.position = position; root.transform.rotation = rotation; }
            foreach (var go in clones) { go.inScene = true; scene.Add(go); }
            foreach (var go in clones.Where(g => g.activeInHierarchy))
                foreach (var c in go.components.ToList()) Wake(c);
            return root;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Remap(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }
}
