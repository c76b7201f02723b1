// Stand-in for the Unity engine (part 3: the runtime): scenes, the life cycle of MonoBehaviours, the frame loop,
// coroutines, Invoke, Destroy and Instantiate with Unity's serializer rules. Internal; Engine.cs is the public face.
// Written for this project from the callers in src/; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable SYSLIB0050 // the Serializable and NonSerialized flags: Unity reads them too

namespace UnityEngine
{
    /// <summary>
    /// Holds all engine state in static fields and moves it forward only when Frame is called. Each
    /// frame runs pending Starts, fixed steps, Update, LateUpdate, coroutines, Invoke calls and
    /// queued destroys, in that order. Scene loads, activation and destruction all work on the same
    /// shared lists, and Reset clears them between runs. Nothing here runs on its own clock or
    /// thread, unlike Unity's player loop.
    /// </summary>
    internal static class Runtime
    {
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const double Eps = 1e-7;

        // Scenes and objects
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static int sceneIndex = -1;
        internal static int pendingLoad = -1;
        internal static bool building;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<(Object obj, double when)> destroyQueue = new List<(Object, double)>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();

        // Time
        internal static double time, fixedTime;
        internal static float deltaTime = 0.02f, fixedDeltaTime = 0.02f;
        internal static long frameCount;
        internal static bool inFrame, inFixed;

        // Coroutines and Invoke
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        sealed class Invocation { public MonoBehaviour owner; public string name; public MethodInfo method; public double when; }
        static readonly List<Invocation> invocations = new List<Invocation>();

        // Everything else the stand-in-only controls need
        internal static bool quitCalled;
        internal static Action beforeFrame;
        internal static readonly List<string> errors = new List<string>();
        internal static GameObject[] pointerObjects = Array.Empty<GameObject>();

        internal static bool IsLive(GameObject go) => !go.destroyed && go.activeInHierarchy && !go.IsPrefabPart;

        internal static void Record(Exception ex)
        {
            if (ex is TargetInvocationException { InnerException: not null } tie) ex = tie.InnerException;
            Debug.LogException(ex);
        }

        // ---------- hierarchy ----------

        internal static void AddRoot(GameObject go) => roots.Add(go);

        internal static GameObject NewPrefab(string name, GameObject parent)
        {
            var go = new GameObject(name, false);
            if (parent is null) { go.isPrefabRoot = true; prefabs.Add(go); }
            else { go.transform.parentTransform = parent.transform; parent.transform.children.Add(go.transform); }
            return go;
        }

        internal static void Reparent(Transform t, Transform p)
        {
            GameObject go = t.owner;
            bool was = IsLive(go);
            if (t.parentTransform is not null) t.parentTransform.children.Remove(t); else roots.Remove(go);
            t.parentTransform = p;
            if (p is not null) p.children.Add(t); else if (!go.isPrefabRoot) roots.Add(go);
            LiveChanged(go, was);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfFlag == value) return;
            bool was = IsLive(go);
            go.activeSelfFlag = value;
            LiveChanged(go, was);
        }

        static void LiveChanged(GameObject go, bool was)
        {
            if (building) return;
            bool now = IsLive(go);
            if (was && !now) Deactivate(go);
            else if (!was && now) Activate(go);
        }

        // Depth first, self first, in hierarchy order.
        internal static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(go.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.owner;
                for (int i = t.children.Count - 1; i >= 0; i--)
                    if (includeInactive || t.children[i].owner.activeSelfFlag) stack.Push(t.children[i]);
            }
        }

        static List<MonoBehaviour> BehavioursIn(GameObject go, bool includeInactive) =>
            Walk(go, includeInactive).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        internal static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                bool absolute = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/', 2);
                IEnumerable<GameObject> starts = absolute ? roots.ToList() : roots.ToList().SelectMany(r => Walk(r, false));
                foreach (GameObject s in starts)
                {
                    if (s.name != parts[0]) continue;
                    Transform t = parts.Length > 1 ? s.transform.Find(parts[1]) : s.transform;
                    if (t is not null && t.owner.activeInHierarchy) return t.owner;
                }
                return null;
            }
            foreach (GameObject r in roots.ToList())
                foreach (GameObject o in Walk(r, false))
                    if (o.name == name) return o;
            return null;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException($"{type} is not a component type");
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) is null) AddComponent(go, req.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) UpgradeToRect(go);
                return go.transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            go.components.Add(c);
            FillDefaults(c);
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (!building && IsLive(go)) { Awaken(b); Enable(b); }
            }
            return c;
        }

        static void UpgradeToRect(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { owner = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform is not null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (Transform c in old.children) { c.parentTransform = rt; rt.children.Add(c); }
            old.children.Clear();
            go.components[0] = rt;
            go.SetTransform(rt);
            old.destroyed = true;
        }

        // ---------- life cycle ----------

        static readonly string[] MessageNames = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        const int AwakeMsg = 0, OnEnableMsg = 1, StartMsg = 2, FixedUpdateMsg = 3, UpdateMsg = 4, LateUpdateMsg = 5, OnDisableMsg = 6, OnDestroyMsg = 7;
        static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo FindMethod(Type type, string name, Type stopAt)
        {
            for (Type t = type; t is not null && t != stopAt; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, AllInstance, null, Type.EmptyTypes, null);
                if (m is not null) return m;
            }
            return null;
        }

        static MethodInfo[] Messages(Type type)
        {
            if (!messageCache.TryGetValue(type, out MethodInfo[] found))
                messageCache[type] = found = MessageNames.Select(n => FindMethod(type, n, typeof(MonoBehaviour))).ToArray();
            return found;
        }

        static void Call(MonoBehaviour b, int msg)
        {
            if (b.messages is null)
            {
                MethodInfo[] ms = Messages(b.GetType());
                b.messages = new Action[ms.Length];
                for (int i = 0; i < ms.Length; i++)
                    if (ms[i] is not null && ms[i].ReturnType == typeof(void))
                        b.messages[i] = (Action)Delegate.CreateDelegate(typeof(Action), b, ms[i]);
            }
            Action a = b.messages[msg];
            if (msg == StartMsg && a is null && Messages(b.GetType())[StartMsg] is MethodInfo m && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                a = () => StartCoroutine(b, (IEnumerator)m.Invoke(b, null));
            if (a is null) return;
            try { a(); } catch (Exception ex) { Record(ex); }
        }

        static void Awaken(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed || !IsLive(b.owner)) return;
            b.awoken = true;
            Call(b, AwakeMsg);
        }

        static void Enable(MonoBehaviour b)
        {
            if (b.running || !b.awoken || b.destroyed || !b.enabled || !IsLive(b.owner)) return;
            b.running = true;
            Call(b, OnEnableMsg);
            if (!b.started) pendingStart.Add(b);
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b.running) return;
            b.running = false;
            Call(b, OnDisableMsg);
        }

        // Awake on every component of the newly live objects, then OnEnable on the enabled ones; audio sources
        // that play on awake start.
        internal static void Activate(params GameObject[] tops)
        {
            List<GameObject> objects = tops.SelectMany(t => Walk(t, false)).ToList();
            List<MonoBehaviour> list = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in list) Awaken(b);
            foreach (MonoBehaviour b in list) Enable(b);
            foreach (AudioSource a in objects.SelectMany(o => o.components.OfType<AudioSource>()))
                if (a.playOnAwake && IsLive(a.gameObject)) a.Play();
        }

        static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour b in BehavioursIn(go, true))
            {
                Disable(b);
                StopCoroutines(b, c => true);
            }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (building) return;
            if (b.enabled) { Awaken(b); Enable(b); } else Disable(b);
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour b in list)
                    if (b.running && !b.started && !b.destroyed) { b.started = true; Call(b, StartMsg); }
            }
        }

        static void Broadcast(int msg)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.running && b.started && !b.destroyed) Call(b, msg);
        }

        // ---------- frames and scenes ----------

        internal static void Frame(float dt)
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame called from inside a frame");
            inFrame = true;
            try
            {
                frameCount++;
                if (pendingLoad >= 0) LoadNow();
                Input.NextFrame();
                time += dt;
                deltaTime = dt;
                if (beforeFrame is not null)
                    foreach (Action h in beforeFrame.GetInvocationList())
                        try { h(); } catch (Exception ex) { Record(ex); }
                RunStarts();
                // Runs as many fixed steps as the elapsed time needs, with no upper limit per
                // frame. Unity instead caps this catch-up through Time.maximumDeltaTime.
                while (fixedTime + fixedDeltaTime <= time + Eps)
                {
                    fixedTime += fixedDeltaTime;
                    inFixed = true;
                    try { RunStarts(); Broadcast(FixedUpdateMsg); } finally { inFixed = false; }
                }
                RunStarts(); Broadcast(UpdateMsg);
                RunStarts(); Broadcast(LateUpdateMsg);
                // Coroutines resume here, after LateUpdate. In Unity, coroutines that yielded null
                // or a WaitForSeconds resume between Update and LateUpdate.
                RunCoroutines();
                RunInvocations();
                ProcessDestroys();
            }
            finally { inFrame = false; }
            if (pendingLoad >= 0) LoadNow();
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingLoad = index;
        }

        static void LoadNow()
        {
            int index = pendingLoad;
            pendingLoad = -1;
            foreach (GameObject r in roots.ToList()) DestroyTree(r);
            destroyQueue.RemoveAll(e => !Object.Alive(e.obj));
            sceneIndex = index;
            building = true;
            try { scenes[index].build?.Invoke(); }
            finally { building = false; }
            var fresh = roots.ToList();
            foreach (GameObject r in fresh)
                foreach (GameObject o in Walk(r, true))
                    foreach (Component c in o.components) FillDefaults(c);
            Activate(fresh.ToArray());
        }

        // ---------- coroutines and Invoke ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine is null) throw new NullReferenceException("routine is null");
            if (owner.owner is null || owner.destroyed || !IsLive(owner.owner))
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine up to its next wait.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Record(ex); co.done = true; return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                co.resumeFrame = frameCount + 1;
                co.resumeTime = 0;
                // Only nested enumerators, Coroutine and WaitForSeconds get special handling here,
                // and any other yield instruction waits one frame. So WaitForEndOfFrame, which
                // Unity resumes at the end of the same frame, and WaitForFixedUpdate, which Unity
                // resumes after the next fixed step, both behave differently here.
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other: co.waitFor = other; return;
                    case WaitForSeconds w: co.resumeTime = time + w.seconds; return;
                    default: return; // null or anything else: the next frame
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !IsLive(co.owner.owner)) { co.done = true; continue; }
                if (frameCount < co.resumeFrame || time < co.resumeTime - Eps) continue;
                if (co.waitFor is not null && !co.waitFor.done) continue;
                co.waitFor = null;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner) && !co.done && which(co)) co.done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
        {
            MethodInfo m = FindMethod(owner.GetType(), name, typeof(object));
            if (m is null) { Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{name} couldn't be called."); return; }
            invocations.Add(new Invocation { owner = owner, name = name, method = m, when = time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name) =>
            invocations.RemoveAll(i => ReferenceEquals(i.owner, owner) && (name is null || i.name == name));

        static void RunInvocations()
        {
            foreach (Invocation inv in invocations.ToArray())
            {
                if (time < inv.when - Eps || !invocations.Remove(inv) || inv.owner.destroyed) continue;
                try { inv.method.Invoke(inv.owner, null); } catch (Exception ex) { Record(ex); }
            }
        }

        // ---------- Destroy ----------

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj is null) return;
            destroyQueue.Add((obj, time + delay));
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = destroyQueue.Where(e => e.when <= time + Eps).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(e => e.when <= time + Eps);
                foreach (var e in due) DestroyNow(e.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyTree(go); break;
                case Transform: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c:
                    if (c is MonoBehaviour b) { Disable(b); if (b.awoken) Call(b, OnDestroyMsg); Forget(b); }
                    c.owner.components.Remove(c);
                    c.destroyed = true;
                    break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            List<GameObject> objects = Walk(go, true).ToList();
            List<MonoBehaviour> list = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in list) Disable(b);
            foreach (MonoBehaviour b in list) if (b.awoken) Call(b, OnDestroyMsg);
            Transform t = go.transform;
            if (t.parentTransform is not null) t.parentTransform.children.Remove(t); else roots.Remove(go);
            t.parentTransform = null;
            foreach (GameObject o in objects) { o.destroyed = true; foreach (Component c in o.components) c.destroyed = true; }
            foreach (MonoBehaviour b in list) Forget(b);
        }

        static void Forget(MonoBehaviour b)
        {
            b.running = false;
            StopCoroutines(b, c => true);
            CancelInvoke(b, null);
        }

        // ---------- Instantiate and the serializer ----------

        // Copies the hierarchy and its components' serialized fields; references into the copied hierarchy point
        // at the copies. The copy is a scene root placed where the original is, or at the pose given.
        internal static Object Clone(Object original, (Vector3 pos, Quaternion rot)? pose)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerialized(original, asset, null, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(object from, object to)>();
            GameObject copy = CloneTree(src, map, pairs);
            copy.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs) CopySerialized(from, to, map, 0);

            Transform ct = copy.transform, st = src.transform;
            (ct.localPosition, ct.localRotation) = pose ?? (st.position, st.rotation);
            if (st.parentTransform is not null) ct.localScale = st.lossyScale;
            roots.Add(copy);
            if (!building && IsLive(copy)) Activate(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(object, object)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.owner = go;
                go.components.Add(n);
                if (n is MonoBehaviour b) behaviours.Add(b);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.owner, map, pairs);
                cc.transform.parentTransform = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        // Unity serializes public fields and [SerializeField] ones whose type it can store; the rest keep the
        // values that the constructor and field initializers give.
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t is not null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AllInstance))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Storable(f.FieldType, 0))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool Storable(Type t, int depth)
        {
            if (depth > 7) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t == typeof(object)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && Storable(t.GetElementType(), depth + 1);
            if (IsList(t)) { Type e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && Storable(e, depth + 1); }
            // Accepts every struct, so Clone copies any struct field. Unity stores only its
            // built-in value types and structs marked [Serializable], and leaves other struct
            // fields out of Instantiate's copy.
            if (t.IsValueType) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly
                && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) is not null;
        }

        static void CopySerialized(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }

        static object CopyValue(object v, Type type, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return DefaultFor(type, depth);
                case Object o: return map is not null && map.TryGetValue(o, out object m) ? m : o;
                case string: return v;
                case Array a:
                    Type et = a.GetType().GetElementType();
                    Array na = Array.CreateInstance(et, a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
                    return na;
                case IList list when IsList(v.GetType()):
                    Type lt = v.GetType().GetGenericArguments()[0];
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) nl.Add(CopyValue(item, lt, map, depth + 1));
                    return nl;
            }
            if (v.GetType().IsValueType || depth > 7) return v;
            // Creates the copy from the value's runtime type, so a derived instance held in a
            // base-typed field stays derived. Unity's serializer, without [SerializeReference],
            // stores such a field as its declared type.
            object n = Activator.CreateInstance(v.GetType(), true);
            CopySerialized(v, n, map, depth + 1);
            return n;
        }

        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth > 7) return null;
            object n = Activator.CreateInstance(t, true);
            FillDefaults(n, depth + 1);
            return n;
        }

        // Unity's serializer never leaves a serialized string, array, list or serializable class null.
        internal static void FillDefaults(object o) => FillDefaults(o, 0);
        static void FillDefaults(object o, int depth)
        {
            foreach (FieldInfo f in SerializedFields(o.GetType()))
                if (!f.FieldType.IsValueType && f.GetValue(o) is null && DefaultFor(f.FieldType, depth) is object d)
                    f.SetValue(o, d);
        }

        internal static void SetField(object target, string fieldName, object value)
        {
            FieldInfo f = null;
            for (Type t = target.GetType(); t is not null && f is null; t = t.BaseType)
                f = t.GetField(fieldName, AllInstance);
            if (f is null) throw new MissingFieldException(target.GetType().FullName, fieldName);
            Type ft = f.FieldType;
            if (value is not null && !ft.IsInstanceOfType(value))
            {
                if (value is IEnumerable items && (ft.IsArray || IsList(ft)))
                {
                    Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                    var tmp = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                    foreach (object item in items) tmp.Add(item);
                    if (ft.IsArray) { Array arr = Array.CreateInstance(et, tmp.Count); tmp.CopyTo(arr, 0); value = arr; }
                    else value = tmp;
                }
                else value = Convert.ChangeType(value, ft.IsEnum ? Enum.GetUnderlyingType(ft) : ft);
                if (ft.IsEnum) value = Enum.ToObject(ft, value);
            }
            f.SetValue(target, value);
        }

        // ---------- reset ----------

        internal static void Reset()
        {
            foreach (GameObject r in roots.Concat(prefabs))
                foreach (GameObject o in Walk(r, true)) { o.destroyed = true; foreach (Component c in o.components) c.destroyed = true; }
            foreach (MonoBehaviour b in behaviours) b.destroyed = true;
            roots.Clear(); prefabs.Clear(); behaviours.Clear(); pendingStart.Clear(); destroyQueue.Clear();
            coroutines.Clear(); invocations.Clear(); scenes.Clear(); resources.Clear(); errors.Clear();
            sceneIndex = pendingLoad = -1;
            building = inFrame = inFixed = quitCalled = false;
            time = fixedTime = 0; frameCount = 0;
            deltaTime = fixedDeltaTime = 0.02f;
            beforeFrame = null;
            pointerObjects = Array.Empty<GameObject>();
            Input.ResetState();
            PlayerPrefs.DeleteAll();
            Screen.ResetState();
            Random.InitState(0);
            EventSystems.EventSystem.ResetState();
        }
    }
}
