// Stand-in for the Unity player loop: scenes, Awake/OnEnable/Start, FixedUpdate, Update,
// coroutines, Invoke, end-of-frame destruction, Instantiate and application pause. The host
// drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done, endOfFrame;
		internal float until;
		internal int frame;
		internal Coroutine inner;
	}

	internal static class Engine {
		public const float frameTime = 1f / 60f, fixedTime = 0.02f;
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Object> toDestroy = new List<Object>();
		internal static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
		internal static readonly List<int> loadedScenes = new List<int>();
		static readonly List<KeyValuePair<int, bool>> pendingLoads = new List<KeyValuePair<int, bool>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static bool creatingPrefabs, deferAwake, quitRequested;
		static float fixedAccumulator;
		static bool inEndOfFrame;

		internal class Invocation {
			public MonoBehaviour owner; public string method; public float at, repeat;
			public Invocation(MonoBehaviour owner, string method, float at, float repeat) {
				this.owner = owner; this.method = method; this.at = at; this.repeat = repeat;
			}
		}

		// ---- messages ----
		internal static MethodInfo Method(Type type, string name) {
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return methods[key] = m;
		}

		/// <summary>Calls a message method by name, as Unity does; an exception is logged, not thrown.</summary>
		internal static bool Call(Object target, string name, object arg = null, bool passArg = false) {
			MethodInfo m = Method(target.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) {
				Type pt = ps[0].ParameterType;
				object value = passArg || arg != null ? arg : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null);
				if (value != null && pt.IsEnum && !pt.IsInstanceOfType(value)) value = Enum.ToObject(pt, value);
				else if (value != null && !pt.IsInstanceOfType(value) && value is IConvertible) value = Convert.ChangeType(value, pt);
				args = new[] { value };
			}
			try {
				object result = m.Invoke(target, args);
				if (result is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)result, name);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException);
			}
			return true;
		}

		internal static void LogException(Exception e) {
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		internal static IEnumerable<Transform> Descendants(Transform t) {
			yield return t;
			foreach (Transform c in t.children.ToArray())
				foreach (Transform d in Descendants(c)) yield return d;
		}

		// ---- life cycle ----
		internal static void Wake(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed) return;
			if (!mb.awoken) {
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable");
		}

		internal static HashSet<GameObject> ActiveNow(GameObject go) {
			return new HashSet<GameObject>(Descendants(go.transform).Select(t => t.gameObject).Where(g => g.activeInHierarchy));
		}

		/// <summary>OnEnable (Awake first) or OnDisable for whatever changed state under go.</summary>
		internal static void ActiveChanged(GameObject go, HashSet<GameObject> before) {
			foreach (Transform t in Descendants(go.transform).ToArray()) {
				GameObject g = t.gameObject;
				bool was = before.Contains(g);
				// Only enabled MonoBehaviours are woken, so a disabled one gets no Awake until it
				// is enabled, whereas Unity calls Awake on disabled scripts of an object that
				// becomes active.
				if (was && !g.activeInHierarchy) Disable(g);
				else if (!was && g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).enabled && g.activeInHierarchy) Wake(c);
			}
		}

		static void Disable(GameObject g) {
			foreach (Component c in g.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
				if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
			}
		}

		internal static void ScheduleDestroy(Object obj) { if (!toDestroy.Contains(obj)) toDestroy.Add(obj); }

		static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go == null) {
				Component c = (Component)obj;
				if (c is MonoBehaviour) {
					MonoBehaviour mb = (MonoBehaviour)c;
					if (mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Call(mb, "OnDisable");
					if (mb.awoken) Call(mb, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				return;
			}
			foreach (Transform t in Descendants(go.transform).ToArray())
				if (t.gameObject.activeInHierarchy) Disable(t.gameObject);
			foreach (Transform t in Descendants(go.transform).Reverse().ToArray()) {
				foreach (Component c in t.gameObject.components.ToArray()) {
					if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Call(c, "OnDestroy");
					c.destroyed = true;
				}
				t.gameObject.destroyed = true;
				live.Remove(t.gameObject);
			}
			if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name) {
			Coroutine co = new Coroutine { owner = owner, routine = routine, methodName = name };
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co) {
			if (co.done) return;
			bool more;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				LogException(e);
				more = false;
			}
			if (!more) { co.done = true; return; }
			object y = co.routine.Current;
			co.frame = Time.frameCount;
			co.endOfFrame = y is WaitForEndOfFrame;
			if (co.endOfFrame && inEndOfFrame) co.frame++;
			co.until = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0f;
			co.inner = y as Coroutine;
		}

		static void RunCoroutines(bool endOfFrame) {
			inEndOfFrame = endOfFrame;
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (co.endOfFrame != endOfFrame) continue;
				if (endOfFrame ? co.frame > Time.frameCount : co.frame >= Time.frameCount) continue;
				if (co.inner != null && !co.inner.done) continue;
				if (Time.time < co.until) continue;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
			inEndOfFrame = false;
		}

		// ---- instantiate ----
		internal static Object Clone(Object original, Action<Transform> place) {
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			bool wasPrefabMode = creatingPrefabs;
			creatingPrefabs = false;
			GameObject copy = CloneTree(src.transform, null, map).gameObject;
			creatingPrefabs = wasPrefabMode;
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Value is Component && !(pair.Value is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			if (place != null) place(copy.transform);
			ActiveChanged(copy, new HashSet<GameObject>());
			return map[original];
		}

		static Transform CloneTree(Transform t, Transform parent, Dictionary<Object, Object> map) {
			GameObject g = t.gameObject;
			GameObject n = new GameObject(g.name, t is RectTransform);
			n.active = g.active; n.layer = g.layer; n.tag = g.tag; n.isStatic = g.isStatic;
			Transform nt = n.transform;
			nt.localPosition = t.localPosition; nt.localRotation = t.localRotation; nt.localScale = t.localScale;
			if (t is RectTransform) ((RectTransform)nt).screenRect = ((RectTransform)t).screenRect;
			nt.parentT = parent;
			if (parent != null) parent.children.Add(nt);
			map[g] = n; map[t] = nt;
			foreach (Component c in g.components.Skip(1)) {
				Component nc = c.GetType().Assembly == typeof(Engine).Assembly
					? (Component)MemberwiseCopy(c) : (Component)Activator.CreateInstance(c.GetType());
				nc.NewId();
				nc.destroyed = false;
				if (nc is MonoBehaviour) { ((MonoBehaviour)nc).awoken = false; ((MonoBehaviour)nc).started = false; }
				n.Attach(nc);
				map[c] = nc;
			}
			foreach (Transform child in t.children) CloneTree(child, nt, map);
			return nt;
		}

		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object MemberwiseCopy(object o) { return memberwise.Invoke(o, null); }

		/// <summary>
		/// Engine components keep all their state; game scripts get their serialised (public) fields.
		/// References into the copied hierarchy point at the copies, and lists and arrays are new.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
			for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
				// For game script types only public fields are copied, of any type, so a private
				// [SerializeField] field keeps its constructor value and a public [NonSerialized]
				// one is copied anyway, the reverse of Unity's serialised clone.
				BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly
					| (engineType || t.Assembly == typeof(Engine).Assembly ? BindingFlags.NonPublic : 0);
				foreach (FieldInfo f in t.GetFields(flags)) {
					if (f.IsInitOnly) continue;
					if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Behaviour)) {
						if (f.FieldType == typeof(bool) && f.DeclaringType == typeof(Behaviour)) f.SetValue(to, f.GetValue(from));
						continue;
					}
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		internal static object Remap(object value, Dictionary<Object, Object> map) {
			if (value == null) return null;
			Object o = value as Object;
			if (o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : value; }
			Array arr = value as Array;
			if (arr != null) {
				Array copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(Remap(item, map));
				return list;
			}
			// Delegates and closures are copied and pointed at the clones; Unity does not
			// serialise delegate fields, so its clones would not carry these listeners.
			Delegate d = value as Delegate;
			if (d != null) return RemapDelegate(d, map);
			if (type.Namespace == "UnityEngine.Events" && !type.IsValueType) {
				object copy = MemberwiseCopy(value);
				for (Type t = type; t != null; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(copy, Remap(f.GetValue(copy), map));
				return copy;
			}
			return value;
		}

		/// <summary>Listeners wired to a prefab's objects are rewired to the copies, closures included.</summary>
		static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map) {
			Delegate[] parts = d.GetInvocationList();
			if (parts.Length > 1) return Delegate.Combine(parts.Select(p => RemapDelegate(p, map)).ToArray());
			object target = d.Target;
			if (target == null) return d;
			object newTarget;
			if (target is Object) newTarget = Remap(target, map);
			else {
				newTarget = MemberwiseCopy(target);
				foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(newTarget, Remap(f.GetValue(target), map));
			}
			return Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
		}

		// ---- scenes ----
		internal static void RequestLoad(int index, bool additive) { pendingLoads.Add(new KeyValuePair<int, bool>(index, additive)); }

		internal static void LoadNow(int index, bool additive) {
			if (!additive) {
				foreach (GameObject go in live.Where(g => g.transform.parentT == null && !g.keep).ToArray()) DestroyNow(go);
				loadedScenes.Clear();
			}
			loadedScenes.Add(index);
			int first = live.Count;
			deferAwake = true;
			try {
				sceneBuilders[index]();
			} finally {
				deferAwake = false;
			}
			// As when activating, disabled scripts in the new scene are not awoken here, unlike
			// Unity.
			foreach (GameObject go in live.Skip(first).ToArray())
				foreach (Component c in go.components.ToArray())
					if (go.activeInHierarchy && c is MonoBehaviour && ((MonoBehaviour)c).enabled) Wake(c);
		}

		// ---- frame ----
		internal static void Step() {
			// Every frame lasts exactly frameTime of game time, so FixedUpdate runs about five
			// times every six frames, where Unity measures each real frame.
			Time.Advance(frameTime);
			foreach (MonoBehaviour mb in Behaviours()) {
				if (mb.started || !mb.awoken || !mb.isActiveAndEnabled || mb.destroyed) continue;
				mb.started = true;
				Call(mb, "Start");
			}
			fixedAccumulator += frameTime;
			while (fixedAccumulator >= fixedTime) {
				fixedAccumulator -= fixedTime;
				Broadcast("FixedUpdate");
			}
			Broadcast("Update");
			RunCoroutines(false);
			foreach (Invocation inv in invokes.ToArray()) {
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (Time.time < inv.at || !inv.owner.isActiveAndEnabled) continue;
				if (inv.repeat < 0f) invokes.Remove(inv); else inv.at += inv.repeat;
				Call(inv.owner, inv.method);
			}
			foreach (IEngineTick tick in Object.FindObjectsOfType<Component>().OfType<IEngineTick>().ToArray())
				if (!((Object)tick).destroyed) tick.EngineTick(frameTime);
			Broadcast("LateUpdate");
			RunCoroutines(true);
			while (toDestroy.Count > 0) {
				Object o = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			while (pendingLoads.Count > 0) {
				KeyValuePair<int, bool> load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				LoadNow(load.Key, load.Value);
			}
			Input.EndFrame();
		}

		static MonoBehaviour[] Behaviours() { return Object.FindObjectsOfType<MonoBehaviour>(); }

		static void Broadcast(string message) {
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, message);
		}

		internal static void Pause(bool paused) {
			foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationPause", paused, true);
		}

		/// <summary>Ends every object, as the player does when the application quits.</summary>
		internal static void Shutdown() {
			// No OnApplicationQuit message is sent before the roots are destroyed, unlike Unity,
			// which sends it to every game object first.
			foreach (GameObject go in live.Where(g => g.transform.parentT == null).ToArray()) DestroyNow(go);
			PlayerPrefs.Save();
		}
	}
}
