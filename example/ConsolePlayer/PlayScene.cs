/*
 * Builds the Play screen's scene on one canvas root: Play and its PlayPositioner, the navigation
 * and instruction controls, then each zone in turn. The zones are the deck and analyse zone, the
 * discard pile and viewer, the hand and played values, the retained and marked zones, and the
 * exchanged pile. Most created objects are kept twice, in a Play field for the game logic and as a
 * RectTransform in the positioner. Two cards are instantiated from the CardGenerator's prefab, so
 * the main scene must already be built. The slot arrays come last: FillRects fills the
 * positioner's slots, and Play gets Transform arrays holding the same slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Play scene: Play and its PlayPositioner on their canvas, the deck, discard pile, hand, played cards, the class
/// ability zones (analyse, retained, marked, exchanged pile) and the discard pile viewer, the analyse card and the adapt
/// placeholder made from the card prefab (out of the cards container), every control wired to Play's methods.
/// </summary>
public static class PlayScene
{
	/// <summary>
	/// PlayPositioner is read, not added, after Play is added. The canvas and scaler are kept on
	/// Play, not on the positioner.
	/// </summary>
	public static void Build()
	{
		var root = Ui.Child(null, "PlayCanvas");
		var play = root.AddComponent<Play>();
		var pos = root.GetComponent<PlayPositioner>();
		play.playCanvas = root.AddComponent<Canvas>();
		play.scaler = root.AddComponent<CanvasScaler>();
		play.scaler.referenceResolution = new Vector2(1920, 1080);
		// Colours for a class ability toggle, white and green. The toggles are buttons whose
		// Images are kept on Play: analyseToggle, retainToggle and markToggle.
		play.classAbilityToggleInactive = Color.white;
		play.classAbilityToggleActive = Color.green;

		pos.menuButton = Ui.Button(root, "Menu", "Menu", play.ReturnToMenu).Rect();
		pos.deckbuilderButton = Ui.Button(root, "Deckbuilder", "Deck builder", play.ReturnToDeckbuilder).Rect();
		pos.talentsButton = Ui.Button(root, "Talents", "Talents", play.ReturnToTalentPicker).Rect();
		pos.instructionsToggle = Ui.Button(root, "Instructions", "Instructions", play.TogglePlayInstructions).Rect();
		play.playInstructions = Ui.Child(root, "PlayInstructions", false);
		pos.instructionsPopup = play.playInstructions.Rect();
		play.playInstructionsText = Ui.Text(play.playInstructions, "PlayInstructionsText");
		Ui.Button(play.playInstructions, "InstructionsClose", "Close", play.TogglePlayInstructions);
		// A base text plus one text per class; the instructions Text itself is created empty.
		play.basePlayInstructions = "Click the deck to draw a card, a card in your hand to play it and a played card to discard it. " +
			"Shuffle puts the discard pile back into the deck; Undo takes back the last moves.";
		play.captainPlayInstructions = "Captain: turn Mark on and click cards in your hand to mark them; click a marked card to discard it.";
		play.detectivePlayInstructions = "Detective: Analyse shows the top card of your deck; Change top card puts it at the bottom.";
		play.scholarPlayInstructions = "Scholar: turn Retain on and click a card in your hand to retain it; click the retained card to draw it.";
		play.tacticianPlayInstructions = "Tactician: open the discard pile and click a card to adapt it, click cards in your hand to exchange " +
			"them for it, then Accept.";
		play.undoButton = Ui.Button(root, "Undo", "Undo", play.UndoLastAction);
		pos.undoButton = play.undoButton.Rect();
		play.cardArtDisplay = Ui.Image(root, "CardArt");
		pos.highlightedCard = play.cardArtDisplay.rectTransform;

		// Deck, and the Detective's analyse zone.
		pos.deckTitle = Ui.Text(root, "DeckTitle", "Deck").rectTransform;
		// The deck is a button showing the card back sprite, and clicking it calls Draw.
		var deck = Ui.Button(root, "Deck", null, play.Draw);
		play.deckImage = deck.GetComponent<Image>();
		play.deckImage.sprite = Resources.Load<Sprite>("CardImages/cardback");
		pos.deck = deck.Rect();
		play.deckCounter = Ui.Text(root, "DeckCounter", "0");
		pos.deckCounter = play.deckCounter.rectTransform;
		play.analyse = Ui.Child(root, "AnalyseZone");
		var analyseButton = Ui.Button(play.analyse, "Analyse", "Analyse", play.ToggleAnalyse);
		play.analyseToggle = analyseButton.GetComponent<Image>();
		pos.analyseButton = analyseButton.Rect();
		play.changeTopCardButton = Ui.Button(play.analyse, "ChangeTopCard", "Change top card", play.ChangeTopCard).gameObject;
		pos.analyseReplaceButton = play.changeTopCardButton.Rect();
		// A card made from the prefab inside the analyse zone, named AnalyseCard.
		play.analyseCard = SceneCard(play.analyse, "AnalyseCard");

		// Discard pile and its viewer.
		pos.discardPileTitle = Ui.Text(root, "DiscardPileTitle", "Discard pile").rectTransform;
		// The pile indicator calls the same toggle as the viewer's Close button.
		play.discardPileIndicator = Ui.Button(root, "DiscardPile", null, play.ToggleDiscardPileViewer).gameObject;
		pos.discardPile = play.discardPileIndicator.Rect();
		play.discardCounter = Ui.Text(root, "DiscardCounter", "0");
		pos.discardPileCounter = play.discardCounter.rectTransform;
		var shuffle = Ui.Button(root, "Shuffle", "Shuffle", play.ShuffleDiscardPileIntoDeck);
		// Without the true flag this finds only active Texts; the shuffle button and its label are
		// active here.
		play.shuffleButtonText = shuffle.GetComponentInChildren<Text>();
		pos.shuffleButton = shuffle.Rect();
		// The viewer is created with false, and its scroll buttons and Close are its children, so
		// they show only when the viewer does.
		play.discardPileViewer = Ui.Child(root, "DiscardPileViewer", false);
		pos.discardPileScrollButtonLeft = Ui.Button(play.discardPileViewer, "DiscardScrollLeft", "<", () => play.ScrollDiscardPileViewer(true)).Rect();
		pos.discardPileScrollButtonRight = Ui.Button(play.discardPileViewer, "DiscardScrollRight", ">", () => play.ScrollDiscardPileViewer(false)).Rect();
		Ui.Button(play.discardPileViewer, "DiscardPileClose", "Close", play.ToggleDiscardPileViewer);

		// Hand and played cards.
		pos.handTitle = Ui.Text(root, "HandTitle", "Hand").rectTransform;
		pos.discardHandButton = Ui.Button(root, "DiscardHand", "Discard hand", play.DiscardHand).Rect();
		pos.playedCardsTitle = Ui.Text(root, "PlayedCardsTitle", "Played cards").rectTransform;
		// Each call makes an Image holder with a Text child, sets both Play fields through out,
		// and returns the holder's rect for the positioner.
		pos.playedCardsValue = Value(root, "PlayedValue", out play.selectedValue, out play.selectedValueText);
		pos.playedCardsValuePhysical = Value(root, "PlayedPhysical", out play.selectedPhysicalValue, out play.selectedPhysicalValueText);
		pos.playedCardsValueSocial = Value(root, "PlayedSocial", out play.selectedSocialValue, out play.selectedSocialValueText);
		pos.playedCardsValueMental = Value(root, "PlayedMental", out play.selectedMentalValue, out play.selectedMentalValueText);
		pos.playedCardsValueMagical = Value(root, "PlayedMagical", out play.selectedMagicalValue, out play.selectedMagicalValueText);

		// The Scholar's retained zone and the Captain's marked zone, each with its toggle.
		play.retained = Ui.Child(root, "RetainedZone");
		pos.retainTitle = Ui.Text(play.retained, "RetainTitle", "Retained").rectTransform;
		var retain = Ui.Button(play.retained, "Retain", "Retain", play.ToggleRetain);
		play.retainToggle = retain.GetComponent<Image>();
		pos.toggleRetainButton = retain.Rect();
		// The same RectTransform serves as the positioner's rect and as Play's retained slot; the
		// adapted slot below is shared in the same way.
		pos.retainedCardSlot = Ui.Rect(play.retained, "RetainedSlot");
		play.retainedSlot = pos.retainedCardSlot;
		play.retainedDiscardButton = Ui.Button(play.retained, "RetainedDiscard", "Discard", play.DiscardRetainedCard).transform;
		pos.retainedCardDiscardButton = play.retainedDiscardButton.Rect();
		play.marked = Ui.Child(root, "MarkedZone");
		pos.markedCardsTitle = Ui.Text(play.marked, "MarkedTitle", "Marked").rectTransform;
		var mark = Ui.Button(play.marked, "Mark", "Mark", play.ToggleMark);
		play.markToggle = mark.GetComponent<Image>();
		pos.toggleMarkButton = mark.Rect();
		pos.markedCardsScrollLeft = Ui.Button(play.marked, "MarkedScrollLeft", "<", () => play.ScrollMarkedCards(true)).Rect();
		pos.markedCardsScrollRight = Ui.Button(play.marked, "MarkedScrollRight", ">", () => play.ScrollMarkedCards(false)).Rect();

		// The Tactician's exchanged pile and the adapt placeholder.
		play.exchangedPile = Ui.Child(root, "ExchangedPile", false);
		pos.adaptTitle = Ui.Text(play.exchangedPile, "AdaptTitle", "Adapt").rectTransform;
		pos.adaptedCardSlot = Ui.Rect(play.exchangedPile, "AdaptedSlot");
		play.adaptSlot = pos.adaptedCardSlot;
		play.exchangedValueText = Ui.Text(play.exchangedPile, "ExchangedValue", "0/0");
		pos.adaptedCardValueComparisonField = play.exchangedValueText.rectTransform;
		pos.adaptedCardAcceptButton = Ui.Button(play.exchangedPile, "AcceptExchange", "Accept", play.AcceptExchange).Rect();
		// Parented to the root, not to the exchanged pile, and deactivated right away;
		// adaptPlaceholder is the card's GameObject.
		play.adaptPlaceholderCard = SceneCard(root, "AdaptPlaceholder");
		play.adaptPlaceholder = play.adaptPlaceholderCard.gameObject;
		play.adaptPlaceholder.SetActive(false);

		// Runs after every named object and puts the slots under root. The counts come from
		// SlotCounts: hand 6, played 6, discard 7, marked 5 and exchanged 6.
		Ui.FillRects(pos, root, MainScene.SlotCounts);
		// new List<Transform> takes the RectTransform array as Transforms, and ToArray gives Play
		// its own Transform[] holding the same slot objects.
		play.handSlots = new List<Transform>(pos.handSlots).ToArray();
		play.selectedSlots = new List<Transform>(pos.playedCardSlots).ToArray();
		play.discardSlots = new List<Transform>(pos.discardPileSlots).ToArray();
		play.markedSlots = new List<Transform>(pos.markedCardSlots).ToArray();
		play.exchangedSlots = new List<Transform>(pos.exchangedCardSlots).ToArray();

		Ui.Serialize(root);
	}

	/// <summary>A card made from the card prefab, in this scene (not in the cards container).</summary>
	static Card SceneCard(GameObject parent, string name)
	{
		// Depends on the CardGenerator singleton having cardPrefab, which MainScene.Build sets, so
		// this must run after the main scene is built.
		var card = Object.Instantiate(Singleton<CardGenerator>.Instance.cardPrefab, parent.transform);
		// Renamed because Instantiate names the copy after the prefab with "(Clone)" added.
		card.gameObject.name = name;
		return card;
	}

	/// <summary>A played value: an object holding its Text.</summary>
	static RectTransform Value(GameObject parent, string name, out GameObject holder, out Text text)
	{
		// The holder is an Image object, and its Text child is named with a Text suffix; for
		// example, PlayedValue gets PlayedValueText, starting at "0".
		holder = Ui.Image(parent, name).gameObject;
		text = Ui.Text(holder, name + "Text", "0");
		return holder.Rect();
	}
}
