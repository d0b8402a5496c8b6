/*
 * Tests saved avatars through PlayerPrefs keys: each slot's info and data, the ActiveSaveSlots
 * list, SaveSlotIncrement, and the older SaveN keys. It also tests export and import files chosen
 * in a file dialog. The dialog reads its path from Console.In, so Dialog feeds one path line and
 * captures the output of a single command. Dialog restores both console streams afterwards, even
 * if the command fails, and Dispose restores them once more. Alert here reads the alert without
 * dismissing it, so the tests click AlertBack themselves.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PlayerState = SaveController.PlayerState;

/// <summary>Saved avatars (save slots, export and import files, old saves, deleting), tried as a new user would.</summary>
public class SavesTests : GameTest
{
	/// <summary>
	/// Both streams are kept so that Dialog and Dispose can put them back.
	/// </summary>
	readonly TextReader input = Console.In;
	readonly TextWriter console = Console.Out;

	public override void Dispose()
	{
		Console.SetIn(input);
		Console.SetOut(console);
		base.Dispose();
	}

	static int[] Deck() => CardManager.deck.Select(c => c.id).OrderBy(i => i).ToArray();
	/// <summary>
	/// Parses the JSON stored for slot n into a PlayerState.
	/// </summary>
	static PlayerState Slot(int n) => JsonUtility.FromJson<PlayerState>(PlayerPrefs.GetString("saveslot" + n + "data", ""));
	string F(string name) => Path.Combine(dir, name);

	/// <summary>Boots and declines automatic update on a first start.</summary>
	void Boot()
	{
		player.Boot(dir, 1920, 1080);
		if (Game.alertWindow.activeSelf) Run("click AlertCancel");
	}

	void NewAvatar(string firstClass, string name) => Run("click new Saveslot button", "click Pick" + firstClass, "type AvatarName " + name);

	/// <summary>Clicks a button that opens the file dialog, types path ("" cancels); returns what was printed.</summary>
	string Dialog(string command, string path)
	{
		var heard = new StringWriter();
		// "" makes an empty line, which cancels the dialog.
		Console.SetIn(new StringReader(path + "\n"));
		Console.SetOut(heard);
		// Restoring in finally keeps a failed Run from leaving the console redirected.
		try { Run(command); }
		finally { Console.SetIn(input); Console.SetOut(console); }
		return heard.ToString();
	}

	string Alert() => Game.alertWindow.activeSelf ? Game.alertWindowText.text : "";

	[Fact]
	public void LeavingThePickerOrTheDeckBuilderSavesTheAvatarInItsSlot()
	{
		Boot();
		NewAvatar("Adventurer", "Al & Co");
		// Nothing is saved while the avatar is still in the picker; leaving saves it.
		Assert.Empty(Game.activeSaveSlots);
		Run("click Menu");
		// The & in the name is stored as &#38; in both the info and the data.
		Assert.Equal("Al &#38; Co|Adventurer|0|0|0", PlayerPrefs.GetString("saveslot1info", ""));
		Assert.Equal("1", PlayerPrefs.GetString("ActiveSaveSlots", ""));
		var saved = Slot(1);
		Assert.Equal(("Al &#38; Co", "Adventurer"), (saved.Name, saved.FirstClass));
		Assert.Equal(new[] { "Adventurer" }, saved.Classes);
		// The Adventurer avatar saves with one talent, id 1, and the full deck of 20 cards.
		Assert.Equal(new[] { "1" }, saved.Talents);
		Assert.Equal(20, saved.Cards.Length);

		// Opened again, it stays in its slot, saved from the deck builder too.
		Run("click Saveslot 1: Al & Co", "click Deckbuilder", "card 1", "click Menu");
		// Reopening the slot and saving again leaves the counter at 1, so no new slot is made.
		Assert.Equal(1, PlayerPrefs.GetInt("SaveSlotIncrement", 0));
		Assert.DoesNotContain(1, Slot(1).Cards);

		NewAvatar("Captain", "Bo");
		Run("click Menu");
		// A second new avatar takes slot 2, added to the list after 1.
		Assert.Equal("1,2", PlayerPrefs.GetString("ActiveSaveSlots", ""));
		Assert.Equal("Bo|Captain|0|1|0", PlayerPrefs.GetString("saveslot2info", ""));
	}

	[Fact]
	public void SaveSlotsOnTheMenuOpenTheirAvatars()
	{
		Boot();
		NewAvatar("Adventurer", "Al");
		Run("click Menu");
		NewAvatar("Captain", "Bo");
		// Taking two talents, two PhysicalUp and one WealthUp, and then removing card 1 in the
		// deck builder.
		Run("talent 3", "talent 16", "click PhysicalUp", "click PhysicalUp", "click WealthUp", "click Deckbuilder", "card 1", "click Menu");

		player.Boot(dir, 1920, 1080); // the next start
		string screen = player.Screen();
		Assert.Contains("[button] Saveslot 1: Al: Al", screen);
		Assert.Contains("[button] Saveslot 2: Bo: Bo", screen);
		Assert.Contains("[button] new Saveslot button: New Avatar", screen);
		// The slot buttons are read from the save slot view's content.
		var slots = UnityEngine.Object.FindObjectOfType<Menu>().saveSlotView.content.GetComponentsInChildren<Button>();
		Assert.Equal(4, slots.Select(b => b.transform.localPosition).Distinct().Count()); // the logo and 3 slots
		Button al = slots.Single(b => b.name == "Saveslot 1: Al"), bo = slots.Single(b => b.name == "Saveslot 2: Bo");
		Assert.Equal(Color.white, al.GetComponentInChildren<Text>().color); // a dark colour: no talent of a type
		Assert.Equal(new Color(0.15f, 0.15f, 0.15f, 1f), al.colors.normalColor);
		Assert.Equal(Color.black, bo.GetComponentInChildren<Text>().color);
		Assert.Equal(new Color(0.15f, 0.75f, 0.15f, 1f), bo.colors.normalColor);
		Assert.Equal("class_icon_adventurer", al.GetComponentsInChildren<Image>().Single(i => i.name == "Classlogo").sprite.name);
		Assert.Equal("class_icon_captain", bo.GetComponentsInChildren<Image>().Single(i => i.name == "Classlogo").sprite.name);

		Run("click Saveslot 2: Bo");
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		// Opening a slot brings its name, classes, talents, talent parents, aptitudes and deck
		// back into the picker.
		Assert.Equal(("Bo", "Captain", true, false), (Game.avatarName, Game.firstClass, Game.classCaptain, Game.classAdventurer));
		Assert.Equal(new[] { 3, 16 }, Taken());
		Assert.Equal(3, T(16).preservedParent);
		// Two PhysicalUp and one WealthUp spent the whole pool, which is now 0.
		Assert.Equal((3, 2, 0), (Game.aptitudePhysical, Game.aptitudeWealth, Game.aptitudePointsPool));
		Assert.Equal(19, Deck().Length);
		Assert.DoesNotContain(1, Deck());
		Run("click Deckbuilder");
		screen = player.Screen();
		// Card 1 stays in the pool, so the deck shows 19 of 20.
		Assert.Contains("DeckCount: 19/20", screen);
		Assert.Contains("card 1 Shove (Pool)", screen);
		Assert.Contains("card 2 Bluff (Deck)", screen);
	}

	[Fact]
	public void ExportWritesTheChosenFileOrNothing()
	{
		Boot();
		NewAvatar("Captain", "Al & Co");
		Run("talent 3", "talent 16");
		// The dialog's suggested name replaces the & with _, but the file is written to the typed
		// path.
		Assert.Contains("Export avatar: Al _ Co.json", Dialog("click ExportAvatar", F("a.json")));
		var json = JsonUtility.FromJson<PlayerState>(File.ReadAllText(F("a.json")));
		Assert.Equal(("Al &#38; Co", "Captain"), (json.Name, json.FirstClass));
		// JSON stores a talent's parent with it, as parent:child.
		Assert.Equal(new[] { "3", "3:16" }, json.Talents);
		Assert.Equal(Deck(), json.Cards.OrderBy(i => i));

		Dialog("click ExportAvatar", F("a.txt"));
		// The .txt extension picks the text format, which has one CRLF-separated line per field.
		string[] lines = File.ReadAllText(F("a.txt")).Split("\r\n");
		Assert.Equal("Name: Al &#38; Co", lines[0]);
		Assert.StartsWith("Class(es): Captain", lines[1]);
		Assert.Equal("Cards: " + string.Join(",", CardManager.deck.Select(c => c.id)), lines[2]);
		Assert.Equal("Talents: 3,16", lines[3]);

		Run("click Deckbuilder");
		Dialog("click Export", F("b.dat"));
		// An unknown extension gets .json added.
		Assert.True(File.Exists(F("b.dat.json")));
		int files = Directory.GetFiles(dir).Length;
		Dialog("click Export", ""); // cancelled
		Assert.Equal(files, Directory.GetFiles(dir).Length);
	}

	[Fact]
	public void ImportMakesTheFileTheCurrentAvatar()
	{
		Boot();
		// Rule enforcement is turned off before the aptitudes are changed.
		Run("click Options", "click EnforceRules", "click OptionsBack");
		NewAvatar("Captain", "Bo");
		Run("talent 3", "talent 16", "click PhysicalUp", "click SocialDown"); // Social 0: "-Social" in the TXT
		Dialog("click ExportAvatar", F("bo.json"));
		Dialog("click ExportAvatar", F("bo.txt"));
		Run("click Menu");

		Run("click new Saveslot button");
		Dialog("click ImportAvatar", F("bo.json"));
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		Assert.Equal("", Alert());
		Assert.Equal(("Bo", "Captain", true), (Game.avatarName, Game.firstClass, Game.classCaptain));
		Assert.Equal(new[] { 3, 16 }, Taken());
		Assert.Equal(3, T(16).preservedParent);
		// PhysicalUp spends one point and SocialDown returns one, so the pool is back to 3 and
		// physical is 2.
		Assert.Equal((2, 3), (Game.aptitudePhysical, Game.aptitudePointsPool));
		Assert.Equal(20, Deck().Length);
		Run("click Menu"); // a new avatar: a new slot
		Assert.Contains("[button] Saveslot 2: Bo", player.Screen());

		Run("click new Saveslot button", "click PickAthlete", "click Deckbuilder");
		// Importing from the deck builder replaces the Athlete avatar and returns to the picker.
		Dialog("click Import", F("bo.txt"));
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		Assert.Equal("", Alert());
		Assert.Equal(("Bo", true, false), (Game.avatarName, Game.classCaptain, Game.classAthlete));
		Assert.Equal(new[] { 3, 16 }, Taken());
		Assert.Equal(0, T(16).preservedParent); // TXT keeps no parents
		// Social 0 comes back from the TXT's "-Social".
		Assert.Equal((2, 0), (Game.aptitudePhysical, Game.aptitudeSocial));
	}

	[Fact]
	public void ImportAlerts()
	{
		Boot();
		NewAvatar("Diplomat", "Di");
		Dialog("click ImportAvatar", ""); // cancelled
		// Cancelling changes neither the avatar nor the alerts.
		Assert.Equal(("Di", ""), (Game.avatarName, Alert()));
		Dialog("click ImportAvatar", F("none.json"));
		Assert.Equal("No file at selected path.", Alert());
		Run("click AlertBack");
		File.WriteAllText(F("a.csv"), "1,2");
		Dialog("click ImportAvatar", F("a.csv"));
		Assert.Equal("Unrecognized filetype.", Alert());
		Run("click AlertBack");
		File.WriteAllText(F("a.txt"), "Hello");
		Dialog("click ImportAvatar", F("a.txt"));
		Assert.Equal("Unable to load the save file.", Alert());
		Run("click AlertBack");
		Assert.Equal("Di", Game.avatarName);

		// An unknown card id, an unknown talent id, and one start aptitude.
		File.WriteAllText(F("bad.txt"), "Name: Al\r\nClass(es): Scholar\r\nCards: 1,99999999999,2\r\nTalents: 6,77\r\nStart aptitudes: Mental");
		Dialog("click ImportAvatar", F("bad.txt"));
		Assert.Contains("card number(s) could not be found and were not loaded: '99999999999'", Alert());
		Assert.Contains("talent number(s) could not be found and were not loaded: '77 (invalid)'", Alert());
		// The known parts still load, and the unknown ids are listed in the alert.
		Assert.Equal(("Al", true), (Game.avatarName, Game.classScholar));
		Assert.Equal(new[] { 1, 2 }, Deck());
		Assert.Equal(new[] { 6 }, Taken());
		// One Mental start aptitude gives mental 2.
		Assert.Equal(2, Game.aptitudeMental);
		Run("click AlertBack");

		File.WriteAllText(F("old.txt"), "Name: Old\r\nClass(es): Athlete\r\nCards: 1,2,3");
		Dialog("click ImportAvatar", F("old.txt"));
		// A TXT with no Talents and no Start aptitudes lines still loads, with an alert for each
		// missing part.
		Assert.Contains("doesn't seem to have included talents", Alert());
		Assert.Contains("doesn't seem to have included start aptitudes", Alert());
		Assert.Equal(("Old", "Athlete"), (Game.avatarName, Game.firstClass));
		Assert.Equal(new[] { 1, 2, 3 }, Deck());
	}

	[Fact]
	public void OldSavesOpenInTheTalentPicker()
	{
		Boot();
		// The older keys: cards, name, class flags, talents and start aptitudes for save 2, cards
		// only for save 3, and a name only for save 4.
		PlayerPrefs.SetString("Save2", "1,2,3,x4,39");
		PlayerPrefs.SetString("Save2Name", "Oldie");
		PlayerPrefs.SetInt("Save2isScholar", 1);
		PlayerPrefs.SetInt("Save2isCaptain", 1);
		PlayerPrefs.SetString("Save2Talents", "3,6,17");
		PlayerPrefs.SetString("Save2StartAptitudes", "Mental,Mental,-Wealth");
		PlayerPrefs.SetString("Save3", "5,6");
		PlayerPrefs.SetString("Save4Name", "Named");

		Run("call GameManager.OpenSave 0");
		// Save 0 has no keys, so the game stays in the Menu.
		Assert.IsType<Menu>(GameManager.GameState);

		Run("call GameManager.OpenSave 2");
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		Assert.Contains("card number(s) could not be found and were not loaded: 'x4'", Alert());
		// The first class is Captain, although the Scholar flag is also set.
		Assert.Equal(("Oldie", "Captain", true, true), (Game.avatarName, Game.firstClass, Game.classCaptain, Game.classScholar));
		Assert.Equal(new[] { 1, 2, 3, 39 }, Deck());
		Assert.Equal(new[] { 3, 6, 17 }, Taken());
		// Mental,Mental,-Wealth gives mental 3, wealth 0 and a pool of 2.
		Assert.Equal((3, 0, 2), (Game.aptitudeMental, Game.aptitudeWealth, Game.aptitudePointsPool));
		Run("click AlertBack", "click Deckbuilder");
		Assert.Contains("card 39 Shadow Oracle (Deck)", player.Screen());
		Run("click Menu");
		Assert.Contains("[button] Saveslot 1: Oldie", player.Screen());

		// A new slot for an old save, even after a slot was open.
		Run("click Saveslot 1: Oldie", "click Menu", "call GameManager.OpenSave 3");
		Assert.Equal(("New Avatar", ""), (Game.avatarName, Alert())); // cards only: no name, no alerts
		Assert.Equal(new[] { 5, 6 }, Deck());
		Run("click Menu");
		Assert.Equal("Oldie", Slot(1).Name);
		Assert.Equal(new[] { 1, 2 }, Game.activeSaveSlots);

		Run("call GameManager.OpenSave 4"); // a name only: the default deck, alerts for the rest
		Assert.Contains("No talents found on this save.", Alert());
		Assert.Contains("No starting aptitudes found on this save.", Alert());
		Assert.Equal(("Named", 20), (Game.avatarName, Deck().Length));
	}

	[Fact]
	public void DeletingThisAvatar()
	{
		Boot();
		NewAvatar("Adventurer", "Al");
		Run("click Menu");
		NewAvatar("Captain", "Bo");
		Run("click Menu");

		// Deleting the opened slot 1 removes its keys and its list entry and returns to the Menu.
		Run("click Saveslot 1: Al", "click DeleteAvatar", "click AlertConfirm");
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.Equal("2", PlayerPrefs.GetString("ActiveSaveSlots", ""));
		Assert.False(PlayerPrefs.HasKey("saveslot1info") || PlayerPrefs.HasKey("saveslot1data"));
		string screen = player.Screen();
		Assert.DoesNotContain("Saveslot 1", screen);
		Assert.Contains("[button] Saveslot 2: Bo", screen);

		Run("click new Saveslot button", "click DeleteAvatar", "click AlertConfirm");
		// An avatar that was never saved has nothing to delete: the alert says so, the game stays
		// in the picker, and slot 2 remains.
		Assert.Equal("No saved avatar selected", Alert());
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		Assert.Equal(new[] { 2 }, Game.activeSaveSlots);
	}
}
