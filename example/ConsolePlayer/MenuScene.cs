/*
 * Builds the Menu screen's scene. One canvas root holds the Menu component and its positioner.
 * Under it are the main menu, with the update button and the scrollable save slot area, and the
 * options and credits panels created beside it. Almost every button is passed through Sound, which
 * adds a second click call that plays a default sound. The save slot prefab is made outside the
 * root and turned into a prefab, and the finished root is serialized at the end.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Menu scene: the Menu on its canvas, the main, options and credits menus, the save slot view and
/// the save slot prefab, every control wired to the Menu's methods as the scene has them; every button also
/// plays its default sound (Menu.PlayDefaultSound), and the save slot view has its scroll sound.
/// </summary>
public static class MenuScene
{
	/// <summary>What the volume buttons add or take off.</summary>
	public const int VolumeStep = 10;

	/// <summary>
	/// The Menu is added before any control because each button and toggle is bound to one of its
	/// methods as it is made. The MenuPositioner is fetched, not added.
	/// </summary>
	public static void Build()
	{
		var root = Ui.Child(null, "MenuCanvas");
		var canvas = root.AddComponent<Canvas>();
		var scaler = root.AddComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(1920, 1080);
		var menu = root.AddComponent<Menu>();
		var pos = root.GetComponent<MenuPositioner>();
		menu.menuCanvas = canvas;
		menu.scaler = scaler;

		pos.exit = Sound(menu, Ui.Button(root, "Exit", "Exit", menu.ExitGame)).Rect();
		pos.HSGLogo = Ui.Image(root, "HSGLogo").rectTransform;

		var main = Ui.Child(root, "MainMenu");
		menu.mainMenu = main;
		// The button has no label; its text is a child so the Menu can hold it, and the button's
		// Image is kept as its visual.
		var update = Sound(menu, Ui.Button(main, "UpdateButton", null, menu.StartNewUpdate));
		menu.updateButtonVisual = update.GetComponent<Image>();
		menu.updateButtonText = Ui.Text(update.gameObject, "UpdateText", "Update has not been checked.");
		pos.updateButton = update.Rect();

		var saveArea = Ui.Child(main, "SaveArea");
		pos.saveArea = saveArea.Rect();
		// A ScrollRect whose viewport and content are created as nested rects. The content gets a
		// Grid with 300 by 260 cells.
		var view = Ui.Child(saveArea, "SaveSlotView").AddComponent<ScrollRect>();
		view.viewport = Ui.Rect(view.gameObject, "Viewport");
		view.content = Ui.Rect(view.viewport.gameObject, "SaveSlots");
		var grid = view.content.gameObject.AddComponent<Grid>();
		grid.cellSize = new Vector3(300f, 260f, 0f);
		// The content's first child, tagged FoFLogo. Clicking it calls ToggleInstructions, as the
		// Close button below does.
		Ui.Tag(Sound(menu, Ui.Button(view.content.gameObject, "FoFLogo", null, menu.ToggleInstructions)).gameObject, "FoFLogo");
		// A one-second clip: 44100 samples, mono, at 44100 Hz.
		Ui.Child(view.gameObject, "ScrollSound").AddComponent<AudioSource>().clip = AudioClip.Create("Scroll", 44100, 1, 44100, false);
		menu.saveSlotView = view;
		menu.instructions = Ui.Child(saveArea, "Instructions", false);
		Ui.Text(menu.instructions, "InstructionsText", "Pick a save slot to open its avatar, or \"New Avatar\" to make one.");
		Sound(menu, Ui.Button(menu.instructions, "InstructionsClose", "Close", menu.ToggleInstructions));
		pos.instructionsPopup = menu.instructions.Rect();

		pos.optionsButton = Sound(menu, Ui.Button(main, "Options", "Options", menu.GoToOptions)).Rect();
		pos.creditsButton = Sound(menu, Ui.Button(main, "Credits", "Credits", menu.GoToCredits)).Rect();

		// The options panel is created with false beside the main menu; the credits panel below is
		// created the same way.
		var options = Ui.Child(root, "OptionsMenu", false);
		menu.optionsMenu = options;
		pos.optionsHeader = Ui.Text(options, "OptionsHeader", "Options").rectTransform;
		menu.toggleEnforceRules = Ui.Toggle(options, "EnforceRules", "Enforce the rules", true, menu.EnforceRulesToggle);
		pos.enforceRulesToggle = menu.toggleEnforceRules.Rect();
		var modes = Ui.Child(options, "ScreenModes");
		pos.screenModeToggles = modes.Rect();
		// All three screen mode toggles start on, while anti-aliasing and mute start off.
		menu.toggleHorizontalMode = Ui.Toggle(modes, "HorizontalMode", "Horizontal screen", true, menu.HorizontalModeToggle);
		menu.toggleSquareMode = Ui.Toggle(modes, "SquareMode", "Square screen", true, menu.SquareModeToggle);
		menu.toggleVerticalMode = Ui.Toggle(modes, "VerticalMode", "Vertical screen", true, menu.VerticalModeToggle);
		menu.toggleAntiAliasing = Ui.Toggle(options, "AntiAliasing", "Anti-aliasing", false, menu.AntiAliasingToggle);
		pos.antiAliasingToggle = menu.toggleAntiAliasing.Rect();
		menu.toggleMuteSounds = Ui.Toggle(options, "MuteSounds", "Mute sounds", false, menu.MuteSoundsToggle);
		pos.muteSoundsToggle = menu.toggleMuteSounds.Rect();
		// The input's own callback ignores the string and calls ChangeSoundVolume; "100" is the
		// field's starting text.
		menu.volumeSetting = Ui.Input(options, "Volume", "100", _ => menu.ChangeSoundVolume());
		menu.volumeSetting.onValueChanged.AddSceneCall(menu.ChangeSoundVolume); // also when Enter shows the saved volume
		pos.volumeControl = menu.volumeSetting.Rect();
		// Each button moves the volume by VolumeStep, 10, down or up.
		Sound(menu, Ui.Button(options, "VolumeDown", "-", () => menu.ModifyVolume(-VolumeStep)));
		Sound(menu, Ui.Button(options, "VolumeUp", "+", () => menu.ModifyVolume(VolumeStep)));
		pos.deleteSaveDataButton = Sound(menu, Ui.Button(options, "DeleteSaveData", "Delete all save data", menu.DeleteAllSaves)).Rect();
		pos.mainMenuButton = Sound(menu, Ui.Button(options, "OptionsBack", "Back", menu.GoToMain)).Rect();

		var credits = Ui.Child(root, "CreditsMenu", false);
		menu.creditsMenu = credits;
		pos.creditsText = Ui.Text(credits, "CreditsText", "Program: the Facets of Fate avatar builder.").rectTransform;
		pos.reportButton = Sound(menu, Ui.Button(credits, "ReportIssue", "Report an issue", menu.ReportIssue)).Rect();
		pos.mainMenuButtonCredits = Sound(menu, Ui.Button(credits, "CreditsBack", "Back", menu.BackToMain)).Rect();

		// Made with no parent and no click action, so it lies outside the canvas. Its sound is
		// LoadAvatar instead of the ButtonPress default.
		var slot = Sound(menu, Ui.Button(null, "SaveSlot", "", null), GameManager.DefaultSounds.LoadAvatar);
		Ui.Image(slot.gameObject, "Classlogo");
		StandIn.MakePrefab(slot.gameObject);
		menu.saveSlotPrefab = slot;

		Ui.Serialize(root);
	}

	/// <summary>The button's second scene call: Menu.PlayDefaultSound with the sound's number.</summary>
	static Button Sound(Menu menu, Button button, GameManager.DefaultSounds sound = GameManager.DefaultSounds.ButtonPress)
	{
		// Added after the call Ui.Button bound; the enum value is cast to int for
		// PlayDefaultSound. Returning the same button lets callers chain Rect() or keep it.
		button.onClick.AddSceneCall(() => menu.PlayDefaultSound((int)sound));
		return button;
	}
}
