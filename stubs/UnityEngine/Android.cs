// Stand-in for Unity's Android bridge: with no Java VM, AndroidJavaClass records and prints the
// static calls and fields made on a class. Also MissingReferenceException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

public class MissingReferenceException : Exception {
	public MissingReferenceException(string message) : base(message) { }
}

public class AndroidJavaObject : IDisposable {
	internal static readonly Dictionary<string, Dictionary<string, object>> fields = new();
	internal readonly string className;
	/// <summary>Set by a test or the host: the Java side cannot be reached, so calls throw.</summary>
	internal static bool unavailable;

	internal AndroidJavaObject(string className) { this.className = className; }

	public void CallStatic(string methodName, params object[] args) {
		if (unavailable) throw new Exception("java.lang.ClassNotFoundException: " + className);
		string call = className + ".CallStatic " + methodName + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")";
		Debug.Log("[java] " + call);
	}

	public T GetStatic<T>(string fieldName) {
		Debug.Log("[java] " + className + ".GetStatic " + fieldName);
		if (fields.TryGetValue(className, out var f) && f.TryGetValue(fieldName, out var v)) return (T)v;
		return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default;
	}

	public void SetStatic<T>(string fieldName, T val) {
		Debug.Log("[java] " + className + ".SetStatic " + fieldName + " = " + (val == null ? "null" : val.ToString()));
		if (!fields.TryGetValue(className, out var f)) fields[className] = f = new Dictionary<string, object>();
		f[fieldName] = val;
	}

	public void Dispose() { }

	public override string ToString() => className;
}

public class AndroidJavaClass : AndroidJavaObject {
	public AndroidJavaClass(string className) : base(className) { }
}
}
