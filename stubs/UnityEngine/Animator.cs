// Stand-in for Unity's Animator: one layer of timed states, transitions on parameters and animation
// events, from a RuntimeAnimatorController that the host builds in code.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public struct AnimatorStateInfo {
	public int nameHash;
	public float normalizedTime, length;
}

/// <summary>
/// Shared, never changed by an Animator. Build it fluently, e.g.
/// <c>new RuntimeAnimatorController("Idle").State("Idle", 1f, true).State("FadeOut", .5f)
/// .Event("FadeOut", 1f, "Dispose").Trans("*", "FadeOut", "FadeOut")</c>.
/// Event times are normalized (0..1 of the state). Transition conditions, comma-separated:
/// "Trig" (trigger set), "B=true"/"B=false" (bool), "I=1" / "I!=1" (int); from "*" = any state;
/// exit &gt;= 0 also needs normalizedTime &gt;= exit.
/// </summary>
public class RuntimeAnimatorController {
	internal class St { public string name; public int hash; public float length; public bool loop; public List<(float t, string m, object a)> ev = new(); }
	internal class Tr { public St from, to; public (int h, int kind, int v)[] cond; public float exit; }
	internal readonly Dictionary<string, St> states = new();
	internal readonly List<Tr> trans = new();
	readonly string def;
	internal St Default => states[def];

	public RuntimeAnimatorController(string defaultState) { def = defaultState; }

	public RuntimeAnimatorController State(string name, float length, bool loop = false) {
		states[name] = new St { name = name, hash = Animator.StringToHash("Base Layer." + name), length = length, loop = loop };
		return this;
	}

	public RuntimeAnimatorController Event(string state, float time, string method, object arg = null) {
		states[state].ev.Add((time, method, arg));
		return this;
	}

	// kind: 0 trigger, 1 bool, 2 int equals, 3 int not equals
	public RuntimeAnimatorController Trans(string from, string to, string when = null, float exit = -1f) {
		var conds = new List<(int, int, int)>();
		foreach (var c in (when ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
			int i = c.IndexOf('=');
			if (i < 0) { conds.Add((Animator.StringToHash(c), 0, 1)); continue; }
			bool not = c[i - 1] == '!';
			string n = c.Substring(0, not ? i - 1 : i).Trim(), v = c.Substring(i + 1).Trim();
			if (bool.TryParse(v, out bool b)) conds.Add((Animator.StringToHash(n), 1, b ? 1 : 0));
			else conds.Add((Animator.StringToHash(n), not ? 3 : 2, int.Parse(v)));
		}
		trans.Add(new Tr { from = from == "*" ? null : states[from], to = states[to], cond = conds.ToArray(), exit = exit });
		return this;
	}
}

public class Animator : Behaviour, IEngineTick {
	RuntimeAnimatorController ctrl;
	RuntimeAnimatorController.St cur;
	float time;
	bool fresh = true;
	// Parameters by hash (bools and set triggers as 1). Copied on first write by a clone, which
	// shares the dictionary after the engine's member-wise copy (the owner id then differs).
	Dictionary<int, int> prm = new();
	int prmOwner;

	public RuntimeAnimatorController runtimeAnimatorController {
		get => ctrl;
		set { ctrl = value; cur = null; time = 0; fresh = true; }
	}

	public static int StringToHash(string name) {
		uint h = 2166136261;
		foreach (char c in name) { h ^= c; h *= 16777619; }
		return h == 0 ? 1 : (int)h;
	}

	Dictionary<int, int> P() {
		if (prmOwner != GetInstanceID()) { prm = new Dictionary<int, int>(prm); prmOwner = GetInstanceID(); }
		return prm;
	}
	int Get(int h) => prm.TryGetValue(h, out int v) ? v : 0;

	public void SetTrigger(int id) => P()[id] = 1;
	public void SetTrigger(string name) => SetTrigger(StringToHash(name));
	public void SetBool(int id, bool value) => P()[id] = value ? 1 : 0;
	public bool GetBool(int id) => Get(id) != 0;
	public void SetInteger(int id, int value) => P()[id] = value;

	RuntimeAnimatorController.St Cur => cur ?? ctrl?.Default;

	public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
		var s = Cur;
		return s == null ? default : new AnimatorStateInfo { nameHash = s.hash, normalizedTime = time / s.length, length = s.length };
	}

	void IEngineTick.EngineTick(float deltaTime) {
		var s = Cur;
		if (s == null) return;
		cur = s;
		float t0 = time / s.length;
		time += deltaTime;
		float t1 = time / s.length;
		foreach (var e in s.ev) {
			for (int k = s.loop ? (int)Math.Floor(t0) : 0; k <= (s.loop ? (int)Math.Floor(t1) : 0); k++) {
				float at = e.t + k;
				if ((fresh ? at >= t0 : at > t0) && at <= t1) Fire(e.m, e.a);
			}
		}
		fresh = false;
		foreach (bool any in new[] { true, false })
			foreach (var tr in ctrl.trans) {
				if (any ? tr.from != null || tr.to == s : tr.from != s) continue;
				if (tr.exit >= 0 && t1 < tr.exit) continue;
				bool ok = true;
				foreach (var (h, kind, v) in tr.cond) {
					int p = Get(h);
					ok &= kind == 0 ? p != 0 : kind == 1 ? (p != 0) == (v != 0) : kind == 2 ? p == v : p != v;
				}
				if (!ok) continue;
				foreach (var c in tr.cond) if (c.kind == 0) P()[c.h] = 0;
				cur = tr.to; time = 0; fresh = true;
				return;
			}
	}

	// Like an animation event: the method of that name on every MonoBehaviour of this object,
	// private ones too, with the argument converted to its parameter (or none).
	void Fire(string method, object arg) {
		bool found = false;
		foreach (var mb in gameObject.GetComponents<MonoBehaviour>()) found |= Engine.Call(mb, method, arg);
		if (!found) Debug.LogWarning("AnimationEvent '" + method + "' on " + name + " has no receiver");
	}
}
}
