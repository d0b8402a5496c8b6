/*
 * Collects the play scene's UI rectangles into one component, with Header attributes grouping them
 * in the Inspector into general, deck, discard pile, hand, played cards, marked cards, retained
 * card and adapt sections. A single element is a plain RectTransform field, while a repeated
 * position is a RectTransform array whose length and order come only from what is assigned in the
 * Inspector. No behaviour is declared here: the fields only carry references, and an unassigned
 * one is null.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the play scene components in their place.
/// </summary>

public class PlayPositioner : MonoBehaviour
{
    /// <summary>
    /// Header only draws a label above this field in the Inspector and has no effect at runtime;
    /// each later Header starts a new labelled group in the same way.
    /// </summary>
    [Header("General")]
    [Tooltip("The button returning the player to the Menu.")]
    public RectTransform menuButton;
    [Tooltip("The button returning the player to the deck builder.")]
    public RectTransform deckbuilderButton;
    [Tooltip("The button returning the player to the talents picker.")]
    public RectTransform talentsButton;
    [Tooltip("The button toggling the instructions on or off.")]
    public RectTransform instructionsToggle;
    [Tooltip("The container displaying the instructions.")]
    public RectTransform instructionsPopup;
    [Tooltip("The highlighted card, showing the full art version of the currently selected card.")]
    public RectTransform highlightedCard;
    [Tooltip("The field that displays the current Avatar's name.")]
    public RectTransform avatarNameField;
    [Tooltip("The Undo button, reversing the last recorded action.")]
    public RectTransform undoButton;
    [Header("Deck")]
    [Tooltip("The title of the Deck.")]
    public RectTransform deckTitle;
    [Tooltip("The deck itself.")]
    public RectTransform deck;
    [Tooltip("The object displaying the number of cards currently in your deck.")]
    public RectTransform deckCounter;
    [Tooltip("The button that toggles showing the top card of your deck.")]
    public RectTransform analyseButton;
    [Tooltip("The button that puts the top card on the bottom of your deck.")]
    public RectTransform analyseReplaceButton;
    [Header("Discard Pile")]
    [Tooltip("The title indicating which pile is the discard pile.")]
    public RectTransform discardPileTitle;
    [Tooltip("The discard pile itself.")]
    public RectTransform discardPile;
    [Tooltip("The object showing how many cards are currently in the discard pile.")]
    public RectTransform discardPileCounter;
    [Tooltip("The button that shuffles your Discard Pile into your Deck.")]
    public RectTransform shuffleButton;
    [Tooltip("The button that scrolls through your discard pile to the left.")]
    public RectTransform discardPileScrollButtonLeft;
    [Tooltip("The button that scrolls through your discard pile to the right.")]
    public RectTransform discardPileScrollButtonRight;
    /// <summary>
    /// Slot order here is the order set in the Inspector, so index 0 is whichever slot was placed
    /// first. If no slots were assigned the array can be empty, so code that indexes it has to
    /// respect its Length.
    /// </summary>
    [Tooltip("The slots that display the cards in your discard pile.")]
    public RectTransform[] discardPileSlots;
    [Header("Hand")]
    [Tooltip("The label indicating where your hand is.")]
    public RectTransform handTitle;
    /// <summary>
    /// The length of this array sets how many hand positions exist. An entry can still be null if
    /// the array was sized in the Inspector but that element was never filled.
    /// </summary>
    [Tooltip("The slots that contain the cards in your hand.")]
    public RectTransform[] handSlots;
    [Tooltip("The button that toggles the 'retain' functionality on or off.")]
    public RectTransform toggleRetainButton;
    [Tooltip("The button that toggles the 'mark' functionality on or off.")]
    public RectTransform toggleMarkButton;
    [Tooltip("The button for discarding the entire hand.")]
    public RectTransform discardHandButton;
    [Header("Played Cards")]
    [Tooltip("The label indicating where the cards you have played are.")]
    public RectTransform playedCardsTitle;
    /// <summary>
    /// The total sits beside four per-category fields (mental, physical, social, magical), and each
    /// is its own rectangle so it can be laid out independently of the others.
    /// </summary>
    [Tooltip("The combined card value of the played cards.")]
    public RectTransform playedCardsValue;
    [Tooltip("The combined mental value of the played cards.")]
    public RectTransform playedCardsValueMental;
    [Tooltip("The combined physical value of the played cards.")]
    public RectTransform playedCardsValuePhysical;
    [Tooltip("The combined social value of the played cards.")]
    public RectTransform playedCardsValueSocial;
    [Tooltip("The combined magical value of the played cards.")]
    public RectTransform playedCardsValueMagical;
    /// <summary>
    /// Like the other slot arrays, this keeps Inspector order, so the first assigned rectangle is
    /// element 0.
    /// </summary>
    [Tooltip("The slots that determine where the played cards go.")]
    public RectTransform[] playedCardSlots;
    [Header("Marked Cards")]
    [Tooltip("The label indicating where the marked cards are shown.")]
    public RectTransform markedCardsTitle;
    [Tooltip("The scroll button that scrolls through the marked cards to the left.")]
    public RectTransform markedCardsScrollLeft;
    [Tooltip("The scroll button that scrolls through the marked cards to the right.")]
    public RectTransform markedCardsScrollRight;
    /// <summary>
    /// The marked-card slots are paired with left and right scroll buttons, which gives this
    /// section the same layout shape as the discard pile section.
    /// </summary>
    [Tooltip("The slots where the marked cards go.")]
    public RectTransform[] markedCardSlots;
    [Header("Retained Card")]
    [Tooltip("The label indicating where the retained card is.")]
    public RectTransform retainTitle;
    [Tooltip("The slot where the retained card is displayed.")]
    public RectTransform retainedCardSlot;
    [Tooltip("The discard button that discards the retained card.")]
    public RectTransform retainedCardDiscardButton;
    [Header("Adapt")]
    [Tooltip("The label indicating where the adapted card is.")]
    public RectTransform adaptTitle;
    /// <summary>
    /// The adapt layout has one rectangle for the adapted card but as many exchanged-card
    /// rectangles as exchangedCardSlots holds, so those two sizes are set independently.
    /// </summary>
    [Tooltip("The slot where the adapted card is placed.")]
    public RectTransform adaptedCardSlot;
    [Tooltip("The slots where the exchanged cards are shown.")]
    public RectTransform[] exchangedCardSlots;
    [Tooltip("The accept button for accepting the adapt exchange.")]
    public RectTransform adaptedCardAcceptButton;
    /// <summary>
    /// This field is referenced as a RectTransform, so reaching its text or other content takes a
    /// GetComponent call on this object.
    /// </summary>
    [Tooltip("The value comparison field for the adapted card (comparing it to the exchanged cards)")]
    public RectTransform adaptedCardValueComparisonField;
}
