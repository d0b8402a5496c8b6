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
	void Open(IEnumerable<int> deck = null)
	{
		player.Boot(dir, 1920, 1080);
		player.Run("click AlertCancel");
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
}
