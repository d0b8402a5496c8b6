using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls for the play scene.
/// </summary>
[RequireComponent(typeof(PlayPositioner))]
public class Play : MonoBehaviour, IState
{
    #region General fields
    public Canvas playCanvas;
    public CanvasScaler scaler;
    private PlayPositioner play;
    [HeaderAttribute("Card Slots")]
    /// <summary>
    /// The card slots in the discard pile view.
    /// </summary>
    public Transform[] discardSlots = new Transform[7];
    /// <summary>
    /// Static, so the discard viewer's scroll position carries over between scene loads. It is
    /// overwritten with the value DisplayCardLine returns.
    /// </summary>
    private static int discardOffset = -1;
    /// <summary>
    /// The card slots in the hand view.
    /// </summary>
    public Transform[] handSlots = new Transform[6];
    /// <summary>
    /// The card slots in the selected view.
    /// </summary>
    public Transform[] selectedSlots = new Transform[6];
    /// <summary>
    /// The card slots in the marked view.
    /// </summary>
    public Transform[] markedSlots = new Transform[5];
    /// <summary>
    /// Static, so the marked zone's scroll position carries over between scene loads.
    /// </summary>
    private static int markedOffset = 0;
    /// <summary>
    /// The card slots in the exchanged view.
    /// </summary>
    public Transform[] exchangedSlots = new Transform[6];
    #endregion

    #region Card art and Spellbook Window
    /// <summary>
    /// The image for displaying large card art.
    /// </summary>
    public Image cardArtDisplay;
    /// <summary>
    /// The image of the deck icon, to check its value in the Selected Cards zone.
    /// </summary>
    public Image deckImage;
    /// <summary>
    /// The discard counter
    /// </summary>
    public Text discardCounter;
    /// <summary>
    /// The deck counter
    /// </summary>
    public Text deckCounter;
    /// <summary>
    /// The play instructions window.
    /// </summary>
    public Text playInstructionsText;
    /// <summary>
    /// Play instructions for all the different classes.
    /// </summary>
    public string basePlayInstructions, scholarPlayInstructions, detectivePlayInstructions, tacticianPlayInstructions, captainPlayInstructions;
    #endregion
    #region Statistics
    /// <summary>
    /// Shows the total played value.
    /// </summary>
    public Text selectedValueText;
    /// <summary>
    /// Holds the total played value.
    /// </summary>
    public GameObject selectedValue;
    /// <summary>
    /// Shows the total played physical value.
    /// </summary>
    public GameObject selectedPhysicalValue;
    /// <summary>
    /// Shows the total played physical value.
    /// </summary>
    public Text selectedPhysicalValueText;
    /// <summary>
    /// Shows the total played social value.
    /// </summary>
    public GameObject selectedSocialValue;
    /// <summary>
    /// Shows the total played social value.
    /// </summary>
    public Text selectedSocialValueText;
    /// <summary>
    /// Shows the total played mental value.
    /// </summary>
    public GameObject selectedMentalValue;
    /// <summary>
    /// Shows the total played mental value.
    /// </summary>
    public Text selectedMentalValueText;
    /// <summary>
    /// Shows the total played magical value.
    /// </summary>
    public GameObject selectedMagicalValue;
    /// <summary>
    /// Shows the total played magical value.
    /// </summary>
    public Text selectedMagicalValueText;

    /// <summary>
    /// Shows the value of the exchanged cards vs the value of the card to adapt.
    /// </summary>
    public Text exchangedValueText;

    /// <summary>
    /// The value of the whole deck, including in the hand and discard piles.
    /// </summary>
    [HideInInspector]
    public int deckValue;

    /// <summary>
    /// The physical value of the whole deck, including in the hand and discard piles.
    /// </summary>
    [HideInInspector]
    public int deckPhysicalValue;

    /// <summary>
    /// The social value of the whole deck, including in the hand and discard piles.
    /// </summary>
    [HideInInspector]
    public int deckSocialValue;

    /// <summary>
    /// The mental value of the whole deck, including in the hand and discard piles.
    /// </summary>
    [HideInInspector]
    public int deckMentalValue;

    /// <summary>
    /// The magical value of the whole deck, including in the hand and discard piles.
    /// </summary>
    [HideInInspector]
    public int deckMagicalValue;
    #endregion

    #region Analyse placing
    /// <summary>
    /// The Analyse toggle.
    /// </summary>
    [Tooltip("The Analyse toggle.")]
    public Image analyseToggle;
    /// <summary>
    /// Whether the Analyse ability is used.
    /// </summary>
    bool analyseIsActive = false;
    /// <summary>
    /// The card object of the analyse card.
    /// </summary>
    [Tooltip("The card object of the analyse card.")]
    public Card analyseCard;
    #endregion

    #region Mark placing
    /// <summary>
    /// The Retain toggle.
    /// </summary>
    [Tooltip("The Retain toggle.")]
    public Image retainToggle;
    /// <summary>
    /// Whether the Retain ability is used.
    /// </summary>
    bool retainIsActive = false;
    /// <summary>
    /// The Mark toggle.
    /// </summary>
    [Tooltip("The Mark toggle.")]
    public Image markToggle;
    /// <summary>
    /// Whether the Mark ability is used.
    /// </summary>
    bool markIsActive = false;
    #endregion

    #region Exchange and Adapt Placing
    /// <summary>
    /// The placeholder for the adapting card.
    /// </summary>
    [Tooltip("The placeholder for the adapting card.")]
    public GameObject adaptPlaceholder;
    /// <summary>
    /// The card object of the placeholder for the adapting card.
    /// </summary>
    [Tooltip("The card object of the placeholder for the adapting card.")]
    public Card adaptPlaceholderCard;
    /// <summary>
    /// The colour of a class ability toggle when it has not been pressed.
    /// </summary>
    [Tooltip("The colour of a class ability toggle when it has not been pressed.")]
    public Color classAbilityToggleInactive;
    /// <summary>
    /// The colour of a class ability toggle when it has been pressed.
    /// </summary>
    [Tooltip("The colour of a class ability toggle when it has been pressed.")]
    public Color classAbilityToggleActive;
    #endregion

    #region Class Ability Zones and Buttons
    /// <summary>
    /// The whole analyse zone.
    /// </summary>
    public GameObject analyse;

    /// <summary>
    /// The change top card button.
    /// </summary>
    public GameObject changeTopCardButton;

    /// <summary>
    /// The discard pile indicator.
    /// </summary>
    public GameObject discardPileIndicator;

    /// <summary>
    /// The whole discard pile viewer.
    /// </summary>
    public GameObject discardPileViewer;

    /// <summary>
    /// The whole retained zone with the card itself and 
    /// the button to discard it.
    /// </summary>
    public GameObject retained;

    /// <summary>
    /// Holds the retain buttons. There are two because one will show the Draw mode,
    /// the other the Discard mode.
    /// </summary>
    public GameObject[] retainButtons;

    /// <summary>
    /// The whole zone of marked cards.
    /// </summary>
    public GameObject marked;

    /// <summary>
    /// Holds the mark buttons. There are five because there are five slots,
    /// one to unmark each slot.
    /// </summary>
    public GameObject[] markButtons;

    /// <summary>
    /// The play instructions window.
    /// </summary>
    public GameObject playInstructions;
    /// <summary>
    /// The undo button.
    /// </summary>
    public UnityEngine.UI.Button undoButton;
    /// <summary>
    /// The pile of cards to exchange with for the Tactician.
    /// </summary>
    public GameObject exchangedPile;
    /// <summary>
    /// The shuffle button text.
    /// </summary>
    public Text shuffleButtonText;

    /// <summary>
    /// The slot of the retained card.
    /// </summary>
    public Transform retainedSlot;
    /// <summary>
    /// The transform of the retained draw button.
    /// </summary>
    public Transform retainedDrawButton;
    /// <summary>
    /// The transform of the retained discard button.
    /// </summary>
    public Transform retainedDiscardButton;

    /// <summary>
    /// The slot of the card to adapt.
    /// </summary>
    public Transform adaptSlot;
    #endregion

    #region State
    
    /// <summary>
    /// Runs at the start of the play scene.
    /// </summary>
    void Start()
    {
        // play must be set before ChangeState, since PositionObjects returns early while it is
        // null.
        play = GetComponent<PlayPositioner>();
        GameManager.ChangeState(this);
    }

    /// <summary>
    /// Entered on loading this scene.
    /// </summary>
    public void Enter()
    {
        playCanvas.worldCamera = Camera.main;
        playCanvas.planeDistance = 9.5f;
        Singleton<CardManager>.Instance.cardArtDisplay = cardArtDisplay;
        // Each ability zone is shown only for the class that owns it.
        analyse.SetActive(Singleton<GameManager>.Instance.classDetective);
        retained.SetActive(Singleton<GameManager>.Instance.classScholar);
        marked.SetActive(Singleton<GameManager>.Instance.classCaptain);
        discardPileIndicator.SetActive(true);
        // Shuffling the discard pile in also clears the undo memory, so each visit starts with no
        // history.
        CardManager.ReturnCardsToDeck(false);
        ShuffleDiscardPileIntoDeck();
        CardManager.adaptedIDs.Clear();
        foreach(Card card in CardManager.deck)
        {
            card.ToggleShowHide(false);
            card.Turn(false);
        }
        discardPileViewer.SetActive(false);
        // Closing the viewer also re-shows the retained and marked zones for Scholar and Captain,
        // and stacks discard cards back on the pile.
        ToggleDiscardPileViewer(false);
        exchangedPile.SetActive(false);
        changeTopCardButton.SetActive(false);
        analyseCard.gameObject.SetActive(false);
        // The instructions are built from the base text plus one paragraph per active class, each
        // on a new line. More than one class can be active.
        playInstructionsText.text = basePlayInstructions;
        if (Singleton<GameManager>.Instance.classCaptain)
            playInstructionsText.text += "\n" + captainPlayInstructions;
        if (Singleton<GameManager>.Instance.classDetective)
            playInstructionsText.text += "\n" + detectivePlayInstructions;
        if (Singleton<GameManager>.Instance.classScholar)
            playInstructionsText.text += "\n" + scholarPlayInstructions;
        if (Singleton<GameManager>.Instance.classTactician)
            playInstructionsText.text += "\n" + tacticianPlayInstructions;
        playInstructions.SetActive(false);
        selectedValue.SetActive(false);
        selectedPhysicalValue.SetActive(false);
        selectedSocialValue.SetActive(false);
        selectedMentalValue.SetActive(false);
        selectedMagicalValue.SetActive(false);
        SetHandWidth(1f);
        UpdateHandCardLine();
        CardManager.adaptPlaceholderCard = adaptPlaceholderCard;
    }

    public void PositionObjects(CanvasPositioner positions)
    {
        if (play == null)
        {
            Debug.LogWarning("the playPositioner object of the Menu was null.");
            return;
        }
        if (positions.play == null)
        {
            Debug.LogWarning("the playPositioner object of the CanvasPositioner was null.");
            return;
        }
        scaler.matchWidthOrHeight = positions.scaler.matchWidthOrHeight;
        scaler.referenceResolution = positions.scaler.referenceResolution;
        CopyRectValues(positions.play.menuButton, play.menuButton);
        CopyRectValues(positions.play.deckbuilderButton, play.deckbuilderButton);
        CopyRectValues(positions.play.talentsButton, play.talentsButton);
        CopyRectValues(positions.play.instructionsToggle, play.instructionsToggle);
        CopyRectValues(positions.play.instructionsPopup, play.instructionsPopup);
        CopyRectValues(positions.play.highlightedCard, play.highlightedCard);
        CopyRectValues(positions.play.avatarNameField, play.avatarNameField);
        CopyRectValues(positions.play.toggleRetainButton, play.toggleRetainButton);
        CopyRectValues(positions.play.toggleMarkButton, play.toggleMarkButton);
        CopyRectValues(positions.play.undoButton, play.undoButton);
        CopyRectValues(positions.play.deckTitle, play.deckTitle);
        CopyRectValues(positions.play.deck, play.deck);
        CopyRectValues(positions.play.deckCounter, play.deckCounter);
        CopyRectValues(positions.play.analyseButton, play.analyseButton);
        CopyRectValues(positions.play.analyseReplaceButton, play.analyseReplaceButton);
        CopyRectValues(positions.play.discardHandButton, play.discardHandButton);
        CopyRectValues(positions.play.discardPileTitle, play.discardPileTitle);
        CopyRectValues(positions.play.discardPile, play.discardPile);
        CopyRectValues(positions.play.discardPileCounter, play.discardPileCounter);
        CopyRectValues(positions.play.shuffleButton, play.shuffleButton);
        CopyRectValues(positions.play.handTitle, play.handTitle);
        // Each loop reads positions.play arrays with this positioner's length. The source arrays
        // must be at least as long.
        for (int i = 0; i < play.handSlots.Length; i++)
        {
            CopyRectValues(positions.play.handSlots[i], play.handSlots[i]);
        }
        CopyRectValues(positions.play.playedCardsTitle, play.playedCardsTitle);
        CopyRectValues(positions.play.playedCardsValue, play.playedCardsValue);
        CopyRectValues(positions.play.playedCardsValueMental, play.playedCardsValueMental);
        CopyRectValues(positions.play.playedCardsValuePhysical, play.playedCardsValuePhysical);
        CopyRectValues(positions.play.playedCardsValueSocial, play.playedCardsValueSocial);
        CopyRectValues(positions.play.playedCardsValueMagical, play.playedCardsValueMagical);
        for (int i = 0; i < play.playedCardSlots.Length; i++)
        {
            CopyRectValues(positions.play.playedCardSlots[i], play.playedCardSlots[i]);
        }
        CopyRectValues(positions.play.discardPileScrollButtonLeft, play.discardPileScrollButtonLeft);
        CopyRectValues(positions.play.discardPileScrollButtonRight, play.discardPileScrollButtonRight);
        for (int i = 0; i < play.discardPileSlots.Length; i++)
        {
            CopyRectValues(positions.play.discardPileSlots[i], play.discardPileSlots[i]);
        }
        CopyRectValues(positions.play.markedCardsTitle, play.markedCardsTitle);
        CopyRectValues(positions.play.markedCardsScrollLeft, play.markedCardsScrollLeft);
        CopyRectValues(positions.play.markedCardsScrollRight, play.markedCardsScrollRight);
        for (int i = 0; i < play.markedCardSlots.Length; i++)
        {
            CopyRectValues(positions.play.markedCardSlots[i], play.markedCardSlots[i]);
        }
        CopyRectValues(positions.play.retainTitle, play.retainTitle);
        CopyRectValues(positions.play.retainedCardSlot, play.retainedCardSlot);
        CopyRectValues(positions.play.retainedCardDiscardButton, play.retainedCardDiscardButton);
        CopyRectValues(positions.play.adaptTitle, play.adaptTitle);
        CopyRectValues(positions.play.adaptedCardSlot, play.adaptedCardSlot);
        for (int i = 0; i < play.exchangedCardSlots.Length; i++)
        {
            CopyRectValues(positions.play.exchangedCardSlots[i], play.exchangedCardSlots[i]);
        }
        CopyRectValues(positions.play.adaptedCardAcceptButton, play.adaptedCardAcceptButton);
        CopyRectValues(positions.play.adaptedCardValueComparisonField, play.adaptedCardValueComparisonField);
        // Cards are re-placed after their slots move.
        UpdateAllCardLines();
    }
    
    /// <summary>
    /// Copies anchor min and max properties, as well as position and size.
    /// </summary>
    /// <param name="source">the rect transform to copy from</param>
    /// <param name="destination">the rect transform to copy to</param>
    void CopyRectValues(RectTransform source, RectTransform destination)
    {
        // A missing rect on either side is skipped silently, so unassigned layout entries are
        // allowed.
        if (source == null)
        {
            return;
        }
        if (destination == null)
        {
            return;
        }
        // Anchors are copied before anchoredPosition and sizeDelta because both are measured from
        // the anchors. The world position is set last, so it wins when the two rects have
        // different parents.
        destination.anchorMin = source.anchorMin;
        destination.anchorMax = source.anchorMax;
        destination.anchoredPosition = source.anchoredPosition;
        destination.sizeDelta = source.sizeDelta;
        destination.position = source.position;
        destination.localScale = source.localScale;
    }

    /// <summary>
    /// Tidy up played cards etc.
    /// </summary>
    public void Exit()
    {
        // ClearAdapt(true) resets the adapt state without moving any cards back.
        Singleton<GameManager>.Instance.ToggleLoadingScreen(true);
        SetHandWidth(1f);
        ClearAdapt(true);
        CardManager.adaptedIDs.Clear();
        Singleton<GameManager>.Instance.cards.SetActive(true);
    }

    /// <summary>
    /// Code running in Update.
    /// </summary>
    public void DoUpdate()
    {
        SetRetainedVisuals();
        // While the discard pile is larger than the deck, the shuffle text blinks once per second.
        // Example: Time.time 3.4 floors to 3, which is odd, so it shows yellow.
        if (CardManager.deck.Count < CardManager.discardPile.Count)
            shuffleButtonText.color = (Mathf.FloorToInt(Time.time) % 2 == 0) ? Color.red : Color.yellow;
        else
            shuffleButtonText.color = Color.white;
        deckCounter.text = CardManager.deck.Count.ToString();
        discardCounter.text = CardManager.discardPile.Count.ToString();
    }
    #endregion

    #region Card interactions
    [EnumAction(typeof(GameManager.DefaultSounds))]
    public void PlayDefaultSound(int sound)
    {
        // The inspector passes an int. It is cast to DefaultSounds without a range check.
        Singleton<GameManager>.Instance.PlayDefaultSound((GameManager.DefaultSounds)sound);
    }
    /// <summary>
    /// Placeholder for changing the hand width; currently does nothing.
    /// </summary>
    private void SetHandWidth(float widthModifier)
    {
    }

    /// <summary>
    /// Called by clicking on a card.
    /// The effect depends on the card state.
    /// </summary>
    /// <param name="card">The card that was clicked.</param>
    public void ActivateCard(Card card)
    {
        // Non-standard cards.
        if (card == adaptPlaceholderCard)
        {
            // Passing the current adapt card back to Adapt matches its id and clears the adapt,
            // which is the "Abort adapt" shown for this card.
            Adapt(CardManager.adaptCard);
            return;
        }
        if (card == analyseCard)
        {
            Button deckButton = deckImage.GetComponent<Button>();
            if (deckButton)
                deckButton.onClick.Invoke();
            return;
        }
        switch (card.cardState)
        {
            case Card.CardState.Hand:
                // For a hand card, the first active ability wins: Exchange, then Retain, then
                // Mark. Only then does the card get a plain Select.
                if (Singleton<GameManager>.Instance.classTactician && Singleton<CardManager>.Instance.adaptIsActive)
                {
                    Exchange(card);
                    UpdateHandCardLine();
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                    return;
                }
                if (Singleton<GameManager>.Instance.classScholar && retainIsActive)
                {
                    // Unless rules are disabled, adapted cards cannot be retained. The alert gives
                    // the rule.
                    if (CardManager.adaptedIDs.Contains(card.id) && 
                        !Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules))
                    {
                        Singleton<GameManager>.Instance.ShowAlert("Adapted cards should go to the bottom of the deck at the beginning of your next turn, even when retained. This means there is no use to retaining adapted cards.");
                        return;
                    }
                    Retain(card);
                    UpdateHandCardLine();
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                    return;
                }
                if (Singleton<GameManager>.Instance.classCaptain && markIsActive)
                {
                    MarkCard(card);
                    UpdateHandCardLine();
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                    return;
                }
                // Moving a card into the Selected slots.
                Select(card);
                UpdateHandCardLine();
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                return;
            case Card.CardState.Selected:
                // A Tactician's adapted card goes back to the deck instead of the discard pile.
                if (Singleton<GameManager>.Instance.classTactician && CardManager.adaptedIDs.Contains(card.id))
                {
                    PutCardOnBottomOfDeck(card);
                    CardManager.adaptedIDs.Remove(card.id);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                    return;
                }
                // Usual output for non-Tactician characters in Selected zone, 
                // and for all characters in any selected zone but the hand.
                Discard(card);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                return;
            // A non-Tactician clicking the discard pile gets no action and no sound.
            case Card.CardState.DiscardPile:
                if (Singleton<GameManager>.Instance.classTactician)
                {
                    Adapt(card);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                    return;
                }
                break;
            case Card.CardState.Retained:
                ReturnToHand(card);
                UpdateHandCardLine();
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                return;
            case Card.CardState.Marked:
                if (Singleton<GameManager>.Instance.classTactician && CardManager.adaptedIDs.Contains(card.id))
                {
                    PutCardOnBottomOfDeck(card);
                    CardManager.adaptedIDs.Remove(card.id);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                    Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                    return;
                }
                Discard(card);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                return;
            case Card.CardState.Exchanged:
                ReturnToHand(card);
                UpdateHandCardLine();
                UpdateExchangedStatistics();
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
                return;
            default:
                Debug.Log("Card #" + card.id + " is in " + card.cardState);
                break;
        }
    }

    /// <summary>
    /// Returns the name of the selected card's function, 
    /// depending on its zone and the character class.
    /// </summary>
    /// <param name="card">The card to ask about.</param>
    public string ActionDisplayCard(Card card)
    {
        if (card == adaptPlaceholderCard)
        {
            return "Abort adapt";
        }
        if (card == analyseCard)
        {
            return "Draw";
        }
        // Each later check overwrites the label. For a hand card the label therefore prefers
        // Retain, then Mark, then Exchange.
        string action = "No action"; // Default if nothing happens.
        switch (card.cardState)
        {
            case Card.CardState.Hand:
                action = "Play";
                if (Singleton<GameManager>.Instance.classTactician && Singleton<CardManager>.Instance.adaptIsActive)
                {
                    action = "Exchange";
                }
                if (Singleton<GameManager>.Instance.classCaptain && markIsActive)
                {
                    action = "Mark";
                }
                if (Singleton<GameManager>.Instance.classScholar && retainIsActive)
                {
                    action = "Retain";
                    if (CardManager.adaptedIDs.Contains(card.id) && 
                        !Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules))
                        action = "Invalid retain";
                }
                break;
            case Card.CardState.Selected:
                action = "Discard";
                if (Singleton<GameManager>.Instance.classTactician && CardManager.adaptedIDs.Contains(card.id))
                {
                    action = "Return to bottom of the deck";
                }
                break;
            case Card.CardState.DiscardPile:
                if (Singleton<GameManager>.Instance.classTactician)
                {
                    action = "Adapt";
                    if (Singleton<CardManager>.Instance.adaptIsActive)
                    {
                        // Clicking the card already being adapted aborts, so the label says so.
                        if (CardManager.adaptCard.id == card.id)
                            action = "Abort adapt";
                        else
                            action = "Adapt instead";
                    }
                }
                break;
            case Card.CardState.Retained:
                action = "Draw";
                break;
            case Card.CardState.Exchanged:
                action = "Back to hand";
                break;
            case Card.CardState.Marked:
                action = "Discard";
                if (Singleton<GameManager>.Instance.classTactician && CardManager.adaptedIDs.Contains(card.id))
                {
                    action = "Return to bottom of the deck";
                }
                break;
            default:
                Debug.Log("Card #" + card.id + " is in " + card.cardState);
                action = "Unknown";
                break;
        }
        return action;
    }
    #endregion

    #region Buttons

    /// <summary>
    /// Flips the state of the play instructions window.
    /// </summary>
    public void TogglePlayInstructions()
    {
        Singleton<GameManager>.Instance.ToggleInstructions(playInstructions, !playInstructions.activeSelf);
        // The cards object is deactivated while the instructions window is open and reactivated
        // when it closes.
        if (playInstructions.activeSelf)
            Singleton<GameManager>.Instance.cards.SetActive(false);
        else
            Singleton<GameManager>.Instance.cards.SetActive(true);
    }
    
    /// <summary>
    /// Undoes the last card action.
    /// </summary>
    public void UndoLastAction()
    {
        if (GameManager.actionMemory.Count > 0)
        {
            // Index 0 is taken as the most recent action, and it is removed after being undone.
            // AddToActions must keep that order.
            PerformedAction action = GameManager.actionMemory[0];

            foreach (Card card in action.cards)
            {
                CardManager.SendCardToZone(card, action.originList);
                if (action.originList == CardManager.deck)
                {
                    // A drawn card goes back on top of the deck, face down.
                    CardManager.deck.Remove(card);
                    // A card undone back to the deck is put on top, at index 0, face down, so the
                    // next Draw takes the same card.
                    CardManager.deck.Insert(0, card);
                    card.Turn(false);
                    // The analyse preview showed the previous top card, so it is turned off once
                    // the top changes.
                    ToggleAnalyse(false);
                }
            }

            GameManager.actionMemory.RemoveAt(0);
            GameManager.GameState.UpdateAllCardLines();
            UpdateSelectedStatistics();
        }
        else
        {
            Debug.LogWarning("No more actions to undo.");
        }
    }

    #endregion

    #region Card functionality

    /// <summary>
    /// Draws the topmost card from the deck.
    /// </summary>
    public void Draw()
    {
        // An empty deck shows an alert instead of drawing. deck[0] would throw on an empty list.
        if (CardManager.deck.Count < 1)
        {
            Singleton<GameManager>.Instance.ShowAlert("No more cards to draw. Please shuffle your deck.\n" +
                "\nReminder: Your deck should be shuffled when the discard pile is bigger than the deck,\n" +
                "or when you start your turn with less than 7 cards.");
            return;
        }
        // The hand limit is the number of hand slots, six by default.
        if (CardManager.hand.Count >= handSlots.Length)
        {
            Singleton<GameManager>.Instance.ShowAlert("You are already holding " + handSlots.Length + " cards. You cannot draw any more.");
            return;
        }
        Debug.Log("Drawing a card.");
        // The action is recorded while the card is still in the deck, so undo knows its origin.
        // deck[0] is read for every step before SendCardToZone moves it out.
        GameManager.AddToActions(CardManager.deck[0], CardManager.deck);
        CardManager.deck[0].Turn(true);
        CardManager.deck[0].ToggleShowHide(true);
        CardManager.SendCardToZone(CardManager.deck[0], CardManager.hand);
        UpdateHandCardLine();
        ToggleAnalyse(false);
    }

    /// <summary>
    /// Puts the selected card on the bottom of the deck, without shuffling.
    /// </summary>
    public void PutCardOnBottomOfDeck(Card card)
    {
        // The origin is read before the move, so undo can send the card back where it came from.
        GameManager.AddToActions(card, CardManager.GetCardList(card));
        CardManager.SendCardToZone(card, CardManager.deck);
        card.MoveToTransform(play.deck, true);
        UpdateSelectedStatistics();
        Singleton<CardManager>.Instance.DisplayCardLine(CardManager.selected, 0, play.playedCardSlots, false);
    }
    
    /// <summary>
    /// Discards the given card, unless it has been adapted, 
    /// in which case it is sent to the bottom of the deck.
    /// </summary>
    public void Discard(Card card)
    {
        // An adapted card never reaches the discard pile. It goes to the deck and its id is
        // dropped from adaptedIDs.
        if (CardManager.adaptedIDs.Contains(card.id))
        {
            PutCardOnBottomOfDeck(card);
            CardManager.adaptedIDs.Remove(card.id);
            return;
        }
        GameManager.AddToActions(card, CardManager.GetCardList(card));
        CardManager.SendCardToZone(card, CardManager.discardPile);
        // While the viewer is open it lays out the whole pile, so the card is not moved onto the
        // closed pile stack.
        if (discardPileViewer.activeSelf)
        {
            UpdateDiscardPileViewer();
        }
        else
        {
            card.MoveToTransform(play.discardPile, true);
        }
        UpdateSelectedStatistics();
        Singleton<CardManager>.Instance.DisplayCardLine(CardManager.selected, 0, play.playedCardSlots, true, 1);
    }

    /// <summary>
    /// Discards all cards in the hand.
    /// </summary>
    public void DiscardHand()
    {
        // The loop iterates a copy so it stays valid if moving a card changes CardManager.hand.
        List<Card> handCopy = new List<Card>();
        foreach (Card handCard in CardManager.hand)
        {
            handCopy.Add(handCard);
        }
        // All hand cards are recorded as one action, so a single undo returns the whole hand.
        // Adapted cards also record their own action through PutCardOnBottomOfDeck.
        GameManager.AddToActions(handCopy, CardManager.hand);
        foreach (Card card in handCopy)
        {
            if (CardManager.adaptedIDs.Contains(card.id))
            {
                PutCardOnBottomOfDeck(card);
                CardManager.adaptedIDs.Remove(card.id);
            }
            else
            {
                CardManager.SendCardToZone(card, CardManager.discardPile);
                if (!discardPileViewer.activeSelf)
                    card.MoveToTransform(play.discardPile, true);
            }
        }
        if (discardPileViewer.activeSelf)
            UpdateDiscardPileViewer();
    }

    /// <summary>
    /// Returns the given card to the player's hand.
    /// </summary>
    public void ReturnToHand(Card card)
    {
        // The origin is read before the move, so undo returns the card to its previous zone.
        GameManager.AddToActions(card, CardManager.GetCardList(card));
        CardManager.SendCardToZone(card, CardManager.hand);
        card.ToggleShowHide(true);
        UpdateHandCardLine();
    }

    /// <summary>
    /// Updates the statistics.
    /// </summary>
    public void UpdateSelectedStatistics()
    {
        deckValue = 0;
        deckPhysicalValue = 0;
        deckSocialValue = 0;
        deckMentalValue = 0;
        deckMagicalValue = 0;
        // Despite the deck names, these totals cover only the selected cards. Example: cards of
        // value 3 and 2 give 5.
        foreach (Card card in CardManager.selected)
        {
            deckValue += card.value;
            deckPhysicalValue += card.physical;
            deckSocialValue += card.social;
            deckMentalValue += card.mental;
            deckMagicalValue += card.magical;
        }
        // Each total is shown only when it is above zero. Zero or negative hides it.
        if (deckValue > 0)
        {
            selectedValue.SetActive(true);
            selectedValueText.text = deckValue.ToString();
        }
        else
            selectedValue.SetActive(false);
        if (deckPhysicalValue > 0)
        {
            selectedPhysicalValue.SetActive(true);
            selectedPhysicalValueText.text = deckPhysicalValue.ToString();
        }
        else
            selectedPhysicalValue.SetActive(false);
        if (deckSocialValue > 0)
        {
            selectedSocialValue.SetActive(true);
            selectedSocialValueText.text = deckSocialValue.ToString();
        }
        else
            selectedSocialValue.SetActive(false);
        if (deckMentalValue > 0)
        {
            selectedMentalValue.SetActive(true);
            selectedMentalValueText.text = deckMentalValue.ToString();
        }
        else
            selectedMentalValue.SetActive(false);
        if (deckMagicalValue > 0)
        {
            selectedMagicalValue.SetActive(true);
            selectedMagicalValueText.text = deckMagicalValue.ToString();
        }
        else
            selectedMagicalValue.SetActive(false);
    }

    /// <summary>
    /// Shows all the card lines.
    /// </summary>
    public void UpdateAllCardLines()
    {
        UpdateHandCardLine();
        Singleton<CardManager>.Instance.DisplayCardLine(CardManager.selected, 0, play.playedCardSlots, false);

        CardManager.deck.ForEach(deckCard => deckCard.ToggleShowHide(false));
        CardManager.discardPile.ForEach(discarded => discarded.ToggleShowHide(false));

        foreach (Card card in CardManager.retained)
        {
            // A retained card is always moved to its slot but shown only while the retained zone
            // is in the hierarchy.
            if (retained.activeInHierarchy)
                card.ToggleShowHide(true);
            card.MoveToTransform(play.retainedCardSlot);
        }

        if (CardManager.adaptCard != null)
        {
            CardManager.adaptCard.ToggleShowHide(true);
            CardManager.adaptCard.MoveToTransform(play.adaptedCardSlot);
        }
        
        if (discardPileViewer.activeInHierarchy)
        {
            // The returned offset is stored back, so the next scroll starts from the position
            // DisplayCardLine settled on.
            discardOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.discardPile, discardOffset, play.discardPileSlots, false);
        }

        // Updating marked slots.
        if (marked.activeInHierarchy)
            markedOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.marked, markedOffset, play.markedCardSlots, false);

        SetRetainedVisuals();
    }

    /// <summary>
    /// Toggles the heavy view of the discard pile.
    /// </summary>
    public void ToggleDiscardPileViewer()
    {
        ToggleDiscardPileViewer(!discardPileViewer.activeSelf);
    }

    /// <summary>
    /// Toggles the heavy view of the discard pile.
    /// </summary>
    public void ToggleDiscardPileViewer(bool on)
    {
        discardPileViewer.SetActive(on);
        if (on)
        {
            discardOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.discardPile, discardOffset, play.discardPileSlots, true);
        }
        else
        {
            foreach (Card card in CardManager.discardPile)
            {
                // The adapt card is still listed in the discard pile but sits in the adapt slot,
                // so it is left where it is.
                if (card != CardManager.adaptCard)
                    card.MoveToTransform(play.discardPile, true);
            }
        }
        if (Singleton<GameManager>.Instance.classScholar)
        {
            // The open viewer replaces the retained and marked zones. Their cards are hidden with
            // them.
            retained.SetActive(!on);
            foreach (Card card in CardManager.retained)
            {
                card.ToggleShowHide(!on);
            }
        }
        if (Singleton<GameManager>.Instance.classCaptain)
        {
            marked.SetActive(!on);
            if (!on)
                markedOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.marked, markedOffset, play.markedCardSlots, true);
            else
                foreach (Card card in CardManager.marked)
                {
                    card.ToggleShowHide(!on);
                }
        }
    }

    /// <summary>
    /// Scrolls the discard pile viewer left or right.
    /// </summary>
    /// <param name="left">Whether to scroll left or right.</param>
    public void ScrollDiscardPileViewer(bool left)
    {
        if (left)
        {
            discardOffset--;
        }
        else
        {
            discardOffset++;
        }
        // The offset is stepped by one and then replaced by the value DisplayCardLine actually
        // used.
        discardOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.discardPile, discardOffset, play.discardPileSlots, true);
    }

    /// <summary>
    /// Updates the discard pile viewer.
    /// </summary>
    public void UpdateDiscardPileViewer()
    {
        foreach (Card card in CardManager.deck)
        {
            card.ToggleShowHide(false);
        }
        discardOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.discardPile, discardOffset, play.discardPileSlots, false);
    }

    /// <summary>
    /// Shuffle the specified list.
    /// "https://stackoverflow.com/a/7211679"
    /// </summary>
    /// <param name="list">The list to shuffle</param>
    public static void Shuffle<T>(List<T> list)
    {
        System.Random random = new System.Random();
        int n = list.Count;

        // This is a Fisher–Yates shuffle. k is drawn from 0..n-1, and then the element at k is
        // swapped into the last unshuffled position. Example: with 3 items, the first pass swaps
        // into index 2 and the second into index 1. Lists of 0 or 1 items are left untouched.
        while (n > 1)
        {
            int k = random.Next(n);
            n--;
            // Swapping an element with itself changes nothing, so that case is skipped.
            if (n != k)
            {
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }

    /// <summary>
    /// Shuffle the discard pile into the main deck.
    /// </summary>
    public void ShuffleDiscardPileIntoDeck()
    {
        // Unless rules are disabled, a Captain holding two or more marked cards cannot shuffle.
        // When refused, nothing moves and the undo memory is kept.
        if (!Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) &&
            Singleton<GameManager>.Instance.classCaptain && CardManager.marked.Count > 1)
        {
            Singleton<GameManager>.Instance.ShowAlert("You cannot shuffle if you have more than 1 marked card.");
            return;
        }
        // Runs from the end so the loop stays correct if SendCardToZone removes each card from
        // discardPile.
        for (int i = CardManager.discardPile.Count - 1; i >= 0; i--)
        {
            CardManager.SendCardToZone(CardManager.discardPile[i], CardManager.deck);
        }
        Shuffle(CardManager.deck);
        foreach (Card card in CardManager.deck)
        {
            card.MoveToTransform(play.deck);
            card.ToggleShowHide(false);
        }
        // Undo entries refer to positions from before the shuffle, so the history is cleared and
        // undo cannot cross a shuffle.
        GameManager.ClearActionMemory();
    }

    /// <summary>
    /// Displays the hand cards.
    /// </summary>
    public void UpdateHandCardLine()
    {
        Singleton<CardManager>.Instance.DisplayCardLine(CardManager.hand, 0, play.handSlots, false, 1);
    }

    /// <summary>
    /// Selects a card, removing it from the hand.
    /// </summary>
    public void Select(Card card)
    {
        // Refuses once selected holds as many cards as there are selected slots. With 6 slots, the
        // seventh card is refused.
        if (CardManager.selected.Count > selectedSlots.Length - 1)
        {
            Debug.LogWarning("Too many cards selected.");
            return;
        }
        GameManager.AddToActions(card, CardManager.hand);
        CardManager.SendCardToZone(card, CardManager.selected);
        Singleton<CardManager>.Instance.DisplayCardLine(CardManager.selected, 0, play.playedCardSlots, false, 1);
        UpdateSelectedStatistics();
    }

    #endregion

    #region Analyse

    /// <summary>
    /// Toggles the Analyse function.
    /// </summary>
    public void ToggleAnalyse()
    {
        ToggleAnalyse(!analyseIsActive);
    }

    /// <summary>
    /// Toggles the Analyse function.
    /// </summary>
    public void ToggleAnalyse(bool show)
    {
        // Analyse cannot be on with an empty deck. This guarantees deck[0] exists for
        // CopyToAnalyseCard.
        show &= CardManager.deck.Count > 0;
        analyseIsActive = show;
        if (show)
        {
            analyseToggle.color = classAbilityToggleActive;
            analyseCard.gameObject.SetActive(true);
            CopyToAnalyseCard(CardManager.deck[0]);
        }
        else
        {
            analyseToggle.color = classAbilityToggleInactive;
            analyseCard.gameObject.SetActive(false);
        }
        // The change-top-card button is visible only while the analyse preview is on.
        changeTopCardButton.SetActive(show);
    }

    /// <summary>
    /// Changes the topmost card of the deck to the card at the bottom of the deck.
    /// </summary>
    public void ChangeTopCard()
    {
        // Moves the top card to the bottom. Example: a deck of A, B, C becomes B, C, A. A one-card
        // deck is unchanged. The button is only shown while Analyse is on, and that needs a
        // non-empty deck.
        CardManager.deck.Add(CardManager.deck[0]);
        CardManager.deck.RemoveAt(0);
        ToggleAnalyse(false);
    }

    /// <summary>
    /// Copies a real card into the Analyse card.
    /// </summary>
    /// <param name="copyMe">the card to copy.</param>
    private void CopyToAnalyseCard(Card copyMe)
    {
        analyseCard.cardName = copyMe.cardName;
        analyseCard.id = copyMe.id;
        analyseCard.value = copyMe.value;
        analyseCard.physical = copyMe.physical;
        analyseCard.social = copyMe.social;
        analyseCard.mental = copyMe.mental;
        analyseCard.magical = copyMe.magical;
        analyseCard.isBossCard = copyMe.isBossCard;
        analyseCard.cardImage = copyMe.cardImage;
        // A card without art shows the card back sprite, with the stats bar instead.
        if (analyseCard.cardImage == null)
        {
            analyseCard.cardImage = Resources.Load<Sprite>("CardImages/card_back_temp");
            analyseCard.ToggleStatsBar(true);
        }
        else
            analyseCard.ToggleStatsBar(false);
        analyseCard.UpdateDisplay();
    }

    #endregion

    #region Mark

    /// <summary>
    /// Mark a card in the hand by index.
    /// </summary>
    /// <param name="index">The index of the card to mark.</param>
    public void MarkCard(int index)
    {
        // index must be a valid hand index, or the list indexer throws.
        MarkCard(CardManager.hand[index]);
    }

    /// <summary>
    /// Mark a card.
    /// </summary>
    /// <param name="card">The card to mark.</param>
    public void MarkCard(Card card)
    {
        GameManager.AddToActions(card, CardManager.hand);
        CardManager.SendCardToZone(card, CardManager.marked);
        markedOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.marked, -1, play.markedCardSlots, true);
        UpdateHandCardLine();
    }

    /// <summary>
    /// Toggles the Mark function.
    /// </summary>
    /// <param name="on">Whether to turn Mark on.</param>
    public void ToggleMark(bool on)
    {
        if (on == false)
        {
            // Turning Mark off also turns Retain off.
            markIsActive = false;
            markToggle.color = classAbilityToggleInactive;

            retainIsActive = false;
            retainToggle.color = classAbilityToggleInactive;
        }
        else
        {
            // Mark and Retain are exclusive, and turning either on also cancels any adapt in
            // progress.
            markIsActive = true;
            markToggle.color = classAbilityToggleActive;

            retainIsActive = false;
            retainToggle.color = classAbilityToggleInactive;

            ClearAdapt();
            Singleton<CardManager>.Instance.DisplayCardLine(CardManager.marked, 0, play.markedCardSlots, true);
        }
    }

    /// <summary>
    /// Toggles the Mark function.
    /// </summary>
    public void ToggleMark()
    {
        ToggleMark(!markIsActive);
    }

    /// <summary>
    /// Scrolls the marked cards left or right.
    /// </summary>
    /// <param name="left">Whether to scroll left or right.</param>
    public void ScrollMarkedCards(bool left)
    {
        if (left)
            markedOffset--;
        else
            markedOffset++;
        markedOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.marked, markedOffset, play.markedCardSlots, true);
    }

    #endregion

    #region Retain

    /// <summary>
    /// Retain the card at the given hand index.
    /// </summary>
    /// <param name="index">The index of the card to retain.</param>
    public void Retain(int index)
    {
        // index must be a valid hand index, or the list indexer throws.
        Retain(CardManager.hand[index]);
    }

    /// <summary>
    /// Retain the given card.
    /// </summary>
    /// <param name="card">The card to retain.</param>
    public void Retain(Card card)
    {
        // Only one card can be retained. Any card already retained is discarded first, and each
        // discard records its own undo entry.
        while (CardManager.retained.Count > 0)
        {
            Discard(CardManager.retained[0]);
        }
        CardManager.SendCardToZone(card, CardManager.retained);
        card.MoveToTransform(play.retainedCardSlot);
        // The origin is given as hand explicitly because by this point the card has already left
        // the hand.
        GameManager.AddToActions(card, CardManager.hand);
        // Retain is used once per activation and then switches itself off.
        ToggleRetain(false);
        UpdateHandCardLine();
    }

    /// <summary>
    /// Draws the retained card, discarding the selected one.
    /// </summary>
    public void DrawRetainedCard()
    {
        // Needs at least one retained card, because retained[0] throws on an empty list.
        ReturnToHand(CardManager.retained[0]);
        foreach (Card card in CardManager.retained)
        {
            Discard(card);
        }
    }

    /// <summary>
    /// Discarding the retained card.
    /// </summary>
    public void DiscardRetainedCard()
    {
        while (CardManager.retained.Count > 0)
        {
            Discard(CardManager.retained[0]);
        }
    }

    /// <summary>
    /// Sets the Retain visuals.
    /// </summary>
    public void SetRetainedVisuals()
    {
        if (CardManager.retained.Count > 0)
        {
            retainedDiscardButton.gameObject.SetActive(true);
        }
        else
        {
            retainedDiscardButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles the Retain function.
    /// </summary>
    /// <param name="on">Whether to turn Retain on.</param>
    public void ToggleRetain(bool on)
    {
        if (on == false)
        {
            markIsActive = false;
            markToggle.color = classAbilityToggleInactive;

            retainIsActive = false;
            retainToggle.color = classAbilityToggleInactive;
        }
        else
        {
            // Turning Retain on turns Mark off and cancels any adapt in progress.
            markIsActive = false;
            markToggle.color = classAbilityToggleInactive;

            retainIsActive = true;
            retainToggle.color = classAbilityToggleActive;

            ClearAdapt();
        }
    }

    /// <summary>
    /// Toggles the Retain function.
    /// </summary>
    public void ToggleRetain()
    {
        ToggleRetain(!retainIsActive);
    }

    #endregion

    #region Adapt

    /// <summary>
    /// Marks a card to adapt into, moving it to the adapted card zone.
    /// </summary>
    /// <param name="card">The card to put into the adapt slot.</param>
    public void Adapt(Card card)
    {
        if (CardManager.adaptCard == null)
        {
            ToggleMark(false);
            ToggleRetain(false);
            CardManager.adaptCard = card;
            Singleton<CardManager>.Instance.adaptIsActive = true;
            exchangedPile.SetActive(true);
            // The placeholder takes over the card's rect and look, so the card's old spot stays
            // filled while the real card sits in the adapt slot.
            CopyAdaptPlaceholder(card);
            adaptPlaceholder.SetActive(true);
            card.MoveToTransform(play.adaptedCardSlot);
        }
        else
        {
            // Choosing the card that is already being adapted aborts the adapt instead of
            // re-selecting it.
            if (CardManager.adaptCard.id == card.id)
            {
                ClearAdapt();
            }
            else
            {
                ToggleMark(false);
                ToggleRetain(false);
                // When switching targets, the previous adapt card goes back to the placeholder's
                // rect, which holds the position copied from it. The placeholder is then re-copied
                // from the new card.
                CardManager.adaptCard.MoveToTransform(adaptPlaceholderCard.cardRect);
                CardManager.adaptCard = card;
                Singleton<CardManager>.Instance.adaptIsActive = true;
                CopyAdaptPlaceholder(card);
                card.MoveToTransform(play.adaptedCardSlot);
                exchangedPile.SetActive(true);
            }
        }
        UpdateDiscardPileViewer();
        UpdateExchangedStatistics();
    }

    /// <summary>
    /// Clears the Adapt selection.
    /// </summary>
    public void ClearAdapt()
    {
        ClearAdapt(false);
    }

    /// <summary>
    /// Clears the Adapt selection.
    /// </summary>
    /// <param name="dirty">Whether to skip returning the cards to their zones.</param>
    public void ClearAdapt(bool dirty)
    {
        // If there's any exchanged cards at all, all are returned to the hand.
        if (!dirty && Singleton<CardManager>.Instance.adaptIsActive)
        {
            // Runs from the end so the loop stays correct if moving a card removes it from
            // exchanged. This path does not call AddToActions.
            for (int i = CardManager.exchanged.Count - 1; i >= 0; i--)
            {
                CardManager.SendCardToZone(CardManager.exchanged[i], CardManager.hand);
            }
            ClearAdaptPlaceholder();
            exchangedPile.SetActive(false);
            adaptPlaceholder.SetActive(false);
            if (CardManager.adaptCard != null)
            {
                CardManager.adaptCard.MoveToTransform(play.discardPile);
                CardManager.adaptCard.ToggleShowHide(false);
            }
        }
        // These two are always reset, even when adapt was not active or dirty is set.
        CardManager.adaptCard = null;
        Singleton<CardManager>.Instance.adaptIsActive = false;
    }

    /// <summary>
    /// Clears the details of the placeholder Adapt card.
    /// </summary>
    private void ClearAdaptPlaceholder()
    {
        // ActivateCard matches the placeholder by reference, so resetting its id to 0 does not
        // affect clicks on it.
        adaptPlaceholderCard.cardName = "Adapt placeholder";
        adaptPlaceholderCard.id = 0;
        adaptPlaceholderCard.value = 0;
        adaptPlaceholderCard.physical = 0;
        adaptPlaceholderCard.social = 0;
        adaptPlaceholderCard.mental = 0;
        adaptPlaceholderCard.magical = 0;
        adaptPlaceholderCard.isBossCard = false;
        adaptPlaceholderCard.cardImage = null;
        adaptPlaceholderCard.UpdateDisplay();
        adaptPlaceholderCard.ToggleShowHide(false);
    }

    /// <summary>
    /// Copies a real card into the placeholder Adapt card.
    /// </summary>
    /// <param name="copyMe">the card to copy.</param>
    private void CopyAdaptPlaceholder(Card copyMe)
    {
        adaptPlaceholderCard.cardName = copyMe.cardName;
        adaptPlaceholderCard.id = copyMe.id;
        adaptPlaceholderCard.value = copyMe.value;
        adaptPlaceholderCard.physical = copyMe.physical;
        adaptPlaceholderCard.social = copyMe.social;
        adaptPlaceholderCard.mental = copyMe.mental;
        adaptPlaceholderCard.magical = copyMe.magical;
        adaptPlaceholderCard.isBossCard = copyMe.isBossCard;
        adaptPlaceholderCard.cardImage = copyMe.cardImage;
        if (adaptPlaceholderCard.cardImage == null)
        {
            // A card without art shows the card back sprite, with the stats bar instead.
            adaptPlaceholderCard.cardImage = Resources.Load<Sprite>("CardImages/card_back_temp");
            adaptPlaceholderCard.ToggleStatsBar(true);
        }
        else
            adaptPlaceholderCard.ToggleStatsBar(false);
        adaptPlaceholderCard.UpdateDisplay();
        // The rect is copied so the placeholder appears exactly where the real card was.
        adaptPlaceholderCard.cardRect.anchorMin = copyMe.cardRect.anchorMin;
        adaptPlaceholderCard.cardRect.anchorMax = copyMe.cardRect.anchorMax;
        adaptPlaceholderCard.cardRect.anchoredPosition = copyMe.cardRect.anchoredPosition;
        adaptPlaceholderCard.cardRect.sizeDelta = copyMe.cardRect.sizeDelta;
        adaptPlaceholderCard.cardRect.position = copyMe.cardRect.position;
        adaptPlaceholderCard.cardRect.localScale = copyMe.cardRect.localScale;
        adaptPlaceholderCard.ToggleShowHide(copyMe.isVisible);
    }

    /// <summary>
    /// Marks card to exchange, moving it to the exchanged zone.
    /// </summary>
    /// <param name="card">The card to exchange.</param>
    public void Exchange(Card card)
    {
        // Allows at most six exchanged cards, the default size of exchangedSlots.
        if (CardManager.exchanged.Count > 5)
        {
            Debug.LogWarning("Too many cards selected.");
            return;
        }
        GameManager.AddToActions(card, CardManager.hand);
        CardManager.SendCardToZone(card, CardManager.exchanged);
        Singleton<CardManager>.Instance.DisplayCardLine(CardManager.exchanged, 0, play.exchangedCardSlots, false);
        UpdateExchangedStatistics();
    }

    /// <summary>
    /// Exchanges the given cards for the selected card and updates the discard pile.
    /// </summary>
    public void AcceptExchange()
    {
        // Only exchange if the value of the exchanged cards is higher than the adapted card.
        if (!Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules))
        {
            int exchangedValue = 0;
            foreach (Card card in CardManager.exchanged)
            {
                exchangedValue += card.value;
            }
            // The exchanged total must be strictly greater than the adapted card's value. Example:
            // an adapted card of value 4 needs at least 5, which is the "/5" shown by
            // UpdateExchangedStatistics. When rules are enforced, adaptCard must not be null here.
            if (exchangedValue <= CardManager.adaptCard.value)
            {
                Singleton<GameManager>.Instance.ShowAlert("The value of the exchanged cards must be higher than the adapted card.");
                return;
            }
        }

        // Swap out the cards from the discard pile.
        ReturnToHand(CardManager.adaptCard);
        CardManager.adaptedIDs.Add(CardManager.adaptCard.id);
        CardManager.adaptCard = null;
        // Runs from the end so the loop stays correct if moving a card removes it from exchanged.
        // An exchanged card that was itself adapted earlier goes to the deck and loses its adapted
        // status instead of being discarded.
        for (int i = CardManager.exchanged.Count - 1; i >= 0; i--)
        {
            if (CardManager.adaptedIDs.Contains(CardManager.exchanged[i].id))
            {
                CardManager.adaptedIDs.Remove(CardManager.exchanged[i].id);
                PutCardOnBottomOfDeck(CardManager.exchanged[i]);
            }
            else
            {
                CardManager.SendCardToZone(CardManager.exchanged[i], CardManager.discardPile);
            }
        }

        Singleton<CardManager>.Instance.adaptIsActive = false;
        exchangedPile.SetActive(false);
        adaptPlaceholder.SetActive(false);
        if (discardPileViewer.activeSelf)
            UpdateDiscardPileViewer();
        UpdateHandCardLine();
    }

    /// <summary>
    /// Updates the value of the exchanged cards vs the value of the card to be adapted.
    /// </summary>
    public void UpdateExchangedStatistics()
    {
        int exchangedValue = 0;
        foreach (Card card in CardManager.exchanged)
        {
            exchangedValue += card.value;
        }
        // Shows the exchanged total against the minimum needed. Example: exchanged 7 against a
        // value-4 card reads "7/5". With no adapt card it reads "total/0".
        exchangedValueText.text = exchangedValue + "/" + 
            (CardManager.adaptCard == null ? "0" : (CardManager.adaptCard.value + 1).ToString());
    }

    #endregion

    #region Navigation
    /// <summary>
    /// Go to the given scene.
    /// </summary>
    public void GoToScene(ScenesManager.SceneTypes sceneType)
    {
        // Exit runs before loading, so the loading screen shows and adapt state is dropped.
        Exit();
        Singleton<ScenesManager>.Instance.LoadScene(sceneType);
    }

    /// <summary>
    /// Go to the menu.
    /// </summary>
    public void ReturnToMenu()
    {
        GoToScene(ScenesManager.SceneTypes.Menu);
    }

    /// <summary>
    /// Go to the deckbuilder.
    /// </summary>
    public void ReturnToDeckbuilder()
    {
        GoToScene(ScenesManager.SceneTypes.Deckbuilder);
    }

    /// <summary>
    /// Go to the talent picker.
    /// </summary>
    public void ReturnToTalentPicker()
    {
        GoToScene(ScenesManager.SceneTypes.Talentpicker);
    }

    #endregion
}
