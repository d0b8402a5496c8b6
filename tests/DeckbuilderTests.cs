using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 6: the deck builder, reached as the game reaches it, with the avatar set in GameManager.</summary>
public class DeckbuilderTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "fof-deck-" + Guid.NewGuid().ToString("N"));
	readonly Player player = new Player();

	public void Dispose()
	{
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static GameManager Game => Singleton<GameManager>.Instance;
	static DeckBuilder Builder => UnityEngine.Object.FindObjectOfType<DeckBuilder>();

	/// <summary>Boots, gives the avatar the given deck (the default deck when null) and opens the deck builder.</summary>
	void Open(IEnumerable<int> deck = null, Action avatar = null)
	{
		player.Boot(dir, 1920, 1080);
		player.Run("click AlertCancel");
		avatar?.Invoke();
		foreach (int id in deck ?? Game.defaultDeck.text.Split(',').Select(int.Parse))
			CardManager.SendCardToZone(CardManager.pool.Single(c => c.id == id), CardManager.deck);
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
		var slots = Game.canvasH.deckbuilder;
		Assert.Same(slots.cardPoolSlots, db.poolSlots);
		Assert.Same(slots.deckSlots, db.deckSlots);

		int[] deck = Ids(CardManager.deck);
		Assert.Equal(deck.OrderBy(i => i), deck);
		Assert.Equal(20, deck.Length);
		Assert.Equal(deck.Take(8), Line(CardManager.deck, db.deckSlots));
		int[] pool = Ids(CardManager.filteredPool);
		Assert.Equal(Enumerable.Range(1, 40).Except(deck), pool);
		Assert.Equal(pool.Take(8), Line(CardManager.filteredPool, db.poolSlots));
		Assert.All(CardManager.deck.Skip(8).Concat(CardManager.filteredPool.Skip(8)), c => Assert.False(c.isVisible));
		string screen = player.Screen();
		Assert.Contains("card 1 Shove (Deck)", screen);
		Assert.Contains("card 11 Minor Ward (Pool)", screen);
		Assert.DoesNotContain("card 40 ", screen);

		for (int i = 0; i < 30; i++) player.Run("click DeckRight");
		Assert.Equal(new[] { deck[18], deck[19], 0, 0, 0, 0, 0, 0 }, Line(CardManager.deck, db.deckSlots));
		for (int i = 0; i < 30; i++) player.Run("click PoolLeft");
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, pool[0], pool[1] }, Line(CardManager.filteredPool, db.poolSlots));
		player.Run("click PoolRight");
		Assert.Equal(new[] { 0, 0, 0, 0, 0, pool[0], pool[1], pool[2] }, Line(CardManager.filteredPool, db.poolSlots));
	}

	static Card C(int id) => CardManager.pool.Concat(CardManager.deck).Single(c => c.id == id);

	[Fact]
	public void ClickingMovesACardBetweenPoolAndDeckAndPointingTellsWhichWay()
	{
		Open();
		Card card = C(11);
		player.Run("hover 11");
		Assert.Equal("Add to deck", card.actiondisplay.text);
		Assert.True(card.actionDisplayObject.activeSelf);
		Assert.Same(card.cardImage, Builder.cardArtDisplay.sprite);
		Assert.NotNull(card.cardImage);

		Assert.Equal("", player.Run("card 11"));
		Assert.Equal(Card.CardState.Deck, card.cardState);
		Assert.Contains(11, Ids(CardManager.deck));
		Assert.DoesNotContain(11, Ids(CardManager.pool));
		Assert.Equal(Ids(CardManager.deck).OrderBy(i => i), Ids(CardManager.deck));
		Assert.Contains(11, Line(CardManager.deck, Builder.deckSlots));
		Assert.Contains("card 11 Minor Ward (Deck)", player.Screen());
		Assert.Equal("21/20", Builder.deckCountText.text);
		player.Run("hover 11");
		Assert.Equal("Remove from deck", card.actiondisplay.text);

		Assert.Equal("", player.Run("card 11"));
		Assert.Equal(Card.CardState.Pool, card.cardState);
		Assert.Contains(11, Ids(CardManager.filteredPool));
		Assert.Contains(11, Line(CardManager.filteredPool, Builder.poolSlots));
		Assert.Contains("card 11 Minor Ward (Pool)", player.Screen());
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
		var db = Builder;
		Assert.Equal("20/20", db.deckCountText.text);
		Assert.Equal("33/36", db.deckValueText.text);
		Assert.Equal("1/2", db.bossCardText.text);
		Assert.All(new[] { db.deckCountText, db.deckValueText, db.bossCardText }, t => Assert.Equal(db.deckCountGood, t.color));
		AssertSums(db);

		player.Run("card 1");
		Assert.Equal("19/20", db.deckCountText.text);
		Assert.Equal(db.deckCountBad, db.deckCountText.color);
		for (int i = 0; i < 30; i++) player.Run("click PoolRight");
		player.Run("card 39");
		player.Run("card 40");
		Assert.Equal("21/20", db.deckCountText.text);
		Assert.Equal(db.deckCountGood, db.deckCountText.color);
		Assert.Equal("39/36", db.deckValueText.text);
		Assert.Equal(db.deckCountBad, db.deckValueText.color);
		Assert.Equal("3/2", db.bossCardText.text);
		Assert.Equal(db.deckCountBad, db.bossCardText.color);
		AssertSums(db);
		Assert.NotEqual(db.deckCountGood, db.deckCountBad);
	}

	static void AssertSums(DeckBuilder db)
	{
		Assert.Equal(CardManager.deck.Sum(c => c.physical).ToString(), db.deckPhysicalValueText.text);
		Assert.Equal(CardManager.deck.Sum(c => c.social).ToString(), db.deckSocialValueText.text);
		Assert.Equal(CardManager.deck.Sum(c => c.mental).ToString(), db.deckMentalValueText.text);
		Assert.Equal(CardManager.deck.Sum(c => c.magical).ToString(), db.deckMagicalValueText.text);
	}

	static readonly string[] Filters = { "Filter0", "Filter1", "Filter2", "Filter3", "Filter4", "Filter5", "Filter6",
		"FilterPhysical", "FilterSocial", "FilterMental", "FilterMagical", "FilterBoss" };

	[Fact]
	public void FiltersCycleOnOffNeutralAndThePoolShowsOnlyTheCardsThatPass()
	{
		Open(new int[0]);
		var db = Builder;
		var images = new[] { db.filter0Button, db.filter1Button, db.filter2Button, db.filter3Button, db.filter4Button, db.filter5Button,
			db.filter6Button, db.filterPButton, db.filterSButton, db.filterMeButton, db.filterMaButton, db.filterBButton };
		Assert.Equal(3, new[] { db.filterOn, db.filterOff, db.filterNeutral }.Distinct().Count());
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
		player.Run("click Filter2");
		AssertPool(c => c.magical > 0 || c.value == 2);
		player.Run("click FilterMagical");
		AssertPool(c => c.magical == 0 && c.value == 2);
		player.Run("click FilterBoss");
		player.Run("click FilterBoss");
		AssertPool(c => c.magical == 0 && c.value == 2 && !c.isBossCard);
		player.Run("click Filter2");
		player.Run("click Filter2");
		player.Run("click FilterPhysical");
		AssertPool(c => c.magical == 0 && !c.isBossCard && c.physical > 0);
		Assert.Contains("card 1 Shove (Pool)", player.Screen());
		Assert.DoesNotContain("card 2 Bluff", player.Screen());
	}

	static void AssertPool(Func<Card, bool> passes)
	{
		Assert.Equal(Ids(CardManager.pool.Where(passes).OrderBy(c => c.id).ToList()), Ids(CardManager.filteredPool));
		Assert.NotEmpty(CardManager.filteredPool);
		Assert.All(CardManager.pool.Where(c => !passes(c)), c => Assert.False(c.isVisible));
	}
}
