// Stand-in for Unity's physics queries: box and mesh colliders, turned into world-space triangles
// from the current transforms at each query, tested with exact point/segment/triangle distances.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

public class Collider : Component {
	public bool enabled { get; set; } = true;
	// Appends this collider's world-space triangles (three corners each), degenerate ones left out.
	internal virtual void Triangles(List<Vector3> t) { }
	internal static void AddTri(List<Vector3> t, Vector3 a, Vector3 b, Vector3 c) {
		Vector3 e1 = b - a, e2 = c - a;
		if (Vector3.Cross(e1, e2).sqrMagnitude <= 1e-10f * e1.sqrMagnitude * e2.sqrMagnitude) return;
		t.Add(a); t.Add(b); t.Add(c);
	}
}

public class BoxCollider : Collider {
	public Vector3 center = Vector3.zero;
	public Vector3 size = Vector3.one;
	// The six faces as corner quads; corner i has +x when bit 0 is set, +y bit 1, +z bit 2.
	static readonly int[] faces = { 0, 2, 6, 4, 1, 3, 7, 5, 0, 1, 5, 4, 2, 3, 7, 6, 0, 1, 3, 2, 4, 5, 7, 6 };
	internal override void Triangles(List<Vector3> t) {
		Transform tr = transform;
		Vector3 h = size * 0.5f;
		Vector3[] w = new Vector3[8];
		for (int i = 0; i < 8; i++)
			w[i] = tr.TransformPoint(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
		for (int f = 0; f < faces.Length; f += 4) {
			AddTri(t, w[faces[f]], w[faces[f + 1]], w[faces[f + 2]]);
			AddTri(t, w[faces[f]], w[faces[f + 2]], w[faces[f + 3]]);
		}
	}
}

public class MeshCollider : Collider {
	public Mesh sharedMesh;
	internal override void Triangles(List<Vector3> t) {
		Mesh m = sharedMesh;
		if (m == null) {
			MeshFilter f = GetComponent<MeshFilter>();
			if (f != null) m = f.sharedMesh;
		}
		if (m == null) return;
		Vector3[] v = m.vertices;
		int[] ix = m.triangles;
		Transform tr = transform;
		Vector3[] w = new Vector3[v.Length];
		for (int i = 0; i < v.Length; i++) w[i] = tr.TransformPoint(v[i]);
		for (int i = 0; i + 2 < ix.Length; i += 3) AddTri(t, w[ix[i]], w[ix[i + 1]], w[ix[i + 2]]);
	}
}

public struct RaycastHit {
	public Vector3 point, normal;
	public float distance;
	public Collider collider;
	public Transform transform => collider != null ? collider.transform : null;
}

public static class Physics {
	public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
		hitInfo = new RaycastHit();
		bool any = false;
		Vector3 o = ray.origin, d = ray.direction.normalized;
		foreach (var (col, t) in Colliders(layerMask))
			for (int i = 0; i < t.Count; i += 3)
				if (RayTri(o, d, t[i], t[i + 1], t[i + 2], out float s) && s <= maxDistance && (!any || s < hitInfo.distance)) {
					Vector3 n = Vector3.Cross(t[i + 1] - t[i], t[i + 2] - t[i]).normalized;
					hitInfo = new RaycastHit { collider = col, distance = s, point = o + d * s, normal = Vector3.Dot(n, d) > 0 ? -n : n };
					any = true;
				}
		return any;
	}

	public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) {
		List<RaycastHit> hits = Cast(ray.origin, ray.origin, radius, ray.direction, maxDistance, layerMask);
		hitInfo = new RaycastHit();
		foreach (RaycastHit h in hits)
			if (hitInfo.collider == null || h.distance < hitInfo.distance) hitInfo = h;
		return hits.Count > 0;
	}

	public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) {
		return Cast(origin, origin, radius, direction, maxDistance, layerMask).ToArray();
	}

	public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask) {
		return Cast(point1, point2, radius, direction, maxDistance, layerMask).ToArray();
	}

	public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
		return Touching(position, position, radius, layerMask).ToArray();
	}

	public static bool CheckSphere(Vector3 position, float radius, int layerMask) {
		return Touching(position, position, radius, layerMask).Any();
	}

	public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask) {
		return Touching(start, end, radius, layerMask).Any();
	}

	// Colliders that count for the mask, with their triangles as they are now.
	static IEnumerable<(Collider, List<Vector3>)> Colliders(int mask) {
		foreach (Collider c in Object.FindObjectsOfType<Collider>()) {
			if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || ((1 << c.gameObject.layer) & mask) == 0) continue;
			List<Vector3> t = new List<Vector3>();
			c.Triangles(t);
			if (t.Count > 0) yield return (c, t);
		}
	}

	static IEnumerable<Collider> Touching(Vector3 a, Vector3 b, float r, int mask) {
		foreach (var (c, t) in Colliders(mask))
			if (Swept(a, b, Vector3.zero, t, out _, out _) <= r) yield return c;
	}

	// Sweeps the capsule (p1, p2, r) along dir; one hit per collider, at the first-contact distance
	// found by bisection.
	static List<RaycastHit> Cast(Vector3 p1, Vector3 p2, float r, Vector3 dir, float max, int mask) {
		List<RaycastHit> hits = new List<RaycastHit>();
		dir = dir.normalized;
		foreach (var (col, t) in Colliders(mask)) {
			Vector3 cs, ct;
			if (Swept(p1, p2, dir * max, t, out cs, out ct) > r) continue;
			float lo = 0f, hi = max;
			if (Swept(p1, p2, Vector3.zero, t, out cs, out ct) <= r) hi = 0f;
			while (hi - lo > 1e-5f) {
				float m = (lo + hi) * 0.5f;
				if (m <= lo || m >= hi) break;
				if (Swept(p1, p2, dir * m, t, out cs, out ct) <= r) hi = m; else lo = m;
			}
			Swept(p1 + dir * hi, p2 + dir * hi, Vector3.zero, t, out cs, out ct);
			Vector3 n = cs - ct;
			hits.Add(new RaycastHit { collider = col, distance = hi, point = ct, normal = n.sqrMagnitude > 1e-12f ? n.normalized : -dir });
		}
		return hits;
	}

	// Distance from the parallelogram swept by segment p1-p2 moved by m to the triangles t;
	// cs = nearest point on the swept shape, ct = on the triangles.
	static float Swept(Vector3 p1, Vector3 p2, Vector3 m, List<Vector3> t, out Vector3 cs, out Vector3 ct) {
		float best = float.MaxValue;
		cs = ct = p1;
		int halves = (p2 - p1).sqrMagnitude == 0f ? 1 : 2;
		for (int i = 0; i < t.Count; i += 3)
			for (int k = 0; k < halves; k++) {
				float d = TriTri(p1, k == 0 ? p2 : p2 + m, k == 0 ? p2 + m : p1 + m, t[i], t[i + 1], t[i + 2], out Vector3 x, out Vector3 y);
				if (d < best) { best = d; cs = x; ct = y; }
			}
		return best;
	}

	// Triangle-triangle distance: the least of each edge of one against the other triangle.
	static float TriTri(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 e, Vector3 f, out Vector3 ca, out Vector3 cb) {
		float best = float.MaxValue;
		ca = a; cb = d;
		for (int k = 0; k < 6; k++) {
			float dist; Vector3 x, y;
			if (k < 3) dist = SegTri(k == 0 ? a : k == 1 ? b : c, k == 0 ? b : k == 1 ? c : a, d, e, f, out x, out y);
			else dist = SegTri(k == 3 ? d : k == 4 ? e : f, k == 3 ? e : k == 4 ? f : d, a, b, c, out y, out x);
			if (dist < best) { best = dist; ca = x; cb = y; }
			if (best == 0f) break;
		}
		return best;
	}

	// Segment-triangle distance: 0 if the segment crosses the triangle, else the least of the
	// segment to each edge and each endpoint to the triangle. A degenerate triangle counts as its edges.
	static float SegTri(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 cs, out Vector3 ct) {
		float best = float.MaxValue;
		cs = p; ct = a;
		Vector3 e1 = b - a, e2 = c - a;
		if (Vector3.Cross(e1, e2).sqrMagnitude > 1e-10f * e1.sqrMagnitude * e2.sqrMagnitude) {
			if (RayTri(p, q - p, a, b, c, out float s) && s <= 1f) { cs = ct = p + (q - p) * s; return 0f; }
			for (int k = 0; k < 2; k++) {
				Vector3 e = k == 0 ? p : q, y = ClosestOnTri(e, a, b, c);
				float d = (e - y).magnitude;
				if (d < best) { best = d; cs = e; ct = y; }
			}
		}
		for (int k = 0; k < 3; k++) {
			float d = SegSeg(p, q, k == 0 ? a : k == 1 ? b : c, k == 0 ? b : k == 1 ? c : a, out Vector3 x, out Vector3 y);
			if (d < best) { best = d; cs = x; ct = y; }
		}
		return best;
	}

	// Möller–Trumbore, both faces; s >= 0 in units of d. Rays (near) parallel to the plane miss.
	static bool RayTri(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float s) {
		s = 0f;
		Vector3 e1 = b - a, e2 = c - a, pv = Vector3.Cross(d, e2);
		float det = Vector3.Dot(e1, pv);
		if (det * det <= 1e-12f * d.sqrMagnitude * Vector3.Cross(e1, e2).sqrMagnitude) return false;
		float inv = 1f / det;
		Vector3 tv = o - a;
		float u = Vector3.Dot(tv, pv) * inv;
		if (u < 0f || u > 1f) return false;
		Vector3 qv = Vector3.Cross(tv, e1);
		float v = Vector3.Dot(d, qv) * inv;
		if (v < 0f || u + v > 1f) return false;
		s = Vector3.Dot(e2, qv) * inv;
		return s >= 0f;
	}

	// Closest point on triangle abc to p, by Voronoi regions.
	static Vector3 ClosestOnTri(Vector3 p, Vector3 a, Vector3 b, Vector3 c) {
		Vector3 ab = b - a, ac = c - a, ap = p - a, bp = p - b, cp = p - c;
		float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
		if (d1 <= 0f && d2 <= 0f) return a;
		float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
		if (d3 >= 0f && d4 <= d3) return b;
		float vc = d1 * d4 - d3 * d2;
		if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
		float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
		if (d6 >= 0f && d5 <= d6) return c;
		float vb = d5 * d2 - d1 * d6;
		if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
		float va = d3 * d6 - d5 * d4;
		if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
		float den = 1f / (va + vb + vc);
		return a + ab * (vb * den) + ac * (vc * den);
	}

	// Distance between segments p1-q1 and p2-q2 (either may be a point); x, y the closest points.
	static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 x, out Vector3 y) {
		Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
		float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s = 0f, t = 0f;
		if (a <= 1e-20f) { if (e > 1e-20f) t = Mathf.Clamp01(f / e); }
		else {
			float c = Vector3.Dot(d1, r);
			if (e <= 1e-20f) s = Mathf.Clamp01(-c / a);
			else {
				float b = Vector3.Dot(d1, d2), den = a * e - b * b;
				s = den > 1e-7f * a * e ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
				t = (b * s + f) / e;
				if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
			}
		}
		x = p1 + d1 * s; y = p2 + d2 * t;
		return (x - y).magnitude;
	}
}
}
