/*
 * Drives the deck builder through the console player as the game does: Open boots the game,
 * dismisses the opening alert, runs any avatar setup, moves the chosen cards into CardManager.deck
 * and then enters the Deckbuilder scene. Each test then acts with player commands ("click",
 * "card", "hover", "type", "screen") and checks the DeckBuilder found in the scene, the card lists
 * of CardManager and the printed screen. Line, Ids, Stats, AssertPool and AssertFullDeck turn that
 * state into arrays and strings that can be compared. Open may be called again within one test to
 * start over with another deck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The deck builder, reached as the game reaches it, with the avatar set in GameManager.</summary>
public class DeckbuilderTests : GameTest
{

	/// <summary>
	/// Searched for again on each read, so after a second Open it finds the builder of the newly
	/// loaded scene.
	/// </summary>
	static DeckBuilder Builder => UnityEngine.Object.FindObjectOfType<DeckBuilder>();

	/// <summary>Boots, gives the avatar the given deck (the default deck when null) and opens the deck builder.</summary>
	void Open(IEnumerable<int> deck = null, Action avatar = null)
	{
		player.Boot(dir, 1920, 1080);
		// The boot shows an alert that has to be dismissed before the builder can be reached.
		player.Run("click AlertCancel");
		// Runs before the cards are added, so talents and the recalculated deck values are already
		// in place when the builder opens.
		avatar?.Invoke();
		// A null deck uses the default deck's comma-separated ids; an empty array leaves the deck
		// empty. Single throws unless exactly one pool card has the id.
		foreach (int id in deck ?? Game.defaultDeck.text.Split(',').Select(int.Parse))
			CardManager.SendCardToZone(CardManager.pool.Single(c => c.id == id), CardManager.deck);
		Enter();
	}

	void Enter()
	{
		// The current state is exited before the scene loads, and Settle lets the load finish,
		// since the operation only completes a frame later.
		GameManager.GameState.Exit();
		Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Deckbuilder);
		player.Settle();
		Assert.IsType<DeckBuilder>(GameManager.GameState);
	}

	/// <summary>The ids of the line's shown cards, by the slot each stands on (0 where no card).</summary>
	static int[] Line(List<Card> cards, RectTransform[] slots) =>
		slots.Select(s => cards.Where(c => c.isVisible && c.transform.position == s.position).Select(c => c.id).SingleOrDefault()).ToArray();

	static int[] Ids(List<Card> cards) => cards.Select(c => c.id).ToArray();

	[Fact]
	public void CardLinesShowPoolAndDeckSortedAndScrollToTheirEnds()
	{
		Open();
		var db = Builder;
		Assert.Same(Game.canvasH.deckbuilder.cardPoolSlots, db.poolSlots);
		Assert.Same(Game.canvasH.deckbuilder.deckSlots, db.deckSlots);

		int[] deck = Ids(CardManager.deck);
		Assert.Equal(deck.OrderBy(i => i), deck);
		// The default deck has 20 cards, and the pool holds the rest of ids 1 to 40 in id order.
		Assert.Equal(20, deck.Length);
		Assert.Equal(deck.Take(8), Line(CardManager.deck, db.deckSlots));
		int[] pool = Ids(CardManager.filteredPool);
		Assert.Equal(Enumerable.Range(1, 40).Except(deck), pool);
		Assert.Equal(pool.Take(8), Line(CardManager.filteredPool, db.poolSlots));
		// Only the first eight cards of each line are shown; the rest are hidden.
		Assert.All(CardManager.deck.Skip(8).Concat(CardManager.filteredPool.Skip(8)), c => Assert.False(c.isVisible));
		Assert.Contains("card 1 Shove (Deck)", player.Screen());
		Assert.DoesNotContain("card 40 ", player.Screen());

		// Thirty clicks are more than enough: the deck line stops with its last two cards (19 and
		// 20 of 20) in the first two slots.
		for (int i = 0; i < 30; i++) player.Run("click DeckRight");
		Assert.Equal(new[] { deck[18], deck[19], 0, 0, 0, 0, 0, 0 }, Line(CardManager.deck, db.deckSlots));
		// The pool line stops at the other end, with its first two cards in the last two slots;
		// one click right then shifts it by one slot.
		for (int i = 0; i < 30; i++) player.Run("click PoolLeft");
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, pool[0], pool[1] }, Line(CardManager.filteredPool, db.poolSlots));
		player.Run("click PoolRight");
		Assert.Equal(new[] { 0, 0, 0, 0, 0, pool[0], pool[1], pool[2] }, Line(CardManager.filteredPool, db.poolSlots));
		player.Run("screen 1080 1920"); // the vertical canvas hands its slots over, the lines keep their places
		Assert.Same(Game.canvasV.deckbuilder.cardPoolSlots, db.poolSlots);
		Assert.Equal(new[] { deck[18], deck[19], 0, 0, 0, 0, 0, 0 }, Line(CardManager.deck, db.deckSlots));
	}

	[Fact]
	public void ClickingMovesACardBetweenPoolAndDeckAndPointingTellsWhichWay()
	{
		Open();
		Card card = CardManager.pool.Single(c => c.id == 11);
		player.Run("hover 11");
		Assert.Equal("Add to deck", card.actiondisplay.text);
		Assert.True(card.actionDisplayObject.activeSelf);
		Assert.Same(card.cardImage, Builder.cardArtDisplay.sprite);

		// A "card" command that succeeds prints nothing.
		Assert.Equal("", player.Run("card 11"));
		Assert.Equal(Card.CardState.Deck, card.cardState);
		Assert.DoesNotContain(11, Ids(CardManager.pool));
		Assert.Equal(Ids(CardManager.deck).OrderBy(i => i), Ids(CardManager.deck));
		Assert.Contains(11, Line(CardManager.deck, Builder.deckSlots));
		// The 20-card default deck plus card 11 gives 21 against the limit of 20.
		Assert.Equal("21/20", Builder.deckCountText.text);
		player.Run("hover 11");
		Assert.Equal("Remove from deck", card.actiondisplay.text);

		Assert.Equal("", player.Run("card 11"));
		Assert.Equal(Card.CardState.Pool, card.cardState);
		Assert.Contains(11, Ids(CardManager.filteredPool));
		Assert.Contains(11, Line(CardManager.filteredPool, Builder.poolSlots));
		player.Run("hover 11");
		Assert.Equal("Add to deck", card.actiondisplay.text);
	}

	[Fact]
	public void StatisticsCountTheDeckAgainstTheLimitsTheTalentsRaise()
	{
		Open(null, () =>
		{
			Game.avatarTalents.AddRange(Game.allTalents.Where(t => t.id == 10 || t.id == 30)); // a card value node and a boss card node
			Game.RecalculateDeckValues();
		});
		Assert.NotEqual(Builder.deckCountGood, Builder.deckCountBad);
		// With talents 10 and 30 the limits become value 36 and two boss cards.
		Assert.Equal("20/20 30/36 1/2 P21 S18 Me14 Ma1", Stats()); // the default deck
		player.Run("card 1");
		// Removing Shove drops the count to 19, which is shown in the bad colour; its value of 0
		// leaves 30/36, and physical falls from 21 to 20.
		Assert.Equal("19/20 bad 30/36 1/2 P20 S18 Me14 Ma1", Stats());
		for (int i = 0; i < 30; i++) player.Run("click PoolRight");
		Run("card 39", "card 40", "click Filter6", "card 35", "card 36");
		// After cards 39, 40, 35 and 36 are added, the deck has 23 cards, value 42 against 36 and
		// three boss cards against two, and all three are shown in the bad colour.
		Assert.Equal("23/20 42/36 bad 3/2 bad P22 S27 Me22 Ma9", Stats());
	}

	/// <summary>The statistics texts (" bad" after one in the bad colour) and the four aptitude sums.</summary>
	static string Stats()
	{
		var db = Builder;
		return string.Join(" ", new[] { db.deckCountText, db.deckValueText, db.bossCardText }.Select(t => t.text + (t.color == db.deckCountBad ? " bad" : "")))
			+ " P" + db.deckPhysicalValueText.text + " S" + db.deckSocialValueText.text + " Me" + db.deckMentalValueText.text + " Ma" + db.deckMagicalValueText.text;
	}

	/// <summary>
	/// In the same order as the images array below, so Filters[i] is the button whose colour is
	/// images[i].
	/// </summary>
	static readonly string[] Filters = "0 1 2 3 4 5 6 Physical Social Mental Magical Boss".Split(' ').Select(n => "Filter" + n).ToArray();

	[Fact]
	public void FiltersCycleOnOffNeutralAndThePoolShowsOnlyTheCardsThatPass()
	{
		Open(new int[0]);
		var db = Builder;
		var images = new[] { db.filter0Button, db.filter1Button, db.filter2Button, db.filter3Button, db.filter4Button, db.filter5Button,
			db.filter6Button, db.filterPButton, db.filterSButton, db.filterMeButton, db.filterMaButton, db.filterBButton };
		Assert.Equal(3, new[] { db.filterOn, db.filterOff, db.filterNeutral }.Distinct().Count());
		// Each filter cycles neutral, on, off and back to neutral; after a full cycle every one of
		// the 40 pool cards passes again.
		for (int i = 0; i < Filters.Length; i++)
		{
			Assert.Equal(db.filterNeutral, images[i].color);
			foreach (var colour in new[] { db.filterOn, db.filterOff, db.filterNeutral })
			{
				Assert.Equal("", player.Run("click " + Filters[i]));
				Assert.Equal(colour, images[i].color);
			}
			Assert.Equal(40, CardManager.filteredPool.Count);
		}

		player.Run("click FilterMagical");
		AssertPool(c => c.magical > 0);
		Assert.Equal(new[] { 4, 11, 12, 19, 20, 24, 29, 30 }, Line(CardManager.filteredPool, db.poolSlots));
		// Filters that are on are joined by or: value 2 widens the magical selection.
		player.Run("click Filter2");
		AssertPool(c => c.magical > 0 || c.value == 2);
		// A second click turns Magical off, which excludes magical cards, so only value-2 cards
		// without magic remain.
		player.Run("click FilterMagical");
		AssertPool(c => c.magical == 0 && c.value == 2);
		// Two clicks take Boss from neutral through on to off, excluding boss cards.
		player.Run("click FilterBoss");
		player.Run("click FilterBoss");
		AssertPool(c => c.magical == 0 && c.value == 2 && !c.isBossCard);
		// Filter2 goes from on through off back to neutral, so value no longer counts before
		// Physical is turned on.
		player.Run("click Filter2");
		player.Run("click Filter2");
		player.Run("click FilterPhysical");
		AssertPool(c => c.magical == 0 && !c.isBossCard && c.physical > 0);
		Assert.Contains("card 1 Shove (Pool)", player.Screen());
		Assert.DoesNotContain("card 2 Bluff", player.Screen());
	}

	static void AssertPool(Func<Card, bool> passes)
	{
		// The filtered pool is exactly the passing cards in id order; NotEmpty keeps the check
		// from passing on an empty pool.
		Assert.Equal(Ids(CardManager.pool.Where(passes).OrderBy(c => c.id).ToList()), Ids(CardManager.filteredPool));
		Assert.NotEmpty(CardManager.filteredPool);
		Assert.All(CardManager.pool.Where(c => !passes(c)), c => Assert.False(c.isVisible));
	}

	/// <summary>
	/// Empty when the alert window is hidden, so tests can check that no alert is showing.
	/// </summary>
	static string Alert => Game.alertWindow.activeSelf ? Game.alertWindowText.text : "";

	[Fact]
	public void GenerateBuildsAFullDeckAutofillKeepsTheCardsAndBothRefuseWhatCannotFit()
	{
		Open(new int[0], () =>
		{
			Game.avatarTalents.AddRange(Game.allTalents.Where(t => t.id == 10 || t.id == 30));
			Game.RecalculateDeckValues();
		});
		Assert.Equal("Generate deck", Builder.generateDeckText.text);
		player.Run("click GenerateDeck");
		Assert.StartsWith("Would you like to generate a recommended deck?", Alert);
		Assert.Contains("[button] AlertConfirm: Generate deck", player.Screen());
		player.Run("click AlertConfirm");
		Assert.Equal("", Alert);
		AssertFullDeck(36, 2);
		Open(new int[0]);
		player.Run("click GenerateDeck");
		player.Run("click AlertConfirm");
		AssertFullDeck(35, 1);

		Open(Enumerable.Range(1, 10)); // value 6, Shove (value 0) first
		Assert.Equal("Autofill deck", Builder.generateDeckText.text);
		player.Run("click GenerateDeck");
		Assert.StartsWith("Would you like to fill out your deck with recommended cards?", Alert);
		player.Run("click AlertConfirm");
		// Autofill keeps the ten cards already chosen and adds the rest after them in id order.
		Assert.Equal(Enumerable.Range(1, 10), Ids(CardManager.deck).Take(10));
		AssertFullDeck(35, 1);

		Open(new[] { 27, 28, 31, 32, 33, 34, 35, 36 }); // 41 over 35
		player.Run("click GenerateDeck");
		Assert.Equal("Your deck value already exceeds your maximum.", Alert);
		player.Run("click AlertBack");
		player.Run("card 27");
		player.Run("card 28"); // 33 in six cards: the other fourteen cost at least 10
		player.Run("click GenerateDeck");
		Assert.StartsWith("Based on the cards already in your deck, it is not possible to auto-fill", Alert);
		player.Run("click AlertBack");
		// Once rules are not enforced, the same deck that was refused can be autofilled.
		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		player.Run("click GenerateDeck");
		Assert.StartsWith("Would you like to fill out your deck", Alert);
	}

	void AssertFullDeck(int limit, int bosses)
	{
		Assert.Equal(20, CardManager.deck.Count);
		Assert.Equal(bosses, CardManager.deck.Count(c => c.isBossCard));
		// A generated deck may fall up to 2 below the value limit, never over it.
		Assert.InRange(CardManager.deck.Sum(c => c.value), limit - 2, limit);
		Assert.Equal(Ids(CardManager.deck).OrderBy(i => i), Ids(CardManager.deck));
		Assert.Equal("20/20", Builder.deckCountText.text);
		Assert.Equal(Builder.deckCountGood, Builder.deckValueText.color);
	}

	[Fact]
	public void PlayIsRefusedWithEveryAlertThatAppliesUnlessRulesAreNotEnforced()
	{
		Open(new int[0]);
		player.Run("click Play");
		// An empty deck is refused even after rules stop being enforced.
		Assert.Equal("You cannot enter play mode without cards in your deck.", Alert);
		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		player.Run("click AlertBack");
		player.Run("click Play");
		Assert.Equal("You cannot enter play mode without cards in your deck.", Alert);

		Open(new[] { 30, 31, 32, 33, 34, 35, 36, 38, 39 });
		player.Run("click Play");
		// Every alert that applies is shown at once, joined by CRLF, in the order count, value,
		// bosses, and the scene does not change.
		Assert.Equal("You have less than 20 cards.\r\nThe deckvalue exceeds your limit.\r\nYou have too many boss cards.", Alert);
		Assert.Equal(ScenesManager.SceneTypes.Deckbuilder, Singleton<ScenesManager>.Instance.currentScene);
		player.Run("click AlertBack");
		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		player.Run("click Play");
		Assert.Equal("", Alert);
		Assert.Equal(ScenesManager.SceneTypes.Play, Singleton<ScenesManager>.Instance.currentScene);
	}

	[Fact]
	public void ClassTogglesAndNameChangeTheAvatar()
	{
		Open(null, () =>
		{
			Game.classDetective = true;
			Game.avatarName = "Old Name";
		});
		var db = Builder;
		Assert.Contains("[input] AvatarName: Old Name", player.Screen());
		// The class toggles start hidden until ClassTogglesSwitch is clicked.
		Assert.False(db.visibleClassToggles.activeSelf);
		player.Run("click ClassTogglesSwitch");
		Assert.True(db.visibleClassToggles.activeSelf);
		Assert.False(db.hiddenClassToggles.activeSelf);
		Assert.Contains("[toggle] Detective: on", player.Screen());
		Assert.Contains("[toggle] Captain: off", player.Screen());

		player.Run("click Captain");
		player.Run("click Detective");
		player.Run("click Adventurer");
		// Each click flips one toggle: Detective goes off while Captain and Adventurer go on.
		Assert.True(Game.classCaptain && Game.classAdventurer);
		Assert.False(Game.classDetective || Game.classAthlete || Game.classScholar || Game.classTactician || Game.classDiplomat);
		player.Run("type AvatarName Zora");
		Assert.Equal("Zora", Game.avatarName);
		// Talents leaves the builder for the talent picker scene.
		player.Run("click Talents");
		Assert.Equal(ScenesManager.SceneTypes.Talentpicker, Singleton<ScenesManager>.Instance.currentScene);
	}
}
