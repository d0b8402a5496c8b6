/*
 * Builds the Deckbuilder screen's scene under one canvas root. It adds the DeckBuilder first,
 * takes the DeckbuilderPositioner from the same object, and then creates each control. A control
 * is usually stored twice: once in a DeckBuilder field the game logic uses, and once as a
 * RectTransform in the positioner that lays it out. Buttons, toggles and the name field are bound
 * to DeckBuilder methods as they are made, so db must exist before any of them. The pool and deck
 * slot arrays are filled on db and then handed to the positioner. Ui.Serialize runs once at the
 * end over the finished tree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Deckbuilder scene: the DeckBuilder on its canvas with its positioner's rects, its own pool and deck
/// slots, the class toggles, the twelve filter buttons, the statistics, the card art and the name field,
/// every control wired to the DeckBuilder's methods as the scene has them.
/// </summary>
public static class DeckbuilderScene
{
	/// <summary>
	/// The positioner is fetched with GetComponent, not added, so it must already be on root once
	/// DeckBuilder is added; otherwise every pos assignment below throws on null.
	/// </summary>
	public static void Build()
	{
		var root = Ui.Child(null, "DeckbuilderCanvas");
		var canvas = root.AddComponent<Canvas>();
		var scaler = root.AddComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(1920, 1080);
		var db = root.AddComponent<DeckBuilder>();
		var pos = root.GetComponent<DeckbuilderPositioner>();
		db.deckbuilderCanvas = canvas;
		db.scaler = scaler;

		// Ui.Button returns the Button, and Rect() gives its RectTransform. The positioner keeps
		// only that rect, while the click stays bound to the DeckBuilder method passed in.
		pos.menuButton = Ui.Button(root, "Menu", "Menu", db.GoToMenu).Rect();
		pos.talentsButton = Ui.Button(root, "Talents", "Talents", db.GoToTalents).Rect();
		pos.playButton = Ui.Button(root, "Play", "Play", db.GoToPlay).Rect();
		pos.importButton = Ui.Button(root, "Import", "Import avatar", db.ImportSave).Rect();
		pos.exportButton = Ui.Button(root, "Export", "Export avatar", db.ExportCurrentSave).Rect();
		pos.instructionsButton = Ui.Button(root, "Instructions", "?", db.ToggleDeckBuilderInstructions).Rect();
		// Passed false, like the hidden class group and the other popups. Both the "?" button and
		// Close call the same toggle method, so one method opens and shuts it.
		db.deckBuilderInstructions = Ui.Child(root, "InstructionsPopup", false);
		Ui.Text(db.deckBuilderInstructions, "InstructionsText", "Click a pool card to add it to the deck, a deck card to put it back. The filters cycle on, off and neutral.");
		Ui.Button(db.deckBuilderInstructions, "InstructionsClose", "Close", db.ToggleDeckBuilderInstructions);
		pos.instructionsPopup = db.deckBuilderInstructions.Rect();

		db.cardArtDisplay = Ui.Image(root, "CardArt");
		pos.highlightedCard = db.cardArtDisplay.rectTransform;
		var input = Ui.Input(root, "AvatarName", "", null);
		// The lambda reads input when editing ends, not at build time. It hands ChangeAvatarName
		// the field's Text component rather than the string that onEndEdit supplies.
		input.onEndEdit.AddSceneCall(() => db.ChangeAvatarName(input.textComponent));
		db.avatarNameField = input;
		pos.avatarNameField = input.Rect();
		// The button gets no label of its own; its Text is made as a separate child so that
		// db.generateDeckText can hold a reference to it.
		var generate = Ui.Button(root, "GenerateDeck", null, db.RequestRecommendedDeck);
		db.generateDeckText = Ui.Text(generate.gameObject, "GenerateText", "Generate deck");
		pos.generateDeckButton = generate.Rect();

		// The class toggles, in the order Enter sets them, in the shown group; the hidden group is its folded tab.
		db.visibleClassToggles = Ui.Child(root, "ClassToggles");
		pos.classTogglesVisible = db.visibleClassToggles.Rect();
		db.hiddenClassToggles = Ui.Child(root, "ClassTogglesHidden", false);
		Ui.Text(db.hiddenClassToggles, "ClassesLabel", "Classes");
		pos.classTogglesHidden = db.hiddenClassToggles.Rect();
		db.classTogglesToggle = Ui.Button(root, "ClassTogglesSwitch", "Classes", db.ToggleClassToggles).gameObject;
		pos.classTogglesToggle = db.classTogglesToggle.Rect();
		// These lines fix the array order: Captain at index 0 through Diplomat at index 6.
		// Reordering them changes which class each index of db.classToggles refers to.
		db.classToggles = new[]
		{
			ClassToggle(db.visibleClassToggles, "Captain", db.ToggleClassCaptain),
			ClassToggle(db.visibleClassToggles, "Detective", db.ToggleClassDetective),
			ClassToggle(db.visibleClassToggles, "Scholar", db.ToggleClassScholar),
			ClassToggle(db.visibleClassToggles, "Tactician", db.ToggleClassTactician),
			ClassToggle(db.visibleClassToggles, "Adventurer", db.ToggleClassAdventurer),
			ClassToggle(db.visibleClassToggles, "Athlete", db.ToggleClassAthlete),
			ClassToggle(db.visibleClassToggles, "Diplomat", db.ToggleClassDiplomat),
		};

		// The pool line with its filters, and the deck line with its statistics.
		pos.cardPoolTitle = Ui.Text(root, "PoolTitle", "Card pool").rectTransform;
		// true scrolls left and false scrolls right; the deck scroll buttons below follow the same
		// pattern.
		pos.scrollPoolLeft = Ui.Button(root, "PoolLeft", "<", () => db.ScrollPool(true)).Rect();
		pos.scrollPoolRight = Ui.Button(root, "PoolRight", ">", () => db.ScrollPool(false)).Rect();
		// Its own slots, which Enter draws the lines on before PositionObjects hands over the canvas's.
		Ui.FillRects(db, root, new Dictionary<string, int> { ["poolSlots"] = MainScene.SlotCounts["cardPoolSlots"], ["deckSlots"] = MainScene.SlotCounts["deckSlots"] });
		// Takes the reference db.poolSlots holds after FillRects filled it with 8 slots
		// (SlotCounts["cardPoolSlots"]), so this must come after FillRects. The dictionary above
		// maps db's field names to counts kept under the positioner's names.
		pos.cardPoolSlots = db.poolSlots;
		var filters = Ui.Child(root, "Filters");
		var numeric = new List<Image>();
		// numeric.Count is read before each Add, so it serves as the index. The first pass makes
		// Filter0 labelled "0" with option "Zero"; the last makes Filter6 labelled "6" with option
		// "Six".
		foreach (var option in new[] { "Zero", "One", "Two", "Three", "Four", "Five", "Six" })
			numeric.Add(Filter(filters, "Filter" + numeric.Count, numeric.Count.ToString(), option, db));
		db.filter0Button = numeric[0];
		db.filter1Button = numeric[1];
		db.filter2Button = numeric[2];
		db.filter3Button = numeric[3];
		db.filter4Button = numeric[4];
		db.filter5Button = numeric[5];
		db.filter6Button = numeric[6];
		db.filterPButton = Filter(filters, "FilterPhysical", "Physical", "Physical", db);
		db.filterSButton = Filter(filters, "FilterSocial", "Social", "Social", db);
		db.filterMeButton = Filter(filters, "FilterMental", "Mental", "Mental", db);
		db.filterMaButton = Filter(filters, "FilterMagical", "Magical", "Magical", db);
		db.filterBButton = Filter(filters, "FilterBoss", "Boss", "Boss", db);
		// There are seven numeric and five category rects, matching the filterTogglesNumeric and
		// filterTogglesCategory counts in MainScene.SlotCounts. ConvertAll keeps the 0 to 6 order.
		pos.filterTogglesNumeric = numeric.ConvertAll(i => i.rectTransform).ToArray();
		pos.filterTogglesCategory = new[] { db.filterPButton.rectTransform, db.filterSButton.rectTransform, db.filterMeButton.rectTransform,
			db.filterMaButton.rectTransform, db.filterBButton.rectTransform };
		// One colour for each of the three filter states the instructions name: on, off and
		// neutral.
		db.filterOn = new Color(0.3f, 0.9f, 0.3f, 1f);
		db.filterOff = new Color(0.9f, 0.3f, 0.3f, 1f);
		db.filterNeutral = Color.white;

		pos.deckTitle = Ui.Text(root, "DeckTitle", "Deck").rectTransform;
		pos.scrollDeckLeft = Ui.Button(root, "DeckLeft", "<", () => db.ScrollDeck(true)).Rect();
		pos.scrollDeckRight = Ui.Button(root, "DeckRight", ">", () => db.ScrollDeck(false)).Rect();
		pos.deckSlots = db.deckSlots;
		// Starting texts of the statistic fields; each Text is kept on db and its rect on pos.
		db.deckCountText = Ui.Text(root, "DeckCount", "0/20");
		pos.deckCount = db.deckCountText.rectTransform;
		db.bossCardText = Ui.Text(root, "BossCount", "0/1");
		pos.deckBossCount = db.bossCardText.rectTransform;
		db.deckValueText = Ui.Text(root, "DeckValue", "0/35");
		pos.deckValue = db.deckValueText.rectTransform;
		db.deckPhysicalValueText = Ui.Text(root, "PhysicalValue", "0");
		pos.deckValuePhysical = db.deckPhysicalValueText.rectTransform;
		db.deckSocialValueText = Ui.Text(root, "SocialValue", "0");
		pos.deckValueSocial = db.deckSocialValueText.rectTransform;
		db.deckMentalValueText = Ui.Text(root, "MentalValue", "0");
		pos.deckValueMental = db.deckMentalValueText.rectTransform;
		db.deckMagicalValueText = Ui.Text(root, "MagicalValue", "0");
		pos.deckValueMagical = db.deckMagicalValueText.rectTransform;
		// Colours the DeckBuilder can give the deck count text for a bad or a good count.
		db.deckCountBad = new Color(0.9f, 0.2f, 0.2f, 1f);
		db.deckCountGood = Color.white;

		Ui.Serialize(root);
	}

	/// <summary>
	/// toggle is declared and set to null first so the lambda can capture the variable. Once
	/// Ui.Toggle returns, the assignment makes the callback pass the created Toggle; any call made
	/// before Ui.Toggle returns would pass null.
	/// </summary>
	static Toggle ClassToggle(GameObject parent, string name, System.Action<Toggle> call)
	{
		Toggle toggle = null;
		toggle = Ui.Toggle(parent, name, name, false, () => call(toggle));
		return toggle;
	}

	/// <summary>A filter button: its Image is the one the DeckBuilder colours, its call ToggleFilterX(option).</summary>
	static Image Filter(GameObject parent, string name, string label, string option, DeckBuilder db) =>
		Ui.Button(parent, name, label, () => db.ToggleFilterX(option)).GetComponent<Image>();
}
