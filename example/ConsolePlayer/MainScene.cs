/*
 * Sets up the main scene that holds the game's managers, and keeps the tables the screen scenes
 * share. RegisterScenes hands each builder in Scenes to StandIn. Build creates the camera, two
 * audio channels, the three orientation canvases and the cards canvas, then a GameManager wired to
 * all of them. It goes on to the overlay with the loading screen and alert, the CardGenerator with
 * its data files and prefabs, and the remaining managers, and finally serializes the main scene's
 * roots. SlotCounts sizes slot arrays here and in the Deckbuilder and Play builders. AssetsFolder
 * is where the data text files are read from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The main scene, as the game's managers read it, with the card and talent prefabs; and the list of the
/// screens' scenes (named as ScenesManager.SceneTypes).
/// </summary>
public static class MainScene
{
	/// <summary>The builders of the screens' scenes: one line per scene.</summary>
	public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>
	{
		["Menu"] = MenuScene.Build,
		["Talentpicker"] = TalentpickerScene.Build,
		["Play"] = PlayScene.Build,
		["Deckbuilder"] = DeckbuilderScene.Build,
	};

	/// <summary>
	/// Each key is the name a screen scene is registered under, and its value is that screen's
	/// Build method; RegisterScenes does not call the builders.
	/// </summary>
	public static void RegisterScenes()
	{
		foreach (var scene in Scenes) StandIn.RegisterScene(scene.Key, scene.Value);
	}

	/// <summary>Slot array lengths of the screens' positioners.</summary>
	public static readonly Dictionary<string, int> SlotCounts = new Dictionary<string, int>
	{
		["handSlots"] = 6, ["playedCardSlots"] = 6, ["discardPileSlots"] = 7, ["markedCardSlots"] = 5, ["exchangedCardSlots"] = 6,
		["cardPoolSlots"] = 8, ["deckSlots"] = 8, ["filterTogglesNumeric"] = 7, ["filterTogglesCategory"] = 5,
	};

	/// <summary>The shipped data and art (the output folder's Assets).</summary>
	public static string AssetsFolder => Path.Combine(AppContext.BaseDirectory, "Assets");

	/// <summary>
	/// Order matters because later objects take references to earlier ones: the camera, audio
	/// sources, canvases and cards container all exist before the GameManager fields point at them.
	/// </summary>
	public static void Build()
	{
		// Ui.Tag gives the camera object the MainCamera tag.
		var camera = Ui.Tag(Ui.Child(null, "Main Camera"), "MainCamera");
		var mainCamera = camera.AddComponent<Camera>();
		camera.AddComponent<PostProcessLayer>();
		var listener = camera.AddComponent<AudioListener>();

		var audio = Ui.Child(null, "Audio");
		var channel1 = Ui.Child(audio, "Channel1").AddComponent<AudioSource>();
		var channel2 = Ui.Child(audio, "Channel2").AddComponent<AudioSource>();

		// The canvases start before GameManager, which reads their ratio.
		var canvasH = Canvas("HorizontalCanvas", 1920, 1080);
		var canvasV = Canvas("VerticalCanvas", 1080, 1920);
		var canvasS = Canvas("SquareCanvas", 1440, 1440);

		// A separate canvas holds the Cards container that GameManager.cards points to;
		// Player.AllCards searches this container for cards.
		var cardsCanvas = Ui.Child(null, "CardsCanvas");
		var cardsScaler = cardsCanvas.AddComponent<CardsScaler>();
		cardsScaler.canvas = cardsCanvas.AddComponent<Canvas>();
		cardsScaler.scaler = cardsCanvas.AddComponent<CanvasScaler>();
		cardsScaler.scaler.referenceResolution = new Vector2(1920, 1080);
		var cards = Ui.Child(cardsCanvas, "Cards");

		var gm = Ui.Child(null, "GameManager").AddComponent<GameManager>();
		gm.cards = cards;
		gm.mainCamera = mainCamera;
		gm.audioListener = listener;
		gm.channel1 = channel1;
		gm.channel2 = channel2;
		gm.canvasH = canvasH;
		gm.canvasV = canvasV;
		gm.canvasS = canvasS;
		gm.cardsScaler = cardsScaler;
		// Fixed starting values. defaultDeck reads DefaultDeck.txt from AssetsFolder while the
		// scene is being built.
		gm.gameSettings = GameManager.Settings.Default;
		gm.defaultDeck = Data("DefaultDeck.txt");
		gm.loadingScreenFadeTime = 1f;
		gm.scrollVolume = 1f;
		gm.storedSounds = Sounds();

		var overlay = Ui.Child(null, "OverlayCanvas");
		overlay.AddComponent<Canvas>();
		overlay.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
		var loading = Ui.Child(overlay, "LoadingScreen");
		loading.AddComponent<CanvasGroup>();
		loading.AddComponent<Image>();
		Ui.Text(loading, "LoadingText", "Loading...");
		gm.loadingScreen = loading;

		var alert = Ui.Child(overlay, "AlertWindow");
		alert.AddComponent<Image>();
		gm.alertWindow = alert;
		gm.alertWindowText = Ui.Text(alert, "AlertText", "Error");
		// Two alternative control groups, both created with false: one with only Back, the other
		// with Ok and Cancel. All three buttons call HideAlert here.
		gm.alertWindowControl = Ui.Child(alert, "AlertControl", false);
		// Passing true also searches inactive objects, which is needed because AlertControl and
		// ConfirmControl are created inactive.
		gm.alertBackButtonText = Ui.Button(gm.alertWindowControl, "AlertBack", "Back", gm.HideAlert).GetComponentInChildren<Text>(true);
		gm.alertConfirmControl = Ui.Child(alert, "ConfirmControl", false);
		gm.alertConfirmButton = Ui.Button(gm.alertConfirmControl, "AlertConfirm", "Ok", gm.HideAlert);
		gm.alertCancelButtonText = Ui.Button(gm.alertConfirmControl, "AlertCancel", "Cancel", gm.HideAlert).GetComponentInChildren<Text>(true);

		var generator = Ui.Child(null, "CardGenerator").AddComponent<CardGenerator>();
		// Both CSV files are read in full now, so a missing file throws here and stops the main
		// scene from being built.
		generator.cardsData = Data("Decks.csv");
		generator.talentsData = Data("Talents.csv");
		// The prefabs are built with the main scene; PlayScene later instantiates cardPrefab
		// through the CardGenerator singleton.
		generator.cardPrefab = CardPrefab();
		generator.talentPrefab = TalentPrefab();

		var cardManager = Ui.Child(null, "CardManager").AddComponent<CardManager>();
		cardManager.cardBackImage = Resources.Load<Sprite>("CardImages/cardback");
		cardManager.defaultDeckVisual = Resources.Load<Sprite>("CardImages/card_back_temp");
		cardManager.scrollSpeedMultiplier = 0.5f;

		Ui.Child(null, "SaveController").AddComponent<SaveController>();
		Ui.Child(null, "ScenesManager").AddComponent<ScenesManager>();

		// Each main-scene root is serialized separately, after every field above has been set.
		foreach (var root in StandIn.SceneRoots(StandIn.MainSceneName)) Ui.Serialize(root);
	}

	/// <summary>
	/// Reads the whole file text from AssetsFolder and names the asset after the file without its
	/// extension, so "Decks.csv" becomes a TextAsset named "Decks". File.ReadAllText throws if the
	/// file is missing.
	/// </summary>
	static TextAsset Data(string file) => new TextAsset(File.ReadAllText(Path.Combine(AssetsFolder, file))) { name = Path.GetFileNameWithoutExtension(file) };

	/// <summary>A canvas with its CanvasPositioner (and the four screen positioners, every rect and slot filled).</summary>
	static CanvasPositioner Canvas(string name, int width, int height)
	{
		// Each of the three canvases gets a CanvasPositioner, a fitter and the caller's reference
		// size: 1920x1080, 1080x1920 or 1440x1440.
		var go = Ui.Child(null, name);
		var positioner = go.AddComponent<CanvasPositioner>();
		positioner.canvas = go.AddComponent<Canvas>();
		positioner.scaler = go.AddComponent<CanvasScaler>();
		positioner.scaler.referenceResolution = new Vector2(width, height);
		positioner.fitter = go.AddComponent<AspectRatioFitter>();
		// The four screen positioners are read with GetComponent, not added, so they must already
		// be on go. Each gets its rects and slots under a child named for its screen, all sized
		// from the same SlotCounts.
		Ui.FillRects(go.GetComponent<MenuPositioner>(), Ui.Child(go, "Menu"), SlotCounts);
		Ui.FillRects(go.GetComponent<TalentBuilderPositioner>(), Ui.Child(go, "Talentpicker"), SlotCounts);
		Ui.FillRects(go.GetComponent<DeckbuilderPositioner>(), Ui.Child(go, "Deckbuilder"), SlotCounts);
		Ui.FillRects(go.GetComponent<PlayPositioner>(), Ui.Child(go, "Play"), SlotCounts);
		return positioner;
	}

	/// <summary>A clip for every default sound, two or three for the frequent ones.</summary>
	static GameManager.StoredSound[] Sounds()
	{
		var sounds = new List<GameManager.StoredSound>();
		// Runs once per DefaultSounds value, so a value added to the enum gets a clip without any
		// change here.
		foreach (GameManager.DefaultSounds use in Enum.GetValues(typeof(GameManager.DefaultSounds)))
		{
			// ButtonPress, CardPress and Shuffle get two clips, CardMoveSingle and TalentPress get
			// three, and every other value gets one.
			int n = use switch
			{
				GameManager.DefaultSounds.ButtonPress or GameManager.DefaultSounds.CardPress or GameManager.DefaultSounds.Shuffle => 2,
				GameManager.DefaultSounds.CardMoveSingle or GameManager.DefaultSounds.TalentPress => 3,
				_ => 1
			};
			// A clip name is numbered only when there are several, so ButtonPress gives
			// "ButtonPress 1" and "ButtonPress 2" while a single clip keeps the plain enum name.
			// Each clip is 11025 samples, mono, at 44100 Hz, which is 0.25 seconds.
			for (int i = 1; i <= n; i++)
				sounds.Add(new GameManager.StoredSound { use = use, clip = AudioClip.Create(use + (n > 1 ? " " + i : ""), 11025, 1, 44100, false) });
		}
		return sounds.ToArray();
	}

	/// <summary>The card prefab: every object Card shows itself with, and a Button that calls Card.Activate.</summary>
	static Card CardPrefab()
	{
		var go = Ui.Child(null, "Card");
		var card = go.AddComponent<Card>();
		var back = Resources.Load<Sprite>("CardImages/cardback");
		// The card is 180 by 260 units; the back sprite serves both as the image's sprite and as
		// card.cardBack.
		go.Rect().sizeDelta = new Vector2(180, 260);
		card.cardImageComponent = Ui.Image(go, "CardImage", back);
		card.cardShadow = Ui.Image(go, "Shadow").gameObject;
		card.nameDisplay = Ui.Text(go, "Name");
		card.idDisplay = Ui.Text(go, "Id");
		card.valueDisplayObject = Ui.Image(go, "ValueDisplay").gameObject;
		card.valueDisplay = Ui.Text(card.valueDisplayObject, "Value");
		// The boss display, the boss particles and the action display are created with false,
		// unlike the other parts of the card.
		card.bossDisplayObject = Ui.Image(go, "BossDisplay", null, false).gameObject;
		card.bossParticles = Ui.Child(go, "BossParticles", false);
		card.statsBar = Ui.Image(go, "StatsBar").gameObject;
		card.physicalGems = Gems(card.statsBar, "PhysicalGem");
		card.socialGems = Gems(card.statsBar, "SocialGem");
		card.mentalGems = Gems(card.statsBar, "MentalGem");
		card.magicalGems = Gems(card.statsBar, "MagicalGem");
		card.actionDisplayObject = Ui.Image(go, "ActionDisplay", null, false).gameObject;
		card.actiondisplay = Ui.Text(card.actionDisplayObject, "ActionText");
		card.nameColorReg = Color.black;
		card.nameColorBoss = new Color(0.6f, 0.1f, 0.1f, 1f);
		card.cardBack = back;
		card.cardName = "";
		// The Button is read, not added, so it must already be on go once Card is added;
		// TalentPrefab adds its own instead. The card image is its target graphic, and a click
		// calls Card.Activate.
		var button = go.GetComponent<Button>();
		button.targetGraphic = card.cardImageComponent;
		button.onClick.AddSceneCall(card.Activate);
		Ui.Serialize(go);
		StandIn.MakePrefab(go);
		return card;
	}

	/// <summary>
	/// Ui.Many makes three gem images per stat under the stats bar.
	/// </summary>
	static GameObject[] Gems(GameObject parent, string name) =>
		Ui.Many(parent, name, 3, (p, n) => Ui.Image(p, n).gameObject);

	/// <summary>The talent prefab: node image, title, branch line, selection mark, and a Button that calls Talent.Activate.</summary>
	static Talent TalentPrefab()
	{
		var go = Ui.Child(null, "Talent");
		var talent = go.AddComponent<Talent>();
		talent.nodeImage = Ui.Image(go, "NodeImage", Resources.Load<Sprite>("TalentNodes/TalentNode"));
		talent.branchLine = Ui.Image(go, "BranchLine", null, false);
		talent.titleDisplay = Ui.Text(go, "Title");
		talent.selectionMark = Ui.Image(go, "SelectionMark", null, false).gameObject;
		talent.title = "";
		talent.talentTreeName = "";
		// Talent adds its own Button here, with the node image as its target graphic.
		var button = go.AddComponent<Button>();
		button.targetGraphic = talent.nodeImage;
		button.onClick.AddSceneCall(talent.Activate);
		Ui.Serialize(go);
		StandIn.MakePrefab(go);
		return talent;
	}
}
