// Stand-in for Unity's player services: Time, Input, Screen, Application, PlayerPrefs,
// QualitySettings, SystemInfo, Debug and Resources with its assets (TextAsset, Sprite, Mesh).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// Returns the raw frame step, while Unity smooths deltaTime over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// Game time summed by Advance, while Unity's value counts real seconds since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; private set; }
		internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27 }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input {
		internal static readonly List<Touch> touches = new List<Touch>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		internal static void EndFrame() { keysDown.Clear(); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Screen {
		public static int width { get; internal set; }
		public static int height { get; internal set; }
		public static float dpi { get; internal set; }
		public static int sleepTimeout { get; set; }
	}

	public enum SystemLanguage { English, Polish, Unknown }

	public static class Application {
		public static string persistentDataPath { get; internal set; }
		public static int targetFrameRate { get; set; }
		public static bool isPlaying { get { return true; } }
		public static SystemLanguage systemLanguage {
			get {
				string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
				// Only a LANG value starting with pl gives Polish, and anything else gives
				// English. Unity reports the operating system's language from its full list.
				return lang.StartsWith("pl") ? SystemLanguage.Polish : SystemLanguage.English;
			}
		}
		public static void Quit() { Engine.quitRequested = true; }
		public static void OpenURL(string url) { Console.WriteLine("[browser] open " + url); }
		public static void LoadLevel(int index) { Engine.RequestLoad(index, false); }
		public static void LoadLevelAdditive(int index) { Engine.RequestLoad(index, true); }
	}

	/// <summary>Player preferences, kept in a file under the data folder across runs.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }
		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath)) {
							int tab = line.IndexOf('\t');
							if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}
		public static int GetInt(string key, int defaultValue = 0) {
			string v;
			return Values.TryGetValue(key, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "") {
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }
		/// <summary>
		/// Nothing reaches the file until Save is called, while Unity also writes preferences on
		/// quit by itself.
		/// </summary>
		public static void Save() {
			if (values == null) return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
	}

	/// <summary>Quality levels 0..2, kept in a file under the data folder across runs.</summary>
	public static class QualitySettings {
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "quality.txt"); } }
		public static int GetQualityLevel() {
			int level;
			return File.Exists(FilePath) && int.TryParse(File.ReadAllText(FilePath), out level) ? level : 0;
		}
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, Mathf.Clamp(index, 0, 2).ToString());
		}
	}

	public static class SystemInfo {
		/// <summary>This machine's memory in megabytes.</summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
		internal TextAsset(string name, string text) { this.name = name; this.text = text; }
	}

	public class Sprite : Object {
		public const float pixelsPerUnit = 100f;
		public Rect rect { get; internal set; }
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }
		internal Sprite(string name, float width, float height) { this.name = name; rect = new Rect(0f, 0f, width, height); }
	}

	public class Mesh : Object {
		/// <summary>
		/// Plain arrays shared with callers, so editing a returned array changes the mesh. Unity's
		/// vertices, triangles and colors32 getters return copies.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Color32[] colors32 = new Color32[0];
		public Bounds bounds {
			get {
				if (vertices.Length == 0) return new Bounds();
				Bounds b = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 v in vertices) b.Encapsulate(v);
				return b;
			}
		}

		/// <summary>Reads a Wavefront OBJ mesh with vertex colours: `v x y z r g b` (0..255) and `f a b c`.</summary>
		internal static Mesh FromObj(string name, string text) {
			var verts = new List<Vector3>();
			var cols = new List<Color32>();
			var tris = new List<int>();
			foreach (string raw in text.Split('\n')) {
				string[] p = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (p.Length == 0) continue;
				Func<int, float> f = i => float.Parse(p[i], CultureInfo.InvariantCulture);
				if (p[0] == "v") {
					verts.Add(new Vector3(f(1), f(2), f(3)));
					cols.Add(p.Length >= 7 ? new Color32((byte)f(4), (byte)f(5), (byte)f(6), 255) : new Color32(255, 255, 255, 255));
				} else if (p[0] == "f") {
					for (int i = 2; i + 1 < p.Length; i++)
						tris.AddRange(new[] { 1, i, i + 1 }.Select(k => int.Parse(p[k].Split('/')[0]) - 1));
				}
			}
			return new Mesh { name = name, vertices = verts.ToArray(), colors32 = cols.ToArray(), triangles = tris.ToArray() };
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh;
		/// <summary>
		/// Both properties read and write the same field. In Unity, reading mesh gives this filter
		/// its own copy of a shared mesh on first access.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	/// <summary>Loads assets from the Assets/Resources folder that the host names.</summary>
	public static class Resources {
		internal static string root;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<Type, string[]> extensions = new Dictionary<Type, string[]> {
			{ typeof(TextAsset), new[] { ".txt", ".json", ".bytes" } },
			{ typeof(Sprite), new[] { ".png" } },
			{ typeof(Mesh), new[] { ".obj" } },
		};

		public static T Load<T>(string path) where T : Object {
			string full = Path.Combine(root, path);
			// Types other than TextAsset, Sprite and Mesh throw KeyNotFoundException from the
			// extensions table, while Unity loads any asset type.
			string file = extensions[typeof(T)].Select(e => full + e).FirstOrDefault(File.Exists);
			return file == null ? null : (T)Read(typeof(T), file);
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			string dir = Path.Combine(root, path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Where(f => extensions[typeof(T)].Contains(Path.GetExtension(f))).Select(f => (T)Read(typeof(T), f)).ToArray();
		}

		/// <summary>
		/// Does nothing, while Unity frees unreferenced assets and returns an AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		static Object Read(Type type, string file) {
			Object asset;
			if (cache.TryGetValue(file, out asset)) return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			if (type == typeof(TextAsset)) asset = new TextAsset(name, File.ReadAllText(file));
			else if (type == typeof(Mesh)) asset = Mesh.FromObj(name, File.ReadAllText(file));
			else {
				byte[] png = File.ReadAllBytes(file);
				Func<int, int> be = i => png[i] << 24 | png[i + 1] << 16 | png[i + 2] << 8 | png[i + 3];
				asset = new Sprite(name, be(16), be(20));
			}
			return cache[file] = asset;
		}
	}
}
