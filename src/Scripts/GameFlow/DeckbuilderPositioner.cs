/*
 * Holds the RectTransforms of the deck-builder screen in three groups: general controls, card pool
 * and deck. Everything is set in the inspector, and the class has no behaviour of its own. Other
 * code can read one instance per canvas layout to place these elements.
 */
using UnityEngine;

public class DeckbuilderPositioner : MonoBehaviour
{
	[Header("General")]
	[Tooltip("The Menu Button")] public RectTransform menuButton;
	[Tooltip("The Play Button")] public RectTransform playButton;
	[Tooltip("The Talent Picker Button")] public RectTransform talentsButton;
	[Tooltip("The Instructions Toggle Button")] public RectTransform instructionsButton;
	[Tooltip("The Instructions Popup")] public RectTransform instructionsPopup;
	[Tooltip("The Highlighted Card (which changed when hovering over other cards)")] public RectTransform highlightedCard;
	[Tooltip("the Avatar Name text field")] public RectTransform avatarNameField;
	[Tooltip("The Import Avatar Button")] public RectTransform importButton;
	[Tooltip("The Export current Avatar Button")] public RectTransform exportButton;
	/// <summary>
	/// The folded and unfolded class toggles are kept as two separate transforms, one for each
	/// state.
	/// </summary>
	[Tooltip("The Class Toggles object when they are folded/hidden.")] public RectTransform classTogglesHidden;
	[Tooltip("The Class Toggles object when they are unfolded/shown")] public RectTransform classTogglesVisible;
	[Tooltip("The buttons that toggles between showing/hiding the class toggles")] public RectTransform classTogglesToggle;

	[Header("Card Pool")]
	[Tooltip("the label indicating what the Card Pool is.")] public RectTransform cardPoolTitle;
	[Tooltip("The scroll button that scrolls the card pool to the left.")] public RectTransform scrollPoolLeft;
	[Tooltip("The scroll button that scrolls the card pool to the right.")] public RectTransform scrollPoolRight;
	/// <summary>
	/// This and deckSlots have the RectTransform[] shape that CardManager.DisplayCardLine takes as
	/// its slot row. Their order is the left-to-right order in which cards fill the slots.
	/// </summary>
	[Tooltip("An array of the slots used to display the cards in the card pool.")] public RectTransform[] cardPoolSlots;
	/// <summary>
	/// Numeric and category filter toggles are kept in separate arrays.
	/// </summary>
	[Tooltip("An array of the numerical card pool filter toggles")] public RectTransform[] filterTogglesNumeric;
	[Tooltip("An array of the non-numerical card pool filter toggles")] public RectTransform[] filterTogglesCategory;

	[Header("Deck")]
	[Tooltip("The label indicating what the deck is.")] public RectTransform deckTitle;
	[Tooltip("The scroll button that scrolls the deck to the left.")] public RectTransform scrollDeckLeft;
	[Tooltip("The scroll button that scrolls the deck to the right.")] public RectTransform scrollDeckRight;
	[Tooltip("An array of the slots used to display the cards in the deck.")] public RectTransform[] deckSlots;
	[Tooltip("The object displaying how many cards are in the deck.")] public RectTransform deckCount;
	[Tooltip("The object displaying how many boss cards are in the deck.")] public RectTransform deckBossCount;
	[Tooltip("The object displaying the combined card value of cards in the deck.")]  public RectTransform deckValue;
	[Tooltip("The object displaying the combined mental value of cards in the deck.")] public RectTransform deckValueMental;
	[Tooltip("The object displaying the combined physical value of cards in the deck.")] public RectTransform deckValuePhysical;
	[Tooltip("The object displaying the combined Social value of cards in the deck.")] public RectTransform deckValueSocial;
	[Tooltip("The object displaying the combined Magical value of cards in the deck.")] public RectTransform deckValueMagical;
	[Tooltip("The button for automatically generating a deck.")] public RectTransform generateDeckButton;
}
