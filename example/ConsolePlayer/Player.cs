using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part for the game (builds the scenes, runs the frames, passes the user's
/// clicks in) and shows the screen as text. Used by the program and by the tests.
/// </summary>
public class Player
{
	/// <summary>Game seconds per frame.</summary>
	public const float Step = 0.05f;
	/// <summary>Most frames one Settle runs.</summary>
	public const int MaxFrames = 3000;
	/// <summary>Fewest frames one Settle runs: a user's next click comes no sooner (a card ignores a click within 10 frames of the last).</summary>
	public const int MinFrames = 12;

	public const string Commands = "click NAME, card ID, hover ID, talent ID, type NAME TEXT, call Component.Method [ARG], screen W H, quit";

	Card hovered;
	bool quitCommand;

	/// <summary>The user typed quit, or the game called Application.Quit.</summary>
	public bool Quit => quitCommand || StandIn.QuitRequested;

	/// <summary>Starts the game as a fresh process would: dataDir holds Application.dataPath and the PlayerPrefs.</summary>
	public void Boot(string dataDir, int width, int height)
	{
		dataDir = Path.GetFullPath(dataDir);
		Directory.CreateDirectory(dataDir);
		StandIn.Reset(dataDir);
		StandIn.ResourcesFolder = Path.Combine(MainScene.AssetsFolder, "Resources");
		Application.dataPath = dataDir;
		Application.version = "1.0.0";
		ResetGameStatics();
		UnityEngine.Screen.SetResolution(width, height, false);
		hovered = null;
		quitCommand = false;
		MainScene.RegisterScenes();
		StandIn.BuildMainScene(MainScene.Build);
		Settle();
	}

	/// <summary>The game's static fields as the process first had them (Singleton instances included), taken
	/// before any game code ran. (A type initializer runs once per process; invoking it again does nothing.)</summary>
	static readonly List<KeyValuePair<FieldInfo, object>> initialStatics = TakeStatics();

	static List<KeyValuePair<FieldInfo, object>> TakeStatics()
	{
		var all = new List<KeyValuePair<FieldInfo, object>>();
		foreach (var type in typeof(GameManager).Assembly.GetTypes())
		{
			if (type.IsGenericTypeDefinition || type.Name.Contains('<')) continue;
			for (var b = type.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Singleton<>))
					all.Add(new KeyValuePair<FieldInfo, object>(b.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic), null));
			foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral) all.Add(new KeyValuePair<FieldInfo, object>(f, Fresh(f.GetValue(null))));
		}
		return all;
	}

	/// <summary>A new copy of a static's first value when it is a collection (lists get filled as the game runs).</summary>
	static object Fresh(object value)
	{
		if (value is Array a) return a.Clone();
		if (value is IList list && !list.IsFixedSize)
		{
			var copy = (IList)Activator.CreateInstance(value.GetType());
			foreach (var item in list) copy.Add(item);
			return copy;
		}
		return value;
	}

	static void ResetGameStatics()
	{
		foreach (var s in initialStatics)
		{
			if (!s.Key.IsInitOnly) s.Key.SetValue(null, Fresh(s.Value));
			else if (s.Key.GetValue(null) is IList list && !list.IsFixedSize && s.Value is IList first)
			{
				list.Clear();
				foreach (var item in first) list.Add(item);
			}
		}
	}

	/// <summary>Runs frames until nothing is loading or moving for two frames (at most MaxFrames); returns how many ran.</summary>
	public int Settle()
	{
		int frames = 0, quiet = 0;
		string layout = CardLayout();
		while (frames < MaxFrames && !StandIn.QuitRequested && (quiet < 2 || frames < MinFrames))
		{
			StandIn.Frame(Step);
			frames++;
			if (frames > 100) Thread.Sleep(1); // lets file and web tasks finish in real time
			string now = CardLayout();
			bool moved = now != layout;
			layout = now;
			// two quiet frames: what a coroutine changed last shows on the screen's texts one frame later
			quiet = !moved && !Loading() && StandIn.IsIdle ? quiet + 1 : 0;
		}
		return frames;
	}

	static GameManager Game => UnityEngine.Object.FindObjectOfType<GameManager>();

	/// <summary>The alert window when it shows. It lies over the screen, so only its own controls answer.</summary>
	static GameObject Alert => Game is GameManager gm && gm.alertWindow && gm.alertWindow.activeInHierarchy ? gm.alertWindow : null;

	/// <summary>What the user is told for a command aimed at anything outside the open alert.</summary>
	const string Covered = "The alert is open: answer it first.";

	static bool Loading()
	{
		var gm = Game;
		var scenes = UnityEngine.Object.FindObjectOfType<ScenesManager>();
		return (scenes != null && scenes.IsLoading()) || (gm != null && (gm.isLoading || (gm.loadingScreen && gm.loadingScreen.activeSelf)));
	}

	static IEnumerable<Card> AllCards()
	{
		var gm = Game;
		var cards = gm != null && gm.cards ? gm.cards.GetComponentsInChildren<Card>(true) : new Card[0];
		return cards.Concat(ScreenRoots().SelectMany(r => r.GetComponentsInChildren<Card>(true)));
	}

	static string CardLayout()
	{
		var sb = new StringBuilder();
		foreach (var c in AllCards()) sb.Append(c.transform.position).Append(c.transform.localScale).Append(';');
		return sb.ToString();
	}

	// ---------------- commands ----------------

	/// <summary>Carries out one command, then settles; returns what the user should be told ("" when nothing).</summary>
	public string Run(string command)
	{
		string message;
		try { message = Do((command ?? "").Trim()); }
		catch (Exception e)
		{
			Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
			message = "Error: " + (e.InnerException ?? e).Message;
		}
		if (!Quit) Settle();
		return message;
	}

	string Do(string command)
	{
		if (command == "") return "";
		string[] parts = command.Split(' ', 2);
		string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
		if (Alert && verb is "card" or "hover" or "talent") return Covered;
		switch (verb)
		{
			case "click": return Click(rest);
			case "card": return WithCard(rest, false);
			case "hover": return WithCard(rest, true);
			case "talent": return ClickTalent(rest);
			case "type": return TypeInto(rest);
			case "call": return Call(rest);
			case "screen":
				var size = rest.Split(' ', 'x', 'X').Where(s => s != "").ToArray();
				if (size.Length != 2 || !int.TryParse(size[0], out int w) || !int.TryParse(size[1], out int h) || w <= 0 || h <= 0)
					return "Usage: screen W H";
				UnityEngine.Screen.SetResolution(w, h, false);
				return "";
			case "quit":
				quitCommand = true;
				return "";
			default:
				return "Unknown command '" + verb + "'. Commands: " + Commands;
		}
	}

	/// <summary>Roots to search, the alert first when it shows, then the loaded screen's scene, then the main scene.</summary>
	static List<GameObject> SearchRoots()
	{
		var roots = new List<GameObject>();
		if (Alert) roots.Add(Alert);
		roots.AddRange(ScreenRoots());
		roots.AddRange(StandIn.SceneRoots(StandIn.MainSceneName));
		return roots;
	}

	static GameObject[] ScreenRoots()
	{
		var scenes = UnityEngine.Object.FindObjectOfType<ScenesManager>();
		return scenes == null ? new GameObject[0] : StandIn.SceneRoots(scenes.currentScene.ToString());
	}

	static IEnumerable<GameObject> Walk(GameObject go)
	{
		yield return go;
		foreach (Transform child in go.transform)
			foreach (var g in Walk(child.gameObject)) yield return g;
	}

	static IEnumerable<GameObject> Named(string name, bool activeOnly) =>
		SearchRoots().SelectMany(Walk).Where(g => g.name.Trim() == name && (!activeOnly || g.activeInHierarchy));

	string Click(string name)
	{
		if (name == "") return "Usage: click NAME";
		var go = Named(name, true).FirstOrDefault(g => g.GetComponent<Button>() != null || g.GetComponent<Toggle>() != null);
		if (go == null) return "No button or toggle '" + name + "' on the screen.";
		if (Alert && !go.transform.IsChildOf(Alert.transform)) return Covered;
		var button = go.GetComponent<Button>();
		if (button != null)
		{
			if (!button.enabled || !button.IsInteractable()) return "'" + name + "' is not interactable.";
			button.onClick.Invoke();
			return "";
		}
		var toggle = go.GetComponent<Toggle>();
		if (!toggle.enabled || !toggle.IsInteractable()) return "'" + name + "' is not interactable.";
		toggle.isOn = !toggle.isOn;
		return "";
	}

	string WithCard(string id, bool hover)
	{
		if (!int.TryParse(id, out int cardId)) return "Usage: " + (hover ? "hover" : "card") + " ID";
		var card = AllCards().FirstOrDefault(c => c.id == cardId && c.gameObject.activeInHierarchy && c.isVisible);
		if (card == null) return "No card " + cardId + " shows.";
		if (hover)
		{
			var data = new PointerEventData(EventSystem.current);
			if (hovered && hovered != card) hovered.OnPointerExit(data);
			hovered = card;
			card.OnPointerEnter(data);
			return "";
		}
		var button = card.GetComponent<Button>();
		if (!button.IsInteractable()) return "Card " + cardId + " is not interactable.";
		button.onClick.Invoke();
		return "";
	}

	string ClickTalent(string id)
	{
		if (!int.TryParse(id, out int talentId)) return "Usage: talent ID";
		var talent = ShownTalents().FirstOrDefault(t => t.id == talentId);
		if (talent == null) return "No talent " + talentId + " shows.";
		var button = talent.GetComponent<Button>();
		if (!button.IsInteractable()) return "Talent " + talentId + " is not interactable.";
		button.onClick.Invoke();
		return "";
	}

	static IEnumerable<Talent> ShownTalents()
	{
		var gm = Game;
		return gm == null || gm.allTalents == null ? new Talent[0] : gm.allTalents.Where(t => t && t.gameObject.activeInHierarchy);
	}

	string TypeInto(string rest)
	{
		string[] parts = rest.Split(' ', 2);
		if (parts[0] == "") return "Usage: type NAME TEXT";
		var input = Named(parts[0], true).Select(g => g.GetComponent<InputField>()).FirstOrDefault(i => i != null);
		if (input == null) return "No input field '" + parts[0] + "' on the screen.";
		if (Alert && !input.transform.IsChildOf(Alert.transform)) return Covered;
		if (!input.enabled || !input.IsInteractable()) return "'" + parts[0] + "' is not interactable.";
		input.text = parts.Length > 1 ? parts[1] : "";
		input.onEndEdit.Invoke(input.text);
		return "";
	}

	/// <summary>call Component.Method [ARG]: a public method of the component (found in the loaded screen's scene,
	/// else the main scene) with no argument or one int, float, bool, string, enum, or object named ARG.</summary>
	string Call(string rest)
	{
		string[] parts = rest.Split(' ', 2);
		int dot = parts[0].LastIndexOf('.');
		if (dot <= 0) return "Usage: call Component.Method [ARG]";
		string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
		string arg = parts.Length > 1 ? parts[1].Trim() : null;
		var type = typeof(GameManager).Assembly.GetTypes().Concat(typeof(Component).Assembly.GetTypes())
			.FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
		if (type == null) return "No component type '" + typeName + "'.";
		var component = ScreenRoots().Concat(StandIn.SceneRoots(StandIn.MainSceneName))
			.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(c => type.IsInstanceOfType(c));
		foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.Where(m => m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1)))
		{
			object[] args = new object[0];
			if (arg != null)
			{
				if (!ConvertArg(arg, method.GetParameters()[0].ParameterType, out object value)) continue;
				args = new[] { value };
			}
			if (!method.IsStatic && component == null) return "No " + typeName + " is loaded.";
			object result = method.Invoke(method.IsStatic ? null : component, args);
			return method.ReturnType == typeof(void) ? "" : typeName + "." + methodName + " returned " + (result ?? "null");
		}
		return "No public method " + typeName + "." + methodName + (arg == null ? " without arguments." : " that takes '" + arg + "'.");
	}

	static bool ConvertArg(string arg, Type type, out object value)
	{
		value = null;
		var inv = CultureInfo.InvariantCulture;
		if (type == typeof(string)) { value = arg; return true; }
		if (type == typeof(int) && int.TryParse(arg, NumberStyles.Integer, inv, out int i)) { value = i; return true; }
		if (type == typeof(float) && float.TryParse(arg, NumberStyles.Float, inv, out float f)) { value = f; return true; }
		if (type == typeof(bool) && bool.TryParse(arg, out bool b)) { value = b; return true; }
		if (type.IsEnum && Enum.TryParse(type, arg, true, out object e)) { value = e; return true; }
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			var found = Named(arg, true).Concat(Named(arg, false))
				.Select(g => type == typeof(GameObject) ? g : (object)g.GetComponents<Component>().FirstOrDefault(c => type.IsInstanceOfType(c)))
				.FirstOrDefault(o => o != null);
			value = found;
			return found != null;
		}
		return false;
	}

	// ---------------- the screen ----------------

	/// <summary>The screen as text: the state, the alert when open, the loaded screen's texts, inputs, toggles and
	/// buttons, the visible cards and the talents shown.</summary>
	public string Screen()
	{
		var sb = new StringBuilder();
		var gm = Game;
		string canvas = gm == null ? "" : new[] { gm.canvasH, gm.canvasV, gm.canvasS }.Where(c => c && c.gameObject.activeSelf).Select(c => c.name).FirstOrDefault() ?? "";
		sb.Append("State: ").Append(GameManager.GameState == null ? "none" : GameManager.GameState.GetType().Name)
			.Append(Loading() ? " (loading)" : "").Append("   Screen: ").Append(UnityEngine.Screen.width).Append('x')
			.Append(UnityEngine.Screen.height).Append(' ').AppendLine(canvas);
		if (Alert)
		{
			sb.AppendLine("Alert:");
			Describe(Alert, sb, "  ", new HashSet<Text>());
			sb.AppendLine("--");
		}
		var labels = new HashSet<Text>();
		foreach (var root in ScreenRoots()) Describe(root, sb, "", labels);

		var order = new List<Card>[] { CardManager.deck, CardManager.hand, CardManager.selected, CardManager.retained, CardManager.marked,
			CardManager.exchanged, CardManager.discardPile, CardManager.filteredPool, CardManager.pool };
		var cards = AllCards().Where(c => c.gameObject.activeInHierarchy && c.isVisible)
			.OrderBy(c => c.cardState).ThenBy(c => order.Select(l => l.IndexOf(c)).FirstOrDefault(i => i >= 0)).ToList();
		if (cards.Count > 0) sb.AppendLine("Cards:");
		foreach (var c in cards)
			sb.Append("  card ").Append(c.id).Append(' ').Append(c.cardName).Append(" (").Append(c.transform.IsChildOf(gm.cards.transform) ? c.cardState.ToString() : c.name).AppendLine(")");
		if (hovered && hovered.isVisible && hovered.actionDisplayObject.activeInHierarchy) sb.Append("Pointing at card ").Append(hovered.id).Append(": ").AppendLine(hovered.actiondisplay.text);

		var talents = ShownTalents().ToList();
		if (talents.Count > 0) sb.AppendLine("Talents:");
		foreach (var t in talents)
			sb.Append("  talent ").Append(t.id).Append(' ').Append(t.title).Append(" (").Append(t.gridX).Append(',').Append(t.gridY).Append(") ")
				.AppendLine(gm.avatarTalents.Contains(t) ? "taken" : "offered");
		return sb.ToString();
	}

	static void Describe(GameObject go, StringBuilder sb, string indent, HashSet<Text> labels)
	{
		if (!go.activeSelf || go.GetComponent<Card>() != null || go.GetComponent<Talent>() != null) return;
		var input = go.GetComponent<InputField>();
		var toggle = go.GetComponent<Toggle>();
		var button = go.GetComponent<Button>();
		var text = go.GetComponent<Text>();
		if (input != null)
		{
			Line(sb, indent, "[input] " + go.name, input.text + (input.IsInteractable() ? "" : " (disabled)"));
			return;
		}
		if (toggle != null)
		{
			var label = go.GetComponentInChildren<Text>();
			Line(sb, indent, "[toggle] " + go.name, (toggle.isOn ? "on" : "off") + (label ? "  " + label.text : "")
				+ (toggle.enabled && toggle.IsInteractable() ? "" : " (disabled)"));
			return;
		}
		if (button != null)
		{
			var label = go.GetComponentInChildren<Text>();
			if (label) labels.Add(label);
			Line(sb, indent, "[button] " + go.name, (label ? label.text : "") + (button.enabled && button.IsInteractable() ? "" : " (disabled)"));
		}
		else if (text != null && !labels.Contains(text)) Line(sb, indent, go.name, text.text);
		foreach (Transform child in go.transform) Describe(child.gameObject, sb, indent, labels);
	}

	static void Line(StringBuilder sb, string indent, string name, string value)
	{
		sb.Append(indent).Append(name);
		if (!string.IsNullOrEmpty(value)) sb.Append(": ").Append(value.Replace("\r\n", "\n").Replace("\n", "\n" + indent + "    "));
		sb.AppendLine();
	}
}
