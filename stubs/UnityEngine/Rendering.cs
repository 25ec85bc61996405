// Stand-in for Unity's renderers and legacy GUI: Renderer, MeshRenderer, SpriteRenderer, Material,
// Shader, TextMesh, GUIElement, GUITexture, GUIText and GUILayer's hit test. Nothing is drawn.
namespace UnityEngine {

public class Shader : Object {
	public static Shader Find(string name) => new Shader { name = name };
}

public class Material : Object {
	public Color color = Color.white;
	public Shader shader;
	public Material(Shader shader) { this.shader = shader; }
	public Material(Material source) { name = source.name; color = source.color; shader = source.shader; }
}

public class Renderer : Component {
	public bool enabled = true;
	Material mat;
	int matOwner; // instance id of the renderer that made mat its own copy

	public Material sharedMaterial { get => mat; set { mat = value; matOwner = 0; } }

	/// <summary>Like Unity's: the first read gives this renderer its own copy of the shared material.</summary>
	public Material material {
		get {
			if (matOwner != GetInstanceID()) { mat = mat != null ? new Material(mat) : new Material((Shader)null); matOwner = GetInstanceID(); }
			return mat;
		}
		set { mat = value; matOwner = GetInstanceID(); }
	}

	public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer {
	public Sprite sprite;
	public Color color = Color.white;

	/// <summary>The sprite's local rectangle through the transform, as world bounds.</summary>
	public override Bounds bounds {
		get {
			if (sprite == null) return base.bounds;
			Bounds l = sprite.bounds;
			var b = new Bounds(transform.TransformPoint(l.min), Vector3.zero);
			b.Encapsulate(transform.TransformPoint(new Vector3(l.max.x, l.min.y, l.min.z)));
			b.Encapsulate(transform.TransformPoint(new Vector3(l.min.x, l.max.y, l.min.z)));
			b.Encapsulate(transform.TransformPoint(new Vector3(l.max.x, l.max.y, l.min.z)));
			return b;
		}
	}
}

public class TextMesh : Component {
	public string text = "";
	public Color color = Color.white;
	public int fontSize;
}

public class GUIElement : Behaviour {
	public virtual Rect GetScreenRect() => default;
}

/// <summary>Placed at its transform's position in viewport units, offset and sized by pixelInset.</summary>
public class GUITexture : GUIElement {
	public Rect pixelInset;
	public Color color = new Color(.5f, .5f, .5f, .5f);
	public override Rect GetScreenRect() {
		Vector3 p = transform.position;
		return new Rect(p.x * Screen.width + pixelInset.x, p.y * Screen.height + pixelInset.y, pixelInset.width, pixelInset.height);
	}
}

/// <summary>A box centred on its viewport position: 0.6 em per character of the longest line, 1 em a line.</summary>
public class GUIText : GUIElement {
	public string text = "";
	public int fontSize;
	public Color color = Color.white;
	public override Rect GetScreenRect() {
		var lines = (text ?? "").Split('\n');
		int longest = 0;
		foreach (var l in lines) longest = Mathf.Max(longest, l.Length);
		float em = fontSize > 0 ? fontSize : 16, w = .6f * em * longest, h = em * lines.Length;
		Vector3 p = transform.position;
		return new Rect(p.x * Screen.width - w / 2, p.y * Screen.height - h / 2, w, h);
	}
}

public class GUILayer : Behaviour {
	/// <summary>The front-most (largest z, then last found) element under the point on a layer this camera sees.</summary>
	public GUIElement HitTest(Vector3 screenPosition) {
		var cam = GetComponent<Camera>();
		GUIElement hit = null;
		foreach (var e in FindObjectsOfType<GUIElement>()) {
			if (cam != null && (cam.cullingMask & (1 << e.gameObject.layer)) == 0) continue;
			if (!e.GetScreenRect().Contains(screenPosition)) continue;
			if (hit == null || e.transform.position.z >= hit.transform.position.z) hit = e;
		}
		return hit;
	}
}
}
