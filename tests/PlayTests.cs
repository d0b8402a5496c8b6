/*
 * Tests the Play screen. EnterPlay boots into a fresh folder, builds an avatar from picker words,
 * presses Play, and then moves chosen cards to the top of the shuffled deck so that later draws
 * are known. The tests read CardManager's static zone lists (deck, hand, discardPile, marked,
 * retained, selected, the adapt fields) and the live Play object's UI. Click and Draw send one
 * command per card, and Alert reads the alert text and then dismisses it. Undo, the class
 * abilities (mark, analyse, retain, adapt) and their enforced rules are checked through what these
 * lists hold after each step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The Play screen, reached as the game reaches it (avatar set, default deck in the deck), tried as a new user would.</summary>
public class PlayTests : GameTest
{

	/// <summary>
	/// Found on each read; it is null once the game has left Play.
	/// </summary>
	static Play Play => UnityEngine.Object.FindObjectOfType<Play>();
	static int[] Ids(IEnumerable<Card> zone) => zone.Select(c => c.id).ToArray();
	/// <summary>
	/// isVisible marks the cards the pile viewer is currently showing, so this gives the viewer's
	/// window over the zone.
	/// </summary>
	static int[] Shown(List<Card> zone) => Ids(zone.Where(c => c.isVisible));
	/// <summary>
	/// Searches inactive children too; First throws if no card has that id.
	/// </summary>
	static Card Find(int id) => Game.cards.GetComponentsInChildren<Card>(true).First(c => c.id == id);

	/// <summary>New Avatar, clicks in the picker (a number takes that talent), then Play with the default deck.</summary>
	int[] EnterPlay(string picker, params int[] top)
	{
		player.Boot(dir, 1920, 1080);
		// Each test starts in a fresh folder, so the first-start alert is always there to cancel.
		Run("click AlertCancel", "click new Saveslot button");
		// Words that start with a digit become "talent n", and all other words are clicked. For
		// example, "PickCaptain 3 18" clicks PickCaptain and then takes talents 3 and 18.
		foreach (string w in picker.Split()) Run(char.IsDigit(w[0]) ? "talent " + w : "click " + w);
		Run("click Play");
		foreach (int id in top.Reverse()) // these cards on top of the shuffled deck, in this order
		{
			// Inserting at 0 in reverse order leaves the cards in the order given. For top 1, 22,
			// 5, the loop inserts 5, then 22, then 1, so the deck starts 1, 22, 5.
			CardManager.deck.Remove(Find(id));
			CardManager.deck.Insert(0, Find(id));
		}
		// The default deck in file order, before shuffling, which the tests compare against the
		// shuffled deck.
		return Game.defaultDeck.text.Split(',').Select(int.Parse).ToArray();
	}

	/// <summary>Clicks cards one by one (each command runs frames enough for a card to take the next click).</summary>
	void Click(params int[] ids)
	{
		foreach (int id in ids) Run("card " + id);
	}

	void Draw(int n)
	{
		for (int i = 0; i < n; i++) Run("click Deck");
	}

	string Alert()
	{
		// Read before dismissing; it is "" when no alert is open.
		string text = Game.alertWindow.activeSelf ? Game.alertWindowText.text : "";
		Run("click AlertBack");
		return text;
	}

	[Fact]
	public void EnteringShowsTheShuffledDeckFaceDownAndTheAvatarsClassZones()
	{
		int[] ids = EnterPlay("PickCaptain 3 18 18 37 37 7");

		// The deck holds the same cards as the default deck, but in a different order, so it was
		// shuffled.
		Assert.Equal(ids.OrderBy(i => i), Ids(CardManager.deck).OrderBy(i => i));
		Assert.NotEqual(ids, Ids(CardManager.deck));
		Assert.All(CardManager.deck, c => Assert.True(c.cardState == Card.CardState.Deck && !c.isFaceUp && !c.isVisible));
		// All 20 cards are in the deck and none in the discard pile.
		Assert.Equal(("20", "0"), (Play.deckCounter.text, Play.discardCounter.text));
		// The marked zone is shown for a Captain; the other class zones stay hidden.
		Assert.True(Play.marked.activeSelf);
		Assert.False(Play.analyse.activeSelf || Play.retained.activeSelf || Play.exchangedPile.activeSelf || Play.discardPileViewer.activeSelf || Play.selectedValue.activeSelf);
		string screen = player.Screen();
		Assert.Contains("[button] Mark", screen);
		Assert.DoesNotContain("Retain", screen);
		Assert.DoesNotContain("Cards:", screen);
		Run("click Instructions");
		// The instructions are the base text followed by one indented paragraph per class ability
		// the avatar has.
		Assert.Contains("PlayInstructionsText: " + Play.basePlayInstructions + "\n    " + Play.captainPlayInstructions + "\n    " + Play.tacticianPlayInstructions + "\n", player.Screen());
		// The cards are hidden while the instructions cover the screen.
		Assert.False(Game.cards.activeSelf);
		Run("click InstructionsClose");
		Assert.True(Game.cards.activeSelf);
	}

	[Fact]
	public void DrawTakesTheTopCardUntilTheHandIsFullOrTheDeckEmpty()
	{
		EnterPlay("PickAthlete");
		int top = CardManager.deck[0].id;
		Draw(1);
		Assert.Equal(new[] { top }, Ids(CardManager.hand));
		Assert.True(CardManager.hand[0].isFaceUp && CardManager.hand[0].isVisible);

		// Five more draws fill the hand to 6, and the sixth click is refused with an alert.
		Draw(6);
		Assert.Equal(6, CardManager.hand.Count);
		Assert.StartsWith("You are already holding 6 cards.", Alert());
		// The deck runs 14 → 8 → 2 → 0: each time the full hand is discarded and 6 more are drawn,
		// and the last time only the 2 left are drawn.
		for (int i = 0; i < 3; i++)
		{
			Run("click DiscardHand");
			Draw(i < 2 ? 6 : 2);
		}
		Draw(1);
		Assert.Equal(2, CardManager.hand.Count);
		Assert.StartsWith("No more cards to draw. Please shuffle your deck.", Alert());
	}

	[Fact]
	public void PlayingSumsThePlayedCardsAndDiscardingFillsThePileViewer()
	{
		EnterPlay("PickAthlete", 1, 22, 5, 6, 7, 8, 9, 10, 13, 14);
		Draw(2);
		Click(1); // Shove: physical 1, value 0
		Assert.Equal("1", Play.selectedPhysicalValueText.text);
		Assert.False(Play.selectedValue.activeSelf || Play.selectedSocialValue.activeSelf || Play.selectedMentalValue.activeSelf || Play.selectedMagicalValue.activeSelf);
		Click(22); // Rousing Cheer: physical 1, social 3, value 3
		string screen = player.Screen();
		// The played values add up: physical 1 + 1 = 2, social 3, and value 0 + 3 = 3. Zero sums
		// such as mental are not shown.
		Assert.Contains("PlayedValueText: 3", screen);
		Assert.Contains("PlayedPhysicalText: 2", screen);
		Assert.Contains("PlayedSocialText: 3", screen);
		Assert.DoesNotContain("PlayedMental", screen);

		// Clicking a played card again discards it, and its physical 1 comes out of the sum.
		Click(1);
		Assert.Equal(new[] { 1 }, Ids(CardManager.discardPile));
		Assert.Equal(("1", "1"), (Play.selectedPhysicalValueText.text, Play.discardCounter.text));

		Draw(6);
		Run("click DiscardHand");
		Draw(2);
		Run("click DiscardHand", "click DiscardPile");
		// Card 22 is still played, so it is not in the pile; the cards discarded with the hands
		// follow card 1 in the order they were drawn.
		Assert.Equal(new[] { 1, 5, 6, 7, 8, 9, 10, 13, 14 }, Ids(CardManager.discardPile));
		Assert.Equal(new[] { 1, 5, 6, 7, 8, 9 }, Shown(CardManager.discardPile));
		Run("click DiscardScrollRight", "click DiscardScrollRight");
		Assert.Equal(new[] { 5, 6, 7, 8, 9, 10, 13 }, Shown(CardManager.discardPile));
		Run("click DiscardPileClose");
		// Closing the viewer hides every card in the pile.
		Assert.Empty(Shown(CardManager.discardPile));
	}

	[Fact]
	public void ShuffleBlinksWhileThePileIsBiggerAndIsRefusedForACaptainWithTwoMarkedCards()
	{
		EnterPlay("PickCaptain");
		// 12 cards are now in the pile against 8 in the deck.
		Draw(6);
		Run("click DiscardHand");
		Draw(6);
		Run("click DiscardHand");
		Color blink = Play.shuffleButtonText.color;
		for (int i = 0; i < 20; i++) StandIn.Frame(Player.Step); // a second later
		// One of the two samples is red and the other yellow, in either order; sorting by r + g
		// puts red (1) before yellow (2).
		Assert.Equal(new[] { Color.red, Color.yellow }.OrderBy(c => c.r + c.g), new[] { blink, Play.shuffleButtonText.color }.OrderBy(c => c.r + c.g));

		Run("click Shuffle");
		// Shuffling returns the pile to the deck and stops the blink.
		Assert.Equal(("20", "0"), (Play.deckCounter.text, Play.discardCounter.text));
		Assert.Equal(Color.white, Play.shuffleButtonText.color);

		Draw(3);
		Run("click Mark");
		Click(CardManager.hand[0].id, CardManager.hand[1].id);
		// Two marked cards are held back, and the one card left in hand is discarded before the
		// shuffle is refused.
		Run("click DiscardHand", "click Shuffle");
		Assert.Equal("You cannot shuffle if you have more than 1 marked card.", Alert());
		Assert.Single(CardManager.discardPile);
		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		Run("click Shuffle");
		// With rules off the shuffle goes ahead, but the two marked cards stay marked: 20 − 2 = 18
		// cards in the deck.
		Assert.Equal((0, 18, 2), (CardManager.discardPile.Count, CardManager.deck.Count, CardManager.marked.Count));
	}

	[Fact]
	public void UndoTakesBackTheMovesOneByOneUntilAShuffle()
	{
		EnterPlay("PickAthlete", 5, 6, 7);
		Draw(3);
		Click(5);
		// Undoing the discard puts 6 and 7 back in the hand.
		Run("click DiscardHand", "click Undo");
		Assert.Equal(new[] { 6, 7 }, Ids(CardManager.hand));
		// Undoing the play returns 5 to the end of the hand.
		Run("click Undo");
		Assert.Equal(new[] { 6, 7, 5 }, Ids(CardManager.hand));
		Assert.False(Play.selectedValue.activeSelf || Play.selectedPhysicalValue.activeSelf); // no played card counts
		// Undoing a draw returns the card to the top of the deck.
		Run("click Undo");
		Assert.Equal(new[] { 6, 5 }, Ids(CardManager.hand));
		Assert.Equal(7, CardManager.deck[0].id); // back on top

		// Clicking 5 twice plays it and then discards it.
		Click(5, 5);
		Run("click Shuffle");
		// The shuffle returned the discarded 5 to the deck, and Undo after it leaves the zones as
		// they are: 19 in the deck plus 6 in the hand makes 20.
		Run("click Undo");
		Assert.Equal(new[] { 6 }, Ids(CardManager.hand));
		Assert.Equal(19, CardManager.deck.Count);
	}

	[Fact]
	public void DetectiveAnalysesTheTopCardDrawsItOrPutsItAtTheBottom()
	{
		EnterPlay("PickDetective", 13, 14);
		// Analyse shows the top card, card 13, and colours the toggle as active.
		Run("click Analyse");
		Assert.Equal((13, "Heavy Lift"), (Play.analyseCard.id, Play.analyseCard.nameDisplay.text));
		Assert.Equal(Play.classAbilityToggleActive, Play.analyseToggle.color);
		Run("click ChangeTopCard");
		// ChangeTopCard moves the analysed card to the bottom and closes the view.
		Assert.Equal((14, 13), (CardManager.deck[0].id, CardManager.deck.Last().id));
		Assert.False(Play.analyseCard.gameObject.activeSelf || Play.changeTopCardButton.activeSelf);

		Run("click Analyse");
		Assert.Equal(14, Play.analyseCard.id);
		Assert.Equal("Draw", Play.ActionDisplayCard(Play.analyseCard));
		// Clicking the analysed card draws it, and the detective paragraph ends the instructions.
		Run("click AnalyseCard");
		Assert.Equal(new[] { 14 }, Ids(CardManager.hand));
		Assert.EndsWith(Play.detectivePlayInstructions, Play.playInstructionsText.text);
		Assert.False(Play.analyseCard.gameObject.activeSelf);
		Run("click Analyse", "click Undo"); // 14 goes back on top: the view closes
		Assert.False(Play.analyseCard.gameObject.activeSelf);
		// After the Undo put 14 back on top, analysing and drawing again gives the same hand.
		Run("click Analyse", "click AnalyseCard");
		Assert.Equal(new[] { 14 }, Ids(CardManager.hand));

		CardManager.deck.Clear();
		Run("click Analyse"); // nothing to analyse
		// With an empty deck, Analyse opens neither the card nor the ChangeTopCard button.
		Assert.False(Play.analyseCard.gameObject.activeSelf || Play.changeTopCardButton.activeSelf);
	}

	[Fact]
	public void ScholarRetainsOneCardAndDrawsOrDiscardsIt()
	{
		EnterPlay("PickScholar", 5, 6, 7);
		Draw(3);
		Assert.DoesNotContain("RetainedDiscard", player.Screen());
		Run("click Retain");
		Click(5);
		// The retained card's state is Retained, and the RetainedDiscard button appears.
		Assert.Equal(Card.CardState.Retained, Find(5).cardState);
		Assert.Contains("[button] RetainedDiscard", player.Screen());
		Click(6); // played: Retain is off again

		Run("click Retain");
		Click(7);
		Assert.Equal(new[] { 7 }, Ids(CardManager.retained));
		// Retaining a second card discards the one already retained, so at most one card is
		// retained.
		Assert.Equal(new[] { 5 }, Ids(CardManager.discardPile));
		Click(7);
		// Clicking the retained card draws it back into the hand.
		Assert.Equal(new[] { 7 }, Ids(CardManager.hand));
		Run("click Retain");
		Click(7);
		Run("click RetainedDiscard");
		// RetainedDiscard sends the retained card to the pile and hides the button again.
		Assert.Equal(new[] { 5, 7 }, Ids(CardManager.discardPile));
		Assert.DoesNotContain("RetainedDiscard", player.Screen());
	}

	[Fact]
	public void CaptainMarksHandCardsScrollsThemAndDiscardsOne()
	{
		EnterPlay("PickCaptain", 1, 2, 3, 4, 5, 6, 7);
		Draw(6);
		Run("click Mark");
		Click(1, 2, 3, 4, 5, 6);
		// Six cards are marked, but the viewer shows only the first four.
		Assert.Equal(new[] { 1, 2, 3, 4 }, Shown(CardManager.marked));
		Run("click MarkedScrollRight", "click MarkedScrollRight");
		Assert.Equal(new[] { 2, 3, 4, 5, 6 }, Shown(CardManager.marked));
		Run("click MarkedScrollLeft");
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Shown(CardManager.marked));
		// Clicking a marked card discards it.
		Click(3);
		Assert.Equal(new[] { 3 }, Ids(CardManager.discardPile));
		Run("click Mark");
		Draw(1);
		Click(7);
		// With Mark toggled off, clicking a newly drawn card plays it.
		Assert.Equal(new[] { 7 }, Ids(CardManager.selected));
	}

	[Fact]
	public void TacticianAdaptsADiscardedCardForAHigherExchangeOrAborts()
	{
		string txt = dir + "/a.txt"; // no talent joins Tactician and Scholar: an avatar without talents imported in the picker
		Directory.CreateDirectory(dir);
		// A TXT avatar with an empty name, the classes Tactician and Scholar, and the default
		// deck's cards.
		File.WriteAllText(txt, "Name: Class(es): Tactician, Scholar Cards: " + File.ReadAllText(MainScene.AssetsFolder + "/DefaultDeck.txt"));
		var input = Console.In;
		// The file dialog reads the typed path from Console.In.
		Console.SetIn(new StringReader(txt));
		// ImportAvatar loads the file, and AlertBack dismisses the alert the import raises.
		EnterPlay("ImportAvatar AlertBack", 27, 21, 5, 22, 1, 6);
		Console.SetIn(input);
		Draw(1);
		Run("click DiscardHand");
		// Card 27 is alone in the pile, and the hand is 21, 5, 22, 1, 6.
		Draw(5);
		Run("click DiscardPile");
		Click(27); // Shield Wall, value 4
		Assert.Same(Find(27), CardManager.adaptCard);
		Assert.True(Play.exchangedPile.activeSelf && Play.adaptPlaceholder.activeSelf && Play.adaptPlaceholderCard.id == 27);
		// The target is 5, one more than Shield Wall's 4, because the exchange must be worth more
		// than the adapted card.
		Assert.Contains("ExchangedValue: 0/5", player.Screen());
		Click(21, 5);
		// 21 (Charge, 3) and 5 give 4, which is still short, so the exchange is refused.
		Assert.Contains("ExchangedValue: 4/5", player.Screen());
		Run("click AcceptExchange");
		Assert.Equal("The value of the exchanged cards must be higher than the adapted card.", Alert());
		// Adding 22 (Rousing Cheer, 3) brings the total to 7.
		Click(22);
		Run("click AcceptExchange");
		Assert.Equal(new[] { 1, 6, 27 }, Ids(CardManager.hand));
		// The exchanged cards go to the pile in the reverse of the order they were clicked, and 27
		// joins the hand marked as adapted.
		Assert.Equal(new[] { 22, 5, 21 }, Ids(CardManager.discardPile));
		Assert.Equal(new[] { 27 }, CardManager.adaptedIDs);
		Assert.False(Play.exchangedPile.activeSelf || Play.adaptPlaceholder.activeSelf);

		Run("click DiscardPileClose", "click Retain"); // an adapted card is not retained while rules are enforced
		Assert.Equal("Invalid retain", Play.ActionDisplayCard(Find(27)));
		Click(27);
		Assert.StartsWith("Adapted cards should go to the bottom of the deck", Alert());
		Run("click Retain");
		Click(27);
		Assert.Equal("Return to bottom of the deck", Play.ActionDisplayCard(Find(27)));
		Click(27);
		// Sending the adapted card to the bottom of the deck also removes it from adaptedIDs.
		Assert.Equal(27, CardManager.deck.Last().id);
		Assert.Empty(CardManager.adaptedIDs);

		Run("click DiscardPile");
		Click(22, 1, 1);
		Assert.Equal(new[] { 6, 1 }, Ids(CardManager.hand));
		Click(6);
		Run("click AdaptPlaceholder");
		// AdaptPlaceholder aborts the adapt, and the exchanged 6 goes back into the hand.
		Assert.Equal(new[] { 1, 6 }, Ids(CardManager.hand));
		Assert.False(CardManager.adaptCard || Play.exchangedPile.activeSelf || Play.adaptPlaceholder.activeSelf);
		// Clicking the adapted card again also aborts, leaving no adapt card.
		Click(22, 6, 22);
		Assert.False(CardManager.adaptCard);
		Assert.Equal(new[] { 1, 6 }, Ids(CardManager.hand));

		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		// With rules off, an exchange worth less than the adapted card is accepted: 0 for 3.
		Click(21, 1); // Charge, value 3, for Shove, value 0
		Run("click AcceptExchange", "click DiscardPileClose", "click Retain");
		Click(21);
		Assert.Equal(new[] { 21 }, Ids(CardManager.retained));
		Run("click RetainedDiscard");
		// RetainedDiscard sends an adapted card to the bottom of the deck instead of the pile.
		Assert.Equal(21, CardManager.deck.Last().id);
	}

	string Hover(int id)
	{
		Run("hover " + id);
		// Hovering shows the card's action text and puts its art in the shared art display.
		Assert.True(Find(id).actionDisplayObject.activeSelf);
		Assert.Same(Find(id).cardImage, Play.cardArtDisplay.sprite);
		return Find(id).actiondisplay.text;
	}

	[Fact]
	public void PointingAtACardTellsItsActionAndMenuLeavesPlay()
	{
		EnterPlay("PickTactician", 5, 6, 7, 8, 9);
		Draw(2);
		Run("click DiscardHand");
		Draw(3);
		Click(7);
		Run("click DiscardPile");
		// 8 is in the hand, 7 has been played, and 5 is in the pile.
		Assert.Equal(("Play", "Discard", "Adapt"), (Hover(8), Hover(7), Hover(5)));
		Click(5, 8);
		// While 5 is being adapted and 8 exchanged, each card's action follows its role in the
		// adapt.
		Assert.Equal(("Exchange", "Back to hand", "Adapt instead", "Abort adapt"), (Hover(9), Hover(8), Hover(6), Hover(5)));
		Assert.Equal("Abort adapt", Play.ActionDisplayCard(Play.adaptPlaceholderCard));
		Game.classTactician = false;
		// Without the Tactician class, the same cards fall back to Play and No action.
		Assert.Equal(("Play", "No action"), (Hover(9), Hover(6)));

		Run("click Menu");
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.Null(Play);
		// Leaving Play returns every card to the pool.
		Assert.Equal(CardManager.totalCards, CardManager.pool.Count);
		Assert.Contains("[button] new Saveslot button: New Avatar", player.Screen());
	}
}
