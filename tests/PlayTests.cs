using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 7: the Play screen, reached as the game reaches it (avatar set, default deck in the deck), tried as a new user would.</summary>
public class PlayTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "fof-play-" + Guid.NewGuid().ToString("N"));
	readonly Player player = new Player();

	public void Dispose()
	{
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static GameManager Game => Singleton<GameManager>.Instance;
	static Play Play => UnityEngine.Object.FindObjectOfType<Play>();
	static int[] Ids(System.Collections.Generic.List<Card> zone) => zone.Select(c => c.id).ToArray();
	static Card Find(int id) => CardManager.pool.Concat(Game.cards.GetComponentsInChildren<Card>(true)).First(c => c.id == id);

	/// <summary>Boots, sets the avatar, moves the default deck from the pool into the deck and loads Play, as the talent picker and deck builder do.</summary>
	int[] EnterPlay(Action<GameManager> avatar)
	{
		player.Boot(dir, 1920, 1080);
		player.Run("click AlertCancel");
		avatar(Game);
		int[] ids = Game.defaultDeck.text.Split(',').Select(int.Parse).ToArray();
		foreach (int id in ids) CardManager.SendCardToZone(CardManager.pool.Single(c => c.id == id), CardManager.deck);
		GameManager.GameState.Exit();
		foreach (Card card in CardManager.pool) card.ToggleShowHide(false); // as the talent picker's Enter does on the way here
		Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Play);
		player.Settle();
		return ids;
	}

	/// <summary>Puts these cards on top of the deck, in this order (the deck is shuffled on entering).</summary>
	static void Top(params int[] ids)
	{
		foreach (int id in ids.Reverse())
		{
			Card card = CardManager.deck.Single(c => c.id == id);
			CardManager.deck.Remove(card);
			CardManager.deck.Insert(0, card);
		}
	}

	/// <summary>Clicks a card as a user does, a moment after the last click (a card ignores a click right after its last one).</summary>
	string Click(int id)
	{
		for (int i = 0; i < 12; i++) StandIn.Frame(Player.Step);
		return player.Run("card " + id);
	}

	void Draw(int n)
	{
		for (int i = 0; i < n; i++) Assert.Equal("", player.Run("click Deck"));
	}

	string Alert()
	{
		string text = Game.alertWindow.activeSelf ? Game.alertWindowText.text : "";
		player.Run("click AlertBack");
		return text;
	}

	[Fact]
	public void EnteringShowsTheShuffledDeckFaceDownAndTheAvatarsClassZones()
	{
		int[] ids = EnterPlay(g => { g.classDetective = true; g.classCaptain = true; });

		Assert.IsType<Play>(GameManager.GameState);
		Assert.Equal(20, CardManager.deck.Count);
		Assert.Equal(ids.OrderBy(i => i), Ids(CardManager.deck).OrderBy(i => i));
		Assert.NotEqual(ids, Ids(CardManager.deck));
		Assert.All(CardManager.deck, c => Assert.True(c.cardState == Card.CardState.Deck && !c.isFaceUp && !c.isVisible));
		Assert.True(CardManager.pool.All(c => !ids.Contains(c.id)));
		Assert.Equal("20", Play.deckCounter.text);
		Assert.Equal("0", Play.discardCounter.text);
		Assert.True(Play.analyse.activeSelf && Play.marked.activeSelf);
		Assert.False(Play.retained.activeSelf || Play.exchangedPile.activeSelf || Play.discardPileViewer.activeSelf || Play.selectedValue.activeSelf);
		Assert.Equal(Play.basePlayInstructions + "\n" + Play.captainPlayInstructions + "\n" + Play.detectivePlayInstructions, Play.playInstructionsText.text);

		string screen = player.Screen();
		Assert.Contains("DeckCounter: 20", screen);
		Assert.Contains("[button] Analyse", screen);
		Assert.Contains("[button] Mark", screen);
		Assert.DoesNotContain("Retain", screen);
		Assert.DoesNotContain("Cards:", screen);
		player.Run("click Instructions");
		Assert.Contains("PlayInstructionsText: " + Play.basePlayInstructions, player.Screen());
		Assert.False(Game.cards.activeSelf);
		player.Run("click InstructionsClose");
		Assert.True(Game.cards.activeSelf);
	}

	[Fact]
	public void DrawTakesTheTopCardUntilTheHandIsFullOrTheDeckEmpty()
	{
		EnterPlay(g => { });
		int top = CardManager.deck[0].id;

		Draw(1);
		Assert.Equal(new[] { top }, Ids(CardManager.hand));
		Assert.True(CardManager.hand[0].isFaceUp && CardManager.hand[0].isVisible);
		Assert.Equal("19", Play.deckCounter.text);
		Assert.Contains("card " + top + " ", player.Screen());

		Draw(5);
		Draw(1);
		Assert.Equal(6, CardManager.hand.Count);
		Assert.StartsWith("You are already holding 6 cards.", Alert());
		for (int i = 0; i < 3; i++)
		{
			player.Run("click DiscardHand");
			Draw(i < 2 ? 6 : 2);
		}
		Assert.Empty(CardManager.deck);
		Draw(1);
		Assert.Equal(2, CardManager.hand.Count);
		Assert.StartsWith("No more cards to draw. Please shuffle your deck.", Alert());
	}

	[Fact]
	public void PlayingSumsThePlayedCardsAndDiscardingFillsThePileViewer()
	{
		EnterPlay(g => { });
		Top(1, 22, 5, 6, 7, 8, 9, 10, 13, 14);
		Draw(2);

		Click(1); // Shove: physical 1, value 0
		Assert.Equal(Card.CardState.Selected, Find(1).cardState);
		Assert.False(Play.selectedValue.activeSelf);
		Assert.Equal("1", Play.selectedPhysicalValueText.text);
		Assert.False(Play.selectedSocialValue.activeSelf || Play.selectedMentalValue.activeSelf || Play.selectedMagicalValue.activeSelf);
		Click(22); // Rousing Cheer: physical 1, social 3, value 3
		string screen = player.Screen();
		Assert.Contains("PlayedValueText: 3", screen);
		Assert.Contains("PlayedPhysicalText: 2", screen);
		Assert.Contains("PlayedSocialText: 3", screen);
		Assert.DoesNotContain("PlayedMental", screen);

		Click(1);
		Assert.Equal(new[] { 1 }, Ids(CardManager.discardPile));
		Assert.False(Find(1).isVisible);
		Assert.Equal("1", Play.selectedPhysicalValueText.text);
		Assert.Equal("1", Play.discardCounter.text);

		Draw(6);
		Assert.Equal(new[] { 5, 6, 7, 8, 9, 10 }, Ids(CardManager.hand));
		player.Run("click DiscardHand");
		Draw(2);
		player.Run("click DiscardHand");
		Assert.Equal(new[] { 1, 5, 6, 7, 8, 9, 10, 13, 14 }, Ids(CardManager.discardPile));
		Assert.Empty(CardManager.hand);

		player.Run("click DiscardPile");
		Assert.True(Play.discardPileViewer.activeSelf);
		Assert.Equal(new[] { 1, 5, 6, 7, 8, 9 }, CardManager.discardPile.Where(c => c.isVisible).Select(c => c.id));
		player.Run("click DiscardScrollRight");
		player.Run("click DiscardScrollRight");
		Assert.Equal(new[] { 5, 6, 7, 8, 9, 10, 13 }, CardManager.discardPile.Where(c => c.isVisible).Select(c => c.id));
		Assert.Contains("card 13 Heavy Lift (DiscardPile)", player.Screen());
		player.Run("click DiscardPileClose");
		Assert.False(Play.discardPileViewer.activeSelf);
		Assert.All(CardManager.discardPile, c => Assert.False(c.isVisible));
	}

	[Fact]
	public void ShuffleBlinksWhileThePileIsBiggerAndIsRefusedForACaptainWithTwoMarkedCards()
	{
		EnterPlay(g => g.classCaptain = true);
		for (int i = 0; i < 2; i++)
		{
			Draw(6);
			player.Run("click DiscardHand");
		}
		Assert.Equal("8", Play.deckCounter.text);
		Color blink = Play.shuffleButtonText.color;
		Assert.True(blink == Color.red || blink == Color.yellow);
		for (int i = 0; i < 20; i++) StandIn.Frame(Player.Step);
		Assert.True(Play.shuffleButtonText.color != blink && (Play.shuffleButtonText.color == Color.red || Play.shuffleButtonText.color == Color.yellow));

		player.Run("click Shuffle");
		Assert.Equal(20, CardManager.deck.Count);
		Assert.Empty(CardManager.discardPile);
		Assert.All(CardManager.deck, c => Assert.Equal(Card.CardState.Deck, c.cardState));
		Assert.Equal("0", Play.discardCounter.text);
		Assert.Equal(Color.white, Play.shuffleButtonText.color);

		Draw(3);
		player.Run("click Mark");
		Click(CardManager.hand[0].id);
		Click(CardManager.hand[0].id);
		player.Run("click DiscardHand");
		player.Run("click Shuffle");
		Assert.Equal("You cannot shuffle if you have more than 1 marked card.", Alert());
		Assert.Single(CardManager.discardPile);
		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		player.Run("click Shuffle");
		Assert.Empty(CardManager.discardPile);
		Assert.Equal(18, CardManager.deck.Count);
		Assert.Equal(2, CardManager.marked.Count);
	}

	[Fact]
	public void UndoTakesBackTheMovesOneByOneUntilAShuffle()
	{
		EnterPlay(g => { });
		Top(5, 6, 7);
		Draw(3);
		Click(5);
		player.Run("click DiscardHand");
		Assert.Equal(new[] { 6, 7 }, Ids(CardManager.discardPile));

		player.Run("click Undo");
		Assert.Equal(new[] { 6, 7 }, Ids(CardManager.hand));
		Assert.Contains("card 6 Charm (Hand)", player.Screen());
		player.Run("click Undo");
		Assert.Equal(new[] { 6, 7, 5 }, Ids(CardManager.hand));
		Assert.Empty(CardManager.selected);
		player.Run("click Undo");
		Assert.Equal(new[] { 6, 5 }, Ids(CardManager.hand));
		Assert.Equal(7, CardManager.deck.Last().id);
		Assert.False(Find(7).isVisible);
		Assert.Equal("18", Play.deckCounter.text);

		Click(5);
		Click(5);
		player.Run("click Shuffle");
		Assert.Empty(GameManager.actionMemory);
		player.Run("click Undo");
		Assert.Equal(new[] { 6 }, Ids(CardManager.hand));
		Assert.Equal(19, CardManager.deck.Count);
	}

	[Fact]
	public void DetectiveAnalysesTheTopCardDrawsItOrPutsItAtTheBottom()
	{
		EnterPlay(g => g.classDetective = true);
		Top(13, 14);

		player.Run("click Analyse");
		Assert.True(Play.analyseCard.gameObject.activeInHierarchy);
		Assert.Equal((13, "Heavy Lift"), (Play.analyseCard.id, Play.analyseCard.nameDisplay.text));
		Assert.Equal(Play.classAbilityToggleActive, Play.analyseToggle.color);
		Assert.Equal(Card.CardState.Deck, Find(13).cardState);
		player.Run("click ChangeTopCard");
		Assert.Equal(13, CardManager.deck.Last().id);
		Assert.Equal(14, CardManager.deck[0].id);
		Assert.False(Play.analyseCard.gameObject.activeSelf || Play.changeTopCardButton.activeSelf);
		Assert.Equal(Play.classAbilityToggleInactive, Play.analyseToggle.color);

		player.Run("click Analyse");
		Assert.Equal(14, Play.analyseCard.id);
		Assert.Equal("Draw", Play.ActionDisplayCard(Play.analyseCard));
		player.Run("click AnalyseCard");
		Assert.Equal(new[] { 14 }, Ids(CardManager.hand));
		Assert.False(Play.analyseCard.gameObject.activeSelf);
		Assert.Equal(19, CardManager.deck.Count);
	}

	[Fact]
	public void ScholarRetainsOneCardAndDrawsOrDiscardsIt()
	{
		EnterPlay(g => g.classScholar = true);
		Top(5, 6, 7);
		Draw(3);
		Assert.DoesNotContain("RetainedDiscard", player.Screen());

		player.Run("click Retain");
		Assert.Equal(Play.classAbilityToggleActive, Play.retainToggle.color);
		Click(5);
		Assert.Equal(new[] { 5 }, Ids(CardManager.retained));
		Assert.Equal(Card.CardState.Retained, Find(5).cardState);
		Assert.Equal(Play.classAbilityToggleInactive, Play.retainToggle.color);
		Assert.Contains("[button] RetainedDiscard", player.Screen());
		Click(6);
		Assert.Equal(new[] { 7, 6 }, Ids(CardManager.hand.Concat(CardManager.selected).ToList()));

		player.Run("click Retain");
		Click(7);
		Assert.Equal(new[] { 7 }, Ids(CardManager.retained));
		Assert.Equal(new[] { 5 }, Ids(CardManager.discardPile));
		Click(7);
		Assert.Equal(new[] { 7 }, Ids(CardManager.hand));
		Assert.Empty(CardManager.retained);

		player.Run("click Retain");
		Click(7);
		player.Run("click RetainedDiscard");
		Assert.Equal(new[] { 5, 7 }, Ids(CardManager.discardPile));
		Assert.DoesNotContain("RetainedDiscard", player.Screen());
	}

	[Fact]
	public void AnAdaptedCardCanBeRetainedOnlyWhenRulesAreOff()
	{
		EnterPlay(g => { g.classScholar = true; g.classTactician = true; });
		Top(13, 5, 6, 7);
		Draw(1);
		player.Run("click DiscardHand");
		Draw(3);
		player.Run("click DiscardPile");
		Click(13);
		Click(5);
		Click(6);
		Click(7);
		player.Run("click AcceptExchange");
		Assert.Equal(new[] { 13 }, Ids(CardManager.hand));
		Assert.Equal(new[] { 13 }, CardManager.adaptedIDs);

		player.Run("click DiscardPileClose");
		Assert.Equal("", player.Run("click Retain"));
		Assert.Equal("Invalid retain", Play.ActionDisplayCard(Find(13)));
		Click(13);
		Assert.StartsWith("Adapted cards should go to the bottom of the deck", Alert());
		Assert.Equal(Card.CardState.Hand, Find(13).cardState);
		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		Click(13);
		Assert.Equal(Card.CardState.Retained, Find(13).cardState);
	}

	[Fact]
	public void CaptainMarksHandCardsScrollsThemAndDiscardsOne()
	{
		EnterPlay(g => g.classCaptain = true);
		Top(1, 2, 3, 4, 5, 6, 7);
		Draw(6);
		player.Run("click Mark");
		Assert.Equal("Mark", Play.ActionDisplayCard(Find(1)));
		foreach (int id in new[] { 1, 2, 3, 4, 5, 6 }) Click(id);
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Ids(CardManager.marked));
		Assert.Equal(new[] { 1, 2, 3, 4 }, CardManager.marked.Where(c => c.isVisible).Select(c => c.id));
		player.Run("click MarkedScrollRight");
		player.Run("click MarkedScrollRight");
		Assert.Equal(new[] { 2, 3, 4, 5, 6 }, CardManager.marked.Where(c => c.isVisible).Select(c => c.id));
		Assert.Contains("card 6 Charm (Marked)", player.Screen());
		player.Run("click MarkedScrollLeft");
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, CardManager.marked.Where(c => c.isVisible).Select(c => c.id));

		Assert.Equal("Discard", Play.ActionDisplayCard(Find(3)));
		Click(3);
		Assert.Equal(new[] { 3 }, Ids(CardManager.discardPile));
		Assert.Equal(5, CardManager.marked.Count);

		player.Run("click Mark");
		Draw(1);
		Click(7);
		Assert.Equal(new[] { 7 }, Ids(CardManager.selected));
	}

	[Fact]
	public void TacticianAdaptsADiscardedCardForAHigherExchangeOrAborts()
	{
		EnterPlay(g => g.classTactician = true);
		Top(27, 21, 5, 22, 1, 6);
		Draw(1);
		player.Run("click DiscardHand");
		Draw(5);
		player.Run("click DiscardPile");

		Click(27); // Shield Wall, value 4
		Assert.Same(Find(27), CardManager.adaptCard);
		Assert.True(Play.exchangedPile.activeSelf && Play.adaptPlaceholder.activeSelf);
		Assert.Equal(27, Play.adaptPlaceholderCard.id);
		Assert.Contains("ExchangedValue: 0/5", player.Screen());
		Click(21);
		Click(5);
		Assert.Equal(new[] { 21, 5 }, Ids(CardManager.exchanged));
		Assert.Contains("ExchangedValue: 4/5", player.Screen());
		player.Run("click AcceptExchange");
		Assert.Equal("The value of the exchanged cards must be higher than the adapted card.", Alert());
		Click(22);
		Assert.Equal("7/5", Play.exchangedValueText.text);
		player.Run("click AcceptExchange");
		Assert.Equal(new[] { 1, 6, 27 }, Ids(CardManager.hand));
		Assert.Equal(new[] { 22, 5, 21 }, Ids(CardManager.discardPile));
		Assert.Equal(new[] { 27 }, CardManager.adaptedIDs);
		Assert.Null(CardManager.adaptCard);
		Assert.False(Play.exchangedPile.activeSelf);

		Click(27);
		Assert.Equal("Return to bottom of the deck", Play.ActionDisplayCard(Find(27)));
		Click(27);
		Assert.Equal(27, CardManager.deck.Last().id);
		Assert.Empty(CardManager.adaptedIDs);

		Click(22);
		Click(1);
		Click(1);
		Assert.Equal(new[] { 6, 1 }, Ids(CardManager.hand));
		Click(6);
		Assert.Equal("", player.Run("click AdaptPlaceholder"));
		Assert.Null(CardManager.adaptCard);
		Assert.Equal(new[] { 1, 6 }, Ids(CardManager.hand));
		Assert.False(Play.exchangedPile.activeSelf || Play.adaptPlaceholder.activeSelf);
		Click(22);
		Click(6);
		Click(22);
		Assert.Null(CardManager.adaptCard);
		Assert.Equal(new[] { 1, 6 }, Ids(CardManager.hand));

		Game.gameSettings |= GameManager.Settings.DontEnforceRules;
		Click(21);
		Click(1); // Shove, value 0, for Charge, value 3
		player.Run("click AcceptExchange");
		Assert.Equal(new[] { 6, 21 }, Ids(CardManager.hand));
		player.Run("click DiscardHand");
		Assert.Equal(21, CardManager.deck.Last().id);
		Assert.Equal(new[] { 22, 5, 1, 6 }, Ids(CardManager.discardPile));
	}

	string Hover(int id)
	{
		Assert.Equal("", player.Run("hover " + id));
		Card card = Find(id);
		Assert.True(card.actionDisplayObject.activeSelf);
		Assert.Same(card.cardImage, Play.cardArtDisplay.sprite);
		return card.actiondisplay.text;
	}

	[Fact]
	public void PointingAtACardTellsItsActionAndMenuLeavesPlay()
	{
		EnterPlay(g => g.classTactician = true);
		Top(5, 6, 7, 8, 9);
		Draw(2);
		player.Run("click DiscardHand");
		Draw(3);
		Click(7);
		player.Run("click DiscardPile");
		Assert.Equal("Play", Hover(8));
		Assert.Equal("Discard", Hover(7));
		Assert.Equal("Adapt", Hover(5));
		Click(5);
		Click(8);
		Assert.Equal("Exchange", Hover(9));
		Assert.Equal("Back to hand", Hover(8));
		Assert.Equal("Adapt instead", Hover(6));
		Assert.Equal("Abort adapt", Hover(5));
		Assert.Equal("Abort adapt", Play.ActionDisplayCard(Play.adaptPlaceholderCard));
		Game.classTactician = false;
		Assert.Equal("Play", Hover(9));
		Assert.Equal("No action", Hover(6));

		player.Run("click Menu");
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.Null(Play);
		Assert.Null(CardManager.adaptCard);
		Assert.Equal(CardManager.totalCards, CardManager.pool.Count);
		Assert.Contains("[button] new Saveslot button: New Avatar", player.Screen());
	}
}
