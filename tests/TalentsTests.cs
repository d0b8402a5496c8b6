/*
 * Drives the talent picker through the game's own command runner, the way a player would use it. A
 * new avatar is created from the Menu and given a first class. Tests then select talents, take
 * their connections, page and filter the choice slots, remove talents, set aptitudes and try to
 * play. Each step checks both the game's static state and the rendered screen text. The Picker,
 * Labels and Offered helpers read the live picker, so they only work after NewAvatar has put it on
 * screen.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The talent picker, tried as a new user would: a new avatar from the Menu, its first class, its talents and aptitudes.</summary>
public class TalentsTests : GameTest
{

	/// <summary>
	/// Looks up the picker in the running scene on every access, so a fresh avatar's picker is
	/// found after each NewAvatar; it is null when no picker is loaded.
	/// </summary>
	static TalentsPicker Picker => UnityEngine.Object.FindObjectOfType<TalentsPicker>();

	/// <summary>Boots, declines automatic update and clicks "New Avatar" on the Menu.</summary>
	void NewAvatar()
	{
		// Each call boots the game again on the test's data folder, so the overload below can be
		// used more than once in a test to start over.
		player.Boot(dir, 1920, 1080);
		// The first start asks about automatic data updates, and Cancel declines them so no update
		// runs during these tests.
		player.Run("click AlertCancel");
		// A successful command returns an empty string, while a refused one returns a message, as
		// with the talent 33 check further down.
		Assert.Equal("", player.Run("click new Saveslot button"));
	}

	/// <summary>
	/// Appends the class to "Pick", so "Captain" clicks the PickCaptain button shown on the class
	/// screen.
	/// </summary>
	void NewAvatar(string firstClass)
	{
		NewAvatar();
		Assert.Equal("", player.Run("click Pick" + firstClass));
	}

	[Fact]
	public void NewAvatarPicksItsFirstClass()
	{
		NewAvatar();
		// Before a class is picked, the picker is already the game state, but it shows only the
		// class buttons, with no talent list and no xp label.
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		string screen = player.Screen();
		Assert.Contains("[button] PickCaptain: Captain", screen);
		Assert.DoesNotContain("Talents:", screen);
		Assert.DoesNotContain("XpLabel", screen);

		Run("click PickCaptain");

		// The first class is taken for free, at 0 xp, and its class buttons then leave the screen.
		Assert.Equal(new[] { 3 }, Taken());
		Assert.Equal("Captain", Game.firstClass);
		Assert.True(Game.classCaptain);
		screen = player.Screen();
		Assert.DoesNotContain("PickCaptain", screen);
		Assert.Contains("XpLabel: 0 xp", screen);
		Assert.Contains("talent 3 Captain (0,0) taken", screen);
	}

	/// <summary>
	/// Selecting `from` opens its choice window and clicking `to` takes it, so `to` must be one of
	/// the talents `from` currently offers.
	/// </summary>
	void Take(int from, int to) => Run("talent " + from, "talent " + to);

	/// <summary>
	/// Only active slot labels are read, in slot order, so the array length equals the number of
	/// slots shown: four for a class, three for the spectra window.
	/// </summary>
	static string[] Labels() => Picker.talentChoiceSlotLabels.Where(l => l.activeSelf).Select(l => l.GetComponentInChildren<Text>().text).ToArray();

	/// <summary>
	/// Lists visible, untaken, clickable talents sorted by id, so results are compared by id set
	/// regardless of which slot shows them.
	/// </summary>
	static int[] Offered() => Game.allTalents.Where(t => t.gameObject.activeInHierarchy && !Game.avatarTalents.Contains(t) && t.GetComponent<Button>().interactable)
		.Select(t => t.id).OrderBy(i => i).ToArray();

	[Fact]
	public void SelectingATalentOffersItsConnections()
	{
		NewAvatar("Adventurer");
		Run("talent 1");
		Assert.Same(T(1), Picker.selectedTalent);
		Assert.True(T(1).selectionMark.activeSelf);
		Assert.True(Picker.talentChoiceWindow.gameObject.activeSelf);
		// Adventurer: S8, S9, O10, C11, C12 in four slots; 10 is a card value node with its S32 and O33 as small markers.
		Assert.Equal(new[] { 8, 9, 10, 11 }, Offered());
		// One label per shown slot, in the same slot order as the first page.
		Assert.Equal(new[] { "+1", "+0", "+2", "+0" }, Labels());
		// Sub-nodes of a card value node are drawn at half scale and, as the next line shows,
		// cannot be clicked.
		Assert.All(new[] { 32, 33 }, id => Assert.Equal(0.5f, T(id).transform.localScale.x));
		Assert.StartsWith("Talent 33 is not interactable", player.Run("talent 33"));

		// Five choices in four slots give two window positions, offset 0 and offset 1, so a second
		// Next stays at offset 1.
		Run("click ChoicesNext");
		Assert.Equal(new[] { 9, 10, 11, 12 }, Offered());
		Run("click ChoicesNext"); // no further
		Assert.Equal(new[] { 9, 10, 11, 12 }, Offered());
		Run("click ChoicesPrevious");
		Assert.Equal(new[] { 8, 9, 10, 11 }, Offered());

		// The filter button's Image colour shows its state, and each click cycles it through only,
		// excluded and neutral.
		var filter = Picker.GetComponentsInChildren<Button>(true).Single(b => b.name == "FilterPhysical").GetComponent<Image>();
		Run("click FilterPhysical"); // only physical: Hardy 8 and Path of Steel 11
		Assert.Equal(new[] { 8, 11 }, Offered());
		Assert.Equal(Color.green, filter.color);
		Run("click FilterPhysical"); // physical filtered out
		// With physical excluded, only three choices remain, so 12 fits without paging.
		Assert.Equal(new[] { 9, 10, 12 }, Offered());
		Assert.Equal(Color.red, filter.color);
		Run("click FilterPhysical"); // neutral
		Assert.Equal(new[] { 8, 9, 10, 11 }, Offered());
		Assert.Equal(Color.white, filter.color);

		// Clicking the selected talent again clears the selection and closes the choice window.
		Run("talent 1");
		Assert.Null(Picker.selectedTalent);
		Assert.False(T(1).selectionMark.activeSelf);
		Assert.False(Picker.talentChoiceWindow.gameObject.activeSelf);
		Assert.DoesNotContain("offered", player.Screen());
	}

	[Fact]
	public void MagicIsNotOfferedFromAClassOnceTheAvatarHasMagic()
	{
		NewAvatar("Scholar");
		Run("talent 6");
		// Class node 6 offers three talents, two of them magic.
		Assert.Equal(new[] { 25, 26, 27 }, Offered()); // 26 and 27 are magic
		Run("talent 27");
		Assert.Equal(new[] { 6, 27 }, Taken());
		// Once a magic talent is taken, the class node stops offering its other magic choice,
		// leaving only 25.
		Run("talent 6");
		Assert.Equal(new[] { 25 }, Offered());
		Run("talent 6", "talent 27"); // not from a class: Occult Lore offers its magic choices
		Assert.Equal(new[] { 43, 44 }, Offered());
	}

	[Fact]
	public void AddingTalentsCountsTheirXpAndClasses()
	{
		NewAvatar("Captain");
		Take(3, 16);
		// preservedParent records the id of the talent the new one was taken from.
		Assert.Equal(3, T(16).preservedParent);
		Assert.Contains("XpLabel: 1 xp", player.Screen());
		// Running xp: 16 costs 1 and capstone 36 costs 1, so the total is 2 here.
		Take(16, 36); // first capstone: 1
		Take(3, 18);
		Take(18, 37);
		Assert.Equal(18, T(37).preservedParent);
		Take(37, 7); // a second class: 2
		Assert.True(Game.classTactician);
		Assert.Equal(37, T(7).preservedParent);
		// branchParent holds the object the talent was taken from, while preservedParent holds
		// that object's id.
		Assert.Same(T(37), T(7).branchParent);
		Take(7, 29);
		Take(29, 45); // second capstone: 2
		Take(7, 30); // boss card node
		// The total is 10 xp: 3 is free, 16, 36 and the second class's extra cost add 1 + 1 + 2,
		// 45 adds 2, and 18, 37, 29 and 30 add the remaining 4.
		Assert.Equal(new[] { 3, 7, 16, 18, 29, 30, 36, 37, 45 }, Taken());
		string screen = player.Screen();
		Assert.Contains("XpLabel: 10 xp", screen);
		foreach (var t in Game.avatarTalents) Assert.Contains("talent " + t.id + " " + t.title + " (" + t.gridX + "," + t.gridY + ") taken", screen);
		// No two of the nine taken talents share a grid cell.
		Assert.Equal(9, Game.avatarTalents.Select(t => (t.gridX, t.gridY)).Distinct().Count());
		// The boss card node does not yet show in bosscardsAllowed while the picker is open; it
		// rises to 2 only after leaving to the Menu.
		Assert.Equal(1, Game.bosscardsAllowed);

		Run("click Menu");
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.Equal(2, Game.bosscardsAllowed);
		Assert.Equal(35, Game.maxCardValue);

		Run("click new Saveslot button", "click PickAthlete");
		// A new avatar starts with no class flags from the previous avatar.
		Assert.False(Game.classCaptain || Game.classTactician);
		Take(2, 15); // card value node
		Assert.Contains("XpLabel: 1 xp", player.Screen());
		Run("click Menu");
		// The card limit and boss card count follow the avatar just built, so the Athlete's card
		// value node gives 36 and one boss card.
		Assert.Equal(36, Game.maxCardValue);
		Assert.Equal(1, Game.bosscardsAllowed);
	}

	[Fact]
	public void SpectraNodeOpensTheSpectraWindow()
	{
		NewAvatar("Diplomat");
		Take(5, 24);
		// Taking spectra node 24 only opens the spectra window, and it is not taken until a
		// spectra choice is picked.
		Assert.True(Picker.spectraChoiceWindow.activeSelf);
		Assert.Equal(new[] { 22, 23, 24, 49, 50, 51 }, Offered());
		Assert.Equal(new[] { "+0", "+1", "+3" }, Labels());
		// The spectra choices are moved under the window's display field while it is open.
		Assert.All(new[] { 49, 50, 51 }, id => Assert.Same(Picker.spectraDisplayField.transform, T(id).transform.parent));
		Run("call TalentsPicker.CancelSpectraWindow");
		Assert.False(Picker.spectraChoiceWindow.activeSelf);
		Assert.Equal(new[] { 5 }, Taken());

		// Picking a spectra choice takes the start node and the choice together, each with its own
		// parent recorded.
		Run("talent 24", "talent 50");
		Assert.False(Picker.spectraChoiceWindow.activeSelf);
		Assert.Equal(new[] { 5, 24, 50 }, Taken());
		Assert.Equal(5, T(24).preservedParent);
		Assert.Equal(24, T(50).preservedParent);
		Assert.Contains("XpLabel: 1 xp", player.Screen()); // the spectra start node is free
		Assert.Contains("talent 50 Noble", player.Screen());
	}

	[Fact]
	public void RemovingTalents()
	{
		NewAvatar("Captain");
		// Invoked directly because no talent is selected yet, and the refusal comes back as an
		// alert.
		Run("call TalentsPicker.RequestRemoveSelectedTalent");
		Assert.Contains("AlertText: No talent selected.", player.Screen());
		Run("click AlertBack");
		Take(3, 18);
		Take(18, 37);
		Take(37, 7);

		// The confirmation names the selected talent's title before anything is removed.
		Run("talent 18", "click RemoveTalent");
		Assert.Contains("This will remove the selected Field Orders talent. Are you sure?", player.Screen());
		Run("click AlertConfirm");
		// 18 is refused because 37, and through it 7, were taken from it, so a talent with taken
		// children cannot be removed.
		Assert.Contains("AlertText: Cannot remove talents that are branched from", player.Screen());
		Run("click AlertBack");
		Assert.Equal(new[] { 3, 7, 18, 37 }, Taken());

		Run("talent 7", "click RemoveTalent", "click AlertCancel");
		Assert.Equal(new[] { 3, 7, 18, 37 }, Taken());
		// 7 has no children, so it goes: the Tactician flag clears, Captain stays, the selection
		// is cleared and xp drops from 4 to 2.
		Run("click RemoveTalent", "click AlertConfirm");
		Assert.Equal(new[] { 3, 18, 37 }, Taken());
		Assert.False(Game.classTactician);
		Assert.True(Game.classCaptain);
		Assert.Null(Picker.selectedTalent);
		Assert.Contains("XpLabel: 2 xp", player.Screen());
		Assert.DoesNotContain("Tactician", player.Screen());

		NewAvatar("Diplomat");
		Run("talent 5", "talent 24", "talent 50");
		// Removing the spectra choice also drops start node 24, leaving only the class and 0 xp.
		Run("talent 50", "click RemoveTalent", "click AlertConfirm");
		Assert.Equal(new[] { 5 }, Taken());
		Assert.Contains("XpLabel: 0 xp", player.Screen());
	}

	[Fact]
	public void AptitudesWithinTheRulesAndThePool()
	{
		NewAvatar("Athlete");
		// No Down buttons at the start, since every aptitude begins at its lowest allowed value.
		Assert.DoesNotContain("Down:", player.Screen());
		string screen;
		Run("click PhysicalUp", "click PhysicalUp", "click PhysicalUp");
		// The Athlete starts Physical at 1 with a pool of 3, so three Ups give (4, 0).
		Assert.Equal((4, 0), (Game.aptitudePhysical, Game.aptitudePointsPool));
		screen = player.Screen();
		Assert.Contains("PhysicalValue: 4", screen);
		Assert.Contains("[button] PhysicalDown", screen);
		Assert.DoesNotContain("Up:", screen); // the pool is spent
		// Called directly because the Up buttons are hidden. With the pool spent, neither call
		// changes a value, and Wealth stays at its starting 1.
		Run("call TalentsPicker.AddPhysicalAptitude", "call TalentsPicker.AddWealthAptitude");
		Assert.Equal((4, 1, 0), (Game.aptitudePhysical, Game.aptitudeWealth, Game.aptitudePointsPool));
		Run("click PhysicalDown", "click PhysicalDown", "click PhysicalDown");
		Assert.DoesNotContain("PhysicalDown", player.Screen());
		// At 1, a direct Remove is refused as well, so the state returns to (1, 3).
		Run("call TalentsPicker.RemovePhysicalAptitude");
		Assert.Equal((1, 3), (Game.aptitudePhysical, Game.aptitudePointsPool));

		Run("click MagicalUp", "click MagicalUp");
		Assert.Equal(3, Game.aptitudeMagical);
		Assert.DoesNotContain("MagicalUp", player.Screen()); // Magical stops at 3
		Run("call TalentsPicker.AddMagicalAptitude", "click WealthUp");
		// The pool goes from 3 to 1 after two Magical Ups and to 0 after one Wealth Up, while the
		// direct Magical add at 3 is refused.
		Assert.Equal((3, 2, 0), (Game.aptitudeMagical, Game.aptitudeWealth, Game.aptitudePointsPool));
		Assert.DoesNotContain("WealthUp", player.Screen());

		Take(2, 13); // Strong Arm: a physical aptitude increase
		// The shown value includes talent bonuses, while Game.aptitudePhysical stays at the bought
		// value of 1.
		Assert.Contains("PhysicalValue: 2", player.Screen());
		Take(2, 14); // Sprinter: a physical sub-aptitude
		Assert.Contains("PhysicalValue: 2+", player.Screen());
		Assert.Equal(1, Game.aptitudePhysical);

		// Rules not enforced (the Menu's option): 0 to 10, whatever the pool
		player.Boot(dir, 1920, 1080);
		// EnforceRules in Options turns the rules off before the new avatar is made.
		Run("click AlertCancel", "click Options", "click EnforceRules", "click OptionsBack", "click new Saveslot button", "click PickAthlete");
		Run("click SocialDown");
		Assert.Equal(0, Game.aptitudeSocial);
		Assert.DoesNotContain("SocialDown", player.Screen());
		for (int i = 0; i < 9; i++) Run("click PhysicalUp");
		// Social going from 1 to 0 refunds a point, so the pool is 4, and nine Ups take Physical
		// to 10 and the pool to 4 - 9 = -5.
		Assert.Equal((10, -5), (Game.aptitudePhysical, Game.aptitudePointsPool));
		screen = player.Screen();
		Assert.Contains("PhysicalValue: 10", screen);
		// With rules off, a negative pool does not hide Up buttons.
		Assert.Contains("WealthUp", screen);
	}

	[Fact]
	public void NameInstructionsAndTheDeckRulesBeforePlay()
	{
		NewAvatar("Scholar");
		Run("type AvatarName Bob");
		Assert.Equal("Bob", Game.avatarName);
		Run("click Instructions");
		Assert.Contains("InstructionsText: Click a taken talent", player.Screen());
		Run("click InstructionsClose");
		Assert.DoesNotContain("InstructionsText", player.Screen());

		// Play: the default deck is 20 cards of value 30 with one boss card
		Card extra = CardManager.deck.First(c => !c.isBossCard);
		// Moving one ordinary card out leaves 19 in the deck, below the 20-card minimum.
		CardManager.SendCardToZone(extra, CardManager.pool);
		Run("click Play");
		Assert.Contains("AlertText: You have less than 20 cards.", player.Screen());
		Run("click AlertBack");
		CardManager.SendCardToZone(extra, CardManager.deck);
		// With the card back, adding both cards makes 22 cards, which passes the count check but
		// breaks the value and boss card rules.
		foreach (int id in new[] { 36, 39 }) CardManager.SendCardToZone(CardManager.pool.Single(c => c.id == id), CardManager.deck); // value 6 and a boss card
		Run("click Play");
		string screen = player.Screen();
		Assert.DoesNotContain("less than 20", screen);
		// Both rule breaks are reported in one alert.
		Assert.Contains("The deckvalue exceeds your limit.", screen);
		Assert.Contains("You have too many boss cards.", screen);
		Run("click AlertBack");
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		// A refused Play keeps the picker open and creates no save slot.
		Assert.Empty(Game.activeSaveSlots);
	}
}
