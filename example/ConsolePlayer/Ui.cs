using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds a scene's objects as the Unity editor would have saved them: every object has a RectTransform,
/// controls carry the calls that the scene wires to them (scene calls, which RemoveAllListeners leaves).
/// </summary>
public static class Ui
{
	/// <summary>A new object under parent (none: a root of the scene being built).</summary>
	public static GameObject Child(GameObject parent, string name, bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		if (!active) go.SetActive(false);
		return go;
	}

	public static RectTransform Rect(GameObject parent, string name, bool active = true) =>
		(RectTransform)Child(parent, name, active).transform;

	public static RectTransform Rect(this GameObject go) => (RectTransform)go.transform;

	public static RectTransform Rect(this Component c) => (RectTransform)c.transform;

	public static Text Text(GameObject parent, string name, string text = "")
	{
		var t = Child(parent, name).AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static Image Image(GameObject parent, string name, Sprite sprite = null, bool active = true)
	{
		var image = Child(parent, name, active).AddComponent<Image>();
		image.sprite = sprite;
		return image;
	}

	/// <summary>An Image and a Button on one object, a Text child "Text" with the label (none when null),
	/// and the scene's call on onClick (none when null).</summary>
	public static Button Button(GameObject parent, string name, string label, UnityAction call)
	{
		var go = Child(parent, name);
		var button = go.AddComponent<Button>();
		button.targetGraphic = go.AddComponent<Image>();
		if (label != null) Text(go, "Text", label);
		if (call != null) button.onClick.AddSceneCall(call);
		return button;
	}

	/// <summary>A Toggle with a "Checkmark" Image as its graphic, a "Label" Text, and the scene's call on onValueChanged.</summary>
	public static Toggle Toggle(GameObject parent, string name, string label, bool isOn, UnityAction call)
	{
		var toggle = NewToggle(parent, name, label, isOn);
		if (call != null) toggle.onValueChanged.AddSceneCall(call);
		return toggle;
	}

	public static Toggle Toggle(GameObject parent, string name, string label, bool isOn, UnityAction<bool> call)
	{
		var toggle = NewToggle(parent, name, label, isOn);
		if (call != null) toggle.onValueChanged.AddSceneCall(call);
		return toggle;
	}

	static Toggle NewToggle(GameObject parent, string name, string label, bool isOn)
	{
		var go = Child(parent, name);
		var toggle = go.AddComponent<Toggle>();
		toggle.targetGraphic = go.AddComponent<Image>();
		toggle.graphic = Image(go, "Checkmark");
		Text(go, "Label", label ?? "");
		toggle.SetIsOnWithoutNotify(isOn);
		return toggle;
	}

	/// <summary>An InputField with a "Text" child as its textComponent and the scene's call on onEndEdit.</summary>
	public static InputField Input(GameObject parent, string name, string text, UnityAction<string> onEndEdit)
	{
		var go = Child(parent, name);
		var input = go.AddComponent<InputField>();
		input.targetGraphic = go.AddComponent<Image>();
		input.textComponent = Text(go, "Text");
		input.SetTextWithoutNotify(text ?? "");
		if (onEndEdit != null) input.onEndEdit.AddSceneCall(onEndEdit);
		return input;
	}

	/// <summary>n objects named prefix + index under parent, made by make(parent, name).</summary>
	public static T[] Many<T>(GameObject parent, string prefix, int n, Func<GameObject, string, T> make)
	{
		var all = new T[n];
		for (int i = 0; i < n; i++) all[i] = make(parent, prefix + i);
		return all;
	}

	/// <summary>Fills every public RectTransform field of the component that is still empty with a new child rect
	/// under parent named after the field, and every RectTransform[] field with that many child rects (lengths by
	/// field name, else defaultLength), named field + index and set side by side.</summary>
	public static void FillRects(Component component, GameObject parent, IDictionary<string, int> lengths = null, int defaultLength = 5)
	{
		foreach (var f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.FieldType == typeof(RectTransform) && f.GetValue(component) == null)
				f.SetValue(component, Rect(parent, f.Name));
			else if (f.FieldType == typeof(RectTransform[]) && (f.GetValue(component) is not RectTransform[] old || old.Length == 0))
			{
				int n = lengths != null && lengths.TryGetValue(f.Name, out int l) ? l : defaultLength;
				var holder = Child(parent, f.Name);
				f.SetValue(component, Many(holder, f.Name, n, (p, name) => Slot(p, name, int.Parse(name.Substring(f.Name.Length)))));
			}
		}
	}

	static RectTransform Slot(GameObject parent, string name, int index)
	{
		var rect = Rect(parent, name);
		rect.anchoredPosition = new Vector2(index * 200f, 0f);
		rect.localPosition = new Vector3(index * 200f, 0f, 0f);
		rect.sizeDelta = new Vector2(180f, 260f);
		return rect;
	}

	/// <summary>Tags an object (e.g. "MainCamera", "FoFLogo") and returns it.</summary>
	public static GameObject Tag(GameObject go, string tag)
	{
		go.tag = tag;
		return go;
	}

	/// <summary>What Unity's serializer does when a scene or prefab is loaded: no serialized string, array or list
	/// of the game's components under root is left null ("" and empty instead).</summary>
	public static void Serialize(GameObject root)
	{
		foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (mb.GetType().Assembly != typeof(GameManager).Assembly) continue;
			for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (f.GetValue(mb) != null) continue;
					if (f.FieldType == typeof(string)) f.SetValue(mb, "");
					else if (f.FieldType.IsArray) f.SetValue(mb, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(mb, Activator.CreateInstance(f.FieldType));
				}
		}
	}
}
