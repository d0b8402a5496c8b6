/*
 * Keeps each card's zone as membership in one of several shared static lists and moves cards
 * between them. SendCardToZone takes a card out of whatever list GetCardList finds it in, appends
 * it to the target list, keeps filteredPool in step through DeckBuilder.FilterPool, and then sets
 * the card's cardState to match its new list. The bulk helpers re-home every active Card under
 * GameManager's cards container. DisplayCardLine lays a list out across a row of slots from a
 * scroll offset, stacking cards outside the window on the end slots. While adaptIsActive is set,
 * it shows adaptPlaceholderCard in place of the card being adapted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardManager : Singleton<CardManager>
{
	[Header("Card Lists")]
	public static List<Card> pool = new List<Card>();
	public static List<Card> filteredPool = new List<Card>();
	public static List<Card> deck = new List<Card>();
	public static List<Card> discardPile = new List<Card>();
	public static List<Card> hand = new List<Card>();
	public static List<Card> selected = new List<Card>();
	public static List<Card> retained = new List<Card>();
	public static List<Card> marked = new List<Card>();
	public static List<Card> exchanged = new List<Card>();

	public static List<int> adaptedIDs = new List<int>();
	[HideInInspector] public static Card adaptCard = null;
	[HideInInspector] public static int totalCards = 0;

	[HideInInspector] public static Card adaptPlaceholderCard = null;
	[Tooltip("How fast cards move. Baseline: 1 second.")] public float scrollSpeedMultiplier = 0.5f;
	public Sprite defaultDeckVisual;
	public Sprite cardBackImage;
	[HideInInspector] public Image cardArtDisplay;


	/// <summary>
	/// While true, both DisplayCardLine versions read adaptCard.id, so adaptCard must be set first.
	/// </summary>
	public bool adaptIsActive = false;

	/// <summary>
	/// zone should be one of this class's static lists, or no branch below matches and cardState
	/// keeps its old value.
	/// </summary>
	public static void SendCardToZone(Card card, List<Card> zone)
	{
		// For a card that is in no list yet, GetCardList returns pool and this Remove simply finds
		// nothing.
		GetCardList(card).Remove(card);
		zone.Add(card);

		// A card entering pool rebuilds the filter. A card going anywhere else is dropped from
		// filteredPool so it no longer shows among pool cards.
		if (zone == CardManager.pool) {
			DeckBuilder.FilterPool();
		}
		else
		{
		    if (CardManager.filteredPool.Contains(card))
		    {
				CardManager.filteredPool.Remove(card);
		    }
		}

		// Checks run in a fixed order and the first list that holds the card decides its state.
		if (pool.Contains(card))
		{
			card.cardState = Card.CardState.Pool;
			DeckBuilder.FilterPool();
			return;
		}
		if (deck.Contains(card))
		{
			card.cardState = Card.CardState.Deck;
			return;
		}
		if (discardPile.Contains(card))
		{
			card.cardState = Card.CardState.DiscardPile;
			return;
		}
		if (hand.Contains(card))
		{
			card.cardState = Card.CardState.Hand;
			return;
		}
		if (selected.Contains(card))
		{
			card.cardState = Card.CardState.Selected;
			return;
		}
		if (retained.Contains(card))
		{
			card.cardState = Card.CardState.Retained;
			return;
		}
		if (marked.Contains(card))
		{
			card.cardState = Card.CardState.Marked;
			return;
		}
		if (exchanged.Contains(card))
		{
			card.cardState = Card.CardState.Exchanged;
			return;
		}
	}

	/// <summary>
	/// Searches deck, discardPile, hand, selected, retained, marked and exchanged in that order and
	/// returns the first that contains the card. filteredPool is never consulted.
	/// </summary>
	public static List<Card> GetCardList(Card card)
	{
		if (deck.Contains(card))
		{
			return deck;
		}
		if (discardPile.Contains(card))
		{
			return discardPile;
		}
		if (hand.Contains(card))
		{
			return hand;
		}
		if (selected.Contains(card))
		{
			return selected;
		}
		if (retained.Contains(card))
		{
			return retained;
		}
		if (marked.Contains(card))
		{
			return marked;
		}
		if (exchanged.Contains(card))
		{
			return exchanged;
		}
		return pool;
	}


	/// <summary>
	/// GetComponentsInChildren without its includeInactive flag returns only Cards on active
	/// objects. Each one is moved to pool and turned with the argument true.
	/// </summary>
	public static void SendAllCardsToPool()
	{
		foreach (Card card in Singleton<GameManager>.Instance.cards.GetComponentsInChildren<Card>())
		{
			DeckBuilder.MoveToPool(card);
			card.Turn(true);
		}
	}

	public static void ReturnCardsToDeck(bool faceup)
	{
		foreach (Card card in Singleton<GameManager>.Instance.cards.GetComponentsInChildren<Card>())
		{
            // Cards already in pool stay there. All others are appended to deck in hierarchy
            // order, and each is turned and shown or hidden according to faceup.
            if (!pool.Contains(card))
			{
                SendCardToZone(card, deck);
                card.Turn(faceup);
                card.ToggleShowHide(faceup);
            }
		}
	}

	[Obsolete("This version is deprecated. Use the version with RectTransform instead.")]
	public void DisplayCardLine(List<Card> cards, int offset, Transform[] slots, bool hideEnds)
    {
        if (cards.Count <= 0) return;
		if (cards.Count < offset) return;

		for (int i = 0; i < cards.Count; i++)
		{
			if (adaptIsActive)
			{
				if (adaptCard.id == cards[i].id) continue;
			}

			cards[i].gameObject.SetActive(true);
			// Cards before the window are stacked on the first slot. With hideEnds they are
			// hidden; otherwise they keep their current visibility.
			if (i < offset) {
				cards[i].ToggleShowHide(!hideEnds && cards[i].isVisible);
				cards[i].MoveTo(slots[0].position, slots[0].localScale);
				continue;
			}
			if (i >= offset + slots.Length) {
				cards[i].ToggleShowHide(!hideEnds && cards[i].isVisible);
				cards[i].MoveTo(slots[slots.Length-1].position, slots[slots.Length-1].localScale);
				continue;
			}
			cards[i].ToggleShowHide(true);
			cards[i].MoveTo(slots[i-offset].position, slots[i-offset].localScale);
		}
    }

	public int DisplayCardLine(List<Card> cards, int offset, RectTransform[] slots, bool hideEnds)
    {
		return DisplayCardLine(cards, offset, slots, hideEnds, 2);
    }
	public int DisplayCardLine(List<Card> cards, int offset, RectTransform[] slots, bool hideEnds, int clampFactor)
    {
        // Returns 0 for an empty list and cards.Count, unclamped, when offset is past the end.
        // Otherwise it returns the clamped offset, which the caller can keep as its new scroll
        // position.
        if (cards.Count <= 0) return 0;
		if (cards.Count < offset) return cards.Count;

		// clamp the offset if it goes outside of our bounds
		if (clampFactor < 1) clampFactor = 1;
		// Example with 10 cards, 5 slots and clampFactor 2: the offset range is -3 to 8. An offset
		// of 9 becomes 8, so cards 8 and 9 still fill slots 0 and 1. At -3, card 0 lands in slot
		// 3, card 1 in slot 4, and later cards stack on the last slot.
		offset = Mathf.Clamp(offset, -slots.Length + clampFactor, cards.Count - clampFactor);
		

		for (int i = 0; i < cards.Count; i++)
		{
			var show = cards[i];
			// Only the shown object is swapped. The adapted card itself is neither moved nor
			// activated here, and its placeholder takes its slot.
			if (adaptIsActive)
			{
				if (adaptCard.id == cards[i].id)
				show = adaptPlaceholderCard;
			}

			show.gameObject.SetActive(true);
			if (i < offset) {
				show.ToggleShowHide(!hideEnds && show.isVisible);
				show.MoveToTransform(slots[0]);
				continue;
			}
			if (i >= offset + slots.Length) {
				show.ToggleShowHide(!hideEnds && show.isVisible);
				show.MoveToTransform(slots[slots.Length-1]);
				continue;
			}
			// A slot tagged InvisibleSlot still receives its card, but the card is hidden.
			if(slots[i-offset].CompareTag("InvisibleSlot"))
            {
				show.ToggleShowHide(false);
            }
			else
            {
				show.ToggleShowHide(true);
			}

			show.MoveToTransform(slots[i-offset]);
		}
		return offset;
    }

	/// <summary>
	/// Sorts in place with Card's default comparer.
	/// </summary>
	public static void SortCards(List<Card> listToSort)
	{
		listToSort.Sort();
	}


}
