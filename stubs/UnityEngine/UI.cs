// Stand-in for Unity's uGUI: UnityEvent, Text, Image, Button, Toggle, CanvasGroup, Canvas, and the
// event system's pointer types with a hit test over the host's RectTransform.screenRect.
using System.Collections.Generic;

namespace UnityEngine.Events {
public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

// Listeners are plain delegates; the engine's Instantiate copies these events and points listeners
// wired to a prefab's objects at the copies.
public class UnityEvent {
	List<UnityAction> listeners = new();
	public void AddListener(UnityAction call) => listeners.Add(call);
	public void RemoveAllListeners() => listeners.Clear();
	public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
}

public class UnityEvent<T0> {
	List<UnityAction<T0>> listeners = new();
	public void AddListener(UnityAction<T0> call) => listeners.Add(call);
	public void RemoveAllListeners() => listeners.Clear();
	public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
}
}

namespace UnityEngine.UI {
using UnityEngine.Events;

public class Graphic : Behaviour {
	public Color color = Color.white;
	public bool raycastTarget = true;
}

public class Text : Graphic {
	public string text = "";
	public int fontSize = 14;
}

public class Image : Graphic {
	public Sprite sprite;
}

public struct ColorBlock {
	public Color normalColor, highlightedColor, pressedColor, disabledColor;
	public float colorMultiplier, fadeDuration;
	public static ColorBlock defaultColorBlock => new ColorBlock {
		normalColor = Color.white, highlightedColor = new Color(.96f, .96f, .96f, 1f),
		pressedColor = new Color(.78f, .78f, .78f, 1f), disabledColor = new Color(.78f, .78f, .78f, .5f),
		colorMultiplier = 1f, fadeDuration = .1f };
}

public class Selectable : Behaviour {
	public bool interactable = true;
	public ColorBlock colors = ColorBlock.defaultColorBlock;
}

public class Button : Selectable {
	public UnityEvent onClick = new();
}

public class Toggle : Selectable {
	// UnityEvent<bool> itself (not a nested ToggleEvent) so that Instantiate copies it as an event.
	public UnityEvent<bool> onValueChanged = new();
	bool on;
	public bool isOn {
		get => on;
		set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
	}
}

public class CanvasGroup : Behaviour {
	public float alpha = 1f;
	public bool interactable = true, blocksRaycasts = true;
}

public class Canvas : Behaviour {
	public float scaleFactor = 1f;
}
}

namespace UnityEngine.EventSystems {
using UnityEngine.UI;

public interface IEventSystemHandler { }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

public class BaseEventData {
	public BaseEventData(EventSystem eventSystem) { }
}

public class PointerEventData : BaseEventData {
	public Vector2 position;
	public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
}

public class EventSystem : MonoBehaviour {
	public static EventSystem current;

	void OnEnable() => current = this;
	void OnDisable() { if (current == this) current = null; }

	/// <summary>True when the first touch lies on a raycast target whose canvas groups all block raycasts.</summary>
	public bool IsPointerOverGameObject(int pointerId) {
		if (Input.touchCount == 0) return false;
		Vector2 p = Input.GetTouch(0).position;
		foreach (var g in FindObjectsOfType<Graphic>()) {
			var rt = g.transform as RectTransform;
			if (!g.raycastTarget || rt == null) continue;
			if (!rt.screenRect.Contains(p)) continue;
			bool blocks = true;
			for (Transform t = rt; t != null && blocks; t = t.parent) {
				var cg = t.GetComponent<CanvasGroup>();
				if (cg != null && cg.enabled && !cg.blocksRaycasts) blocks = false;
			}
			if (blocks) return true;
		}
		return false;
	}
}
}
