/*
 * Runs the deck-building screen as a game state: it moves cards between the shared CardManager
 * pool and deck, lays them out in scrolling slot rows, filters the pool by bit masks, totals deck
 * statistics and can fill a deck automatically. Start hands this component to
 * GameManager.ChangeState, and Enter, DoUpdate and Exit are its state hooks. Each redraw stores
 * back the offset that CardManager.DisplayCardLine returns, so a later redraw resumes from that
 * position. Auto-fill sets the four ratio fields and avrgCardVal before it sorts with
 * CompareCardToRatio, which reads them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using SimpleFileBrowser;

[RequireComponent(typeof(DeckbuilderPositioner))]
public class DeckBuilder : MonoBehaviour, IState
{
    [Header ("References")]
    public Canvas deckbuilderCanvas;
    public CanvasScaler scaler;
    public GameObject deckBuilderInstructions;
    /// <summary>
    /// Layout holder on this same object, fetched in Start; PositionObjects copies template rects
    /// onto its members.
    /// </summary>
    DeckbuilderPositioner deckbuilder;
    public Text characterNameText;
    public InputField avatarNameField;
    public Image cardArtDisplay;
    public RectTransform[] poolSlots;
    /// <summary>
    /// Offset last returned by DisplayCardLine for the filtered pool row; UpdateAllCardLines
    /// redraws from it.
    /// </summary>
    int filteredPoolOffset;
    public RectTransform[] deckSlots;
    /// <summary>
    /// Offset last returned by DisplayCardLine for the deck row, reused in the same way.
    /// </summary>
    int deckOffset;

    [Header ("Class Toggles")]
    public Toggle[] classToggles;
    public GameObject visibleClassToggles;
    public GameObject hiddenClassToggles;
    public GameObject classTogglesToggle;
    public bool classTogglesVisible;

    [Header ("Deck Statistics")]
    public Text deckCountText;
    public Text bossCardText;
    public Color deckCountBad;
    public Color deckCountGood;
    public Text deckValueText;
    /// <summary>
    /// Totals below are rebuilt by UpdateStatistics and read by GoToPlay and
    /// RequestRecommendedDeck, so those checks see the values from its most recent run.
    /// </summary>
    [HideInInspector]
    public int deckValue;
    [HideInInspector]
    public int bossCardCount;
    public Text deckPhysicalValueText;
    [HideInInspector]
    public int deckPhysicalValue;
    public Text deckSocialValueText;
    [HideInInspector]
    public int deckSocialValue;
    public Text deckMentalValueText;
    [HideInInspector]
    public int deckMentalValue;
    public Text deckMagicalValueText;
    [HideInInspector]
    public int deckMagicalValue;
    public Text generateDeckText;
    /// <summary>
    /// Target amount of each attribute per card, set by AutofillRecommendedDeck and read by
    /// CompareCardToRatio while sorting.
    /// </summary>
    float physRatio;
    float socRatio;
    float menRatio;
    float magRatio;
    /// <summary>
    /// Deck value still available per card to be filled, for example (40 - 14) / 13 = 2.0.
    /// </summary>
    float avrgCardVal;
    public int minimumDeckCount = 20;
    /// <summary>
    /// Multiplier on each aptitude when weighting categories: an aptitude of 2 with weight 5 gives
    /// 2 * 5 + 10 = 20.
    /// </summary>
    public int aptitudeWeight = 5;

    [Header ("Filters")]
    public Color filterOn;
    public Color filterOff;
    public Color filterNeutral;
    /// <summary>
    /// Bit masks of card statistics: FilterPool keeps a card only if it shares a bit with a nonzero
    /// positiveFilter and shares none with negativeFilter. Both are static, so the static
    /// FilterPool can read them.
    /// </summary>
    public static Card.CardStatistic positiveFilter;
    public static Card.CardStatistic negativeFilter;
    public Image filter0Button;
    public Image filter1Button;
    public Image filter2Button;
    public Image filter3Button;
    public Image filter4Button;
    public Image filter5Button;
    public Image filter6Button;
    public Image filterPButton;
    public Image filterSButton;
    public Image filterMeButton;
    public Image filterMaButton;
    public Image filterBButton;

    void Start ()
    {
        // Must be fetched before ChangeState, because the state change may lead to
        // PositionObjects, which stops early when this is null.
        deckbuilder = GetComponent<DeckbuilderPositioner>();
        GameManager.ChangeState(this);
    }

    public void Enter ()
    {
        deckbuilderCanvas.worldCamera = Camera.main;
        deckbuilderCanvas.planeDistance = 9.5f;

        // The card manager draws highlighted cards into this screen's image, so it has to be set
        // before any card is shown.
        Singleton<CardManager>.Instance.cardArtDisplay = cardArtDisplay;
        CardManager.ReturnCardsToDeck(true);

        // Every pool card is shown and turned before the rows are drawn; Exit undoes both.
        foreach (Card card in CardManager.pool)
        {
            card.ToggleShowHide(true);
            card.Turn(true);
        }

        DisplayDeckWithOffset(0);
        DisplayFilteredPoolWithOffset(0);

        // Array index to class mapping: 0 captain, 1 detective, 2 scholar, 3 tactician, 4
        // adventurer, 5 athlete, 6 diplomat. The toggles in the inspector must follow this order.
        classToggles[0].isOn = Singleton<GameManager>.Instance.classCaptain;
        classToggles[1].isOn = Singleton<GameManager>.Instance.classDetective;
        classToggles[2].isOn = Singleton<GameManager>.Instance.classScholar;
        classToggles[3].isOn = Singleton<GameManager>.Instance.classTactician;
        classToggles[4].isOn = Singleton<GameManager>.Instance.classAdventurer;
        classToggles[5].isOn = Singleton<GameManager>.Instance.classAthlete;
        classToggles[6].isOn = Singleton<GameManager>.Instance.classDiplomat;
        ToggleClassToggles(false);

        // Every filter button starts in the neutral colour.
        filter0Button.color = filterNeutral;
        filter1Button.color = filterNeutral;
        filter2Button.color = filterNeutral;
        filter3Button.color = filterNeutral;
        filter4Button.color = filterNeutral;
        filter5Button.color = filterNeutral;
        filter6Button.color = filterNeutral;
        filterMeButton.color = filterNeutral;
        filterPButton.color = filterNeutral;
        filterSButton.color = filterNeutral;
        filterMaButton.color = filterNeutral;
        filterBButton.color = filterNeutral;

        avatarNameField.text = Singleton<GameManager>.Instance.avatarName;

        Singleton<GameManager>.Instance.ToggleInstructions(deckBuilderInstructions, false);

        generateDeckText.text = "Generate deck";
    }

    /// <summary>
    /// Applies a layout template to this screen. It stops with a warning if either positioner is
    /// missing, then copies each rect's values onto this screen's own rects.
    /// </summary>
    public void PositionObjects (CanvasPositioner positions)
    {
        if (deckbuilder == null)
        {
            Debug.LogWarning ("the menuPositioner object of the Menu was null.");
            return;
        }
        if (positions.deckbuilder == null)
        {
            Debug.LogWarning ("the menuPositioner object of the CanvasPositioner was null.");
            return;
        }

        // Copying the scaler settings first makes the copied anchored positions and sizes mean the
        // same thing on both canvases.
        scaler.matchWidthOrHeight = positions.scaler.matchWidthOrHeight;
        scaler.referenceResolution = positions.scaler.referenceResolution;

        CopyRectValues (positions.deckbuilder.menuButton, deckbuilder.menuButton);
        CopyRectValues (positions.deckbuilder.playButton, deckbuilder.playButton);
        CopyRectValues (positions.deckbuilder.talentsButton, deckbuilder.talentsButton);
        CopyRectValues (positions.deckbuilder.instructionsButton, deckbuilder.instructionsButton);
        CopyRectValues (positions.deckbuilder.instructionsPopup, deckbuilder.instructionsPopup);
    
        CopyRectValues (positions.deckbuilder.highlightedCard, deckbuilder.highlightedCard);
        CopyRectValues (positions.deckbuilder.avatarNameField, deckbuilder.avatarNameField);
        CopyRectValues (positions.deckbuilder.importButton, deckbuilder.importButton);
        CopyRectValues (positions.deckbuilder.exportButton, deckbuilder.exportButton);
        CopyRectValues (positions.deckbuilder.generateDeckButton, deckbuilder.generateDeckButton);

        CopyRectValues (positions.deckbuilder.classTogglesHidden, deckbuilder.classTogglesHidden);
        CopyRectValues (positions.deckbuilder.classTogglesVisible, deckbuilder.classTogglesVisible);
        CopyRectValues (positions.deckbuilder.classTogglesToggle, deckbuilder.classTogglesToggle);

        CopyRectValues (positions.deckbuilder.cardPoolTitle, deckbuilder.cardPoolTitle);
        CopyRectValues (positions.deckbuilder.scrollPoolLeft, deckbuilder.scrollPoolLeft);
        CopyRectValues (positions.deckbuilder.scrollPoolRight, deckbuilder.scrollPoolRight);
        // The slot arrays are replaced by the template's arrays themselves, not copied rect by
        // rect, so cards are placed into the template's slot rects from now on.
        poolSlots = positions.deckbuilder.cardPoolSlots;

        // Loops run over this screen's array lengths, so the template needs at least as many
        // filter toggles.
        for (int i = 0; i < deckbuilder.filterTogglesNumeric.Length; i++)
        {
            CopyRectValues (positions.deckbuilder.filterTogglesNumeric[i], deckbuilder.filterTogglesNumeric[i]);
        }

        for (int i = 0; i < deckbuilder.filterTogglesCategory.Length; i++)
        {
            CopyRectValues (positions.deckbuilder.filterTogglesCategory[i], deckbuilder.filterTogglesCategory[i]);
        }

        CopyRectValues (positions.deckbuilder.deckTitle, deckbuilder.deckTitle);
        CopyRectValues (positions.deckbuilder.scrollDeckLeft, deckbuilder.scrollDeckLeft);
        CopyRectValues (positions.deckbuilder.scrollDeckRight, deckbuilder.scrollDeckRight);
        deckSlots = positions.deckbuilder.deckSlots;

        CopyRectValues (positions.deckbuilder.deckCount, deckbuilder.deckCount);
        CopyRectValues (positions.deckbuilder.deckBossCount, deckbuilder.deckBossCount);
        CopyRectValues (positions.deckbuilder.deckValue, deckbuilder.deckValue);
        CopyRectValues (positions.deckbuilder.deckValueMental, deckbuilder.deckValueMental);
        CopyRectValues (positions.deckbuilder.deckValuePhysical, deckbuilder.deckValuePhysical);
        CopyRectValues (positions.deckbuilder.deckValueSocial, deckbuilder.deckValueSocial);
        CopyRectValues (positions.deckbuilder.deckValueMagical, deckbuilder.deckValueMagical);

        // Re-sorts both lists and lays the cards into the new slot rects at the stored offsets.
        UpdateAllCardLines ();
    }

    /// <summary>
    /// Copies one rect's layout. A null on either side is logged and skipped, so one missing rect
    /// does not stop the rest of PositionObjects.
    /// </summary>
    void CopyRectValues (RectTransform source, RectTransform destination)
    {
        if (source == null)
        {
            Debug.Log ("[CopyRectValues] Could not find the source transform.");
            return;
        }
        if (destination == null)
        {
            Debug.Log ("[CopyRectValues] Could not find the destination transform.");
            return;
        }

        // Anchors are copied first because anchoredPosition and sizeDelta are measured relative to
        // them.
        destination.anchorMin = source.anchorMin;
        destination.anchorMax = source.anchorMax;
        destination.anchoredPosition = source.anchoredPosition;
        destination.sizeDelta = source.sizeDelta;
        // World position is set after anchoredPosition, so where the two disagree the source's
        // world position decides.
        destination.position = source.position;
        destination.localScale = source.localScale;
    }

    //Function that calls when the object goes from this state to another.
    public void Exit ()
    {
        // The loading screen goes up before the cards are hidden and the save is written.
        Singleton<GameManager>.Instance.ToggleLoadingScreen(true);
        foreach (Card card in CardManager.pool)
        {
            card.ToggleShowHide(false);
            card.Turn(false);
        }

        // Saving here means every scene change made through GoToScene writes the current deck
        // first.
        SaveController.Save ();
    }

    public void DoUpdate ()
    {
        // Deck totals and labels are recomputed on every state update, not only when a card moves.
        UpdateStatistics ();
    }

    /// <summary>
    /// Moves a clicked card to the other zone and scrolls the target row so the card sits near its
    /// middle. For example, with 8 slots a card sorted to index 10 gives offset 10 - 4 = 6. Cards
    /// in any other state go back to the pool without sounds.
    /// </summary>
    public void ActivateCard (Card card)
    {
        switch (card.cardState)
        {
            case Card.CardState.Pool:
            CardManager.SendCardToZone (card, CardManager.deck);
            card.ToggleShowHide(true);
            // The list is sorted before IndexOf so the offset matches the card's final position.
            CardManager.SortCards (CardManager.deck);
            DisplayDeckWithOffset (CardManager.deck.IndexOf (card) - Mathf.RoundToInt (deckSlots.Length * 0.5f));
            Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
            Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
            break;

            case Card.CardState.Deck:
            CardManager.SendCardToZone (card, CardManager.pool);
            card.ToggleShowHide(true);
            CardManager.SortCards (CardManager.pool);
            // The index is taken from filteredPool, which DisplayFilteredPoolWithOffset rebuilds
            // before drawing. A card hidden by the current filters is not found and gives -1
            // before the centring shift.
            DisplayFilteredPoolWithOffset (CardManager.filteredPool.IndexOf (card) - Mathf.RoundToInt (poolSlots.Length * 0.5f));
            Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardPress);
            Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.CardMoveSingle);
            break;

            default:
            CardManager.SendCardToZone (card, CardManager.pool);
            card.ToggleShowHide(true);
            CardManager.SortCards (CardManager.pool);
            DisplayFilteredPoolWithOffset (CardManager.filteredPool.IndexOf (card) - Mathf.RoundToInt (poolSlots.Length * 0.5f));
            break;
        }
    }

    /// <summary>
    /// Gives the action label that matches what ActivateCard would do. The default branch covers
    /// every other state, so the initial "No action" is never returned.
    /// </summary>
    public string ActionDisplayCard (Card card)
    {
        string action = "No action";

        switch (card.cardState)
        {
            case Card.CardState.Pool:
            action = "Add to deck";
            break;

            case Card.CardState.Deck:
            action = "Remove from deck";
            break;

            default:
            action = "Remove from deck";
            break;
        }

        return action;
    }

    public void ExportCurrentSave ()
    {
        Singleton<GameManager>.Instance.ExportCurrentSave ();
    }

    public void ImportSave ()
    {
        Singleton<GameManager>.Instance.ImportSave ();
    }

    public void ChangeAvatarName (Text newName)
    {
        Singleton<GameManager>.Instance.avatarName = newName.text;
    }

    /// <summary>
    /// Takes an int and casts it directly to DefaultSounds.
    /// </summary>
    [EnumAction(typeof(GameManager.DefaultSounds))]
    public void PlayDefaultSound (int sound)
    {
        Singleton<GameManager>.Instance.PlayDefaultSound((GameManager.DefaultSounds)sound);
    }

    /// <summary>
    /// Exit runs before the load, so the cards are hidden and the save is written before the scene
    /// changes.
    /// </summary>
    public void GoToScene (ScenesManager.SceneTypes sceneType)
    {
        Exit ();
        Singleton<ScenesManager>.Instance.LoadScene(sceneType);
    }

    public void GoToMenu ()
    {
        GoToScene (ScenesManager.SceneTypes.Menu);
    }

     public void GoToTalents ()
    {
        GoToScene (ScenesManager.SceneTypes.Talentpicker);
    }

    /// <summary>
    /// An empty deck is always refused, even when DontEnforceRules is set. That flag skips only the
    /// checks after it.
    /// </summary>
    public void GoToPlay ()
    {
        if (CardManager.deck.Count == 0)
        {
            Singleton<GameManager>.Instance.ShowAlert("You cannot enter play mode without cards in your deck.");
            return;
        }

        if (Singleton<GameManager>.Instance.gameSettings.HasFlag (GameManager.Settings.DontEnforceRules))
        {
            GoToScene(ScenesManager.SceneTypes.Play);
            return;
        }

        // All three rules are checked before deciding, so every broken rule shows its own alert.
        // The limits are compared with deckValue and bossCardCount as of the last
        // UpdateStatistics.
        bool isPlayable = true;
        if (CardManager.deck.Count < minimumDeckCount)
        {
            Singleton<GameManager>.Instance.ShowAlert("You have less than 20 cards.");
            isPlayable = false;
        }
        if (Singleton<GameManager>.Instance.maxCardValue < deckValue)
        {
            Singleton<GameManager>.Instance.ShowAlert("The deckvalue exceeds your limit.");
            isPlayable = false;
        }
        if (Singleton<GameManager>.Instance.bosscardsAllowed < bossCardCount)
        {
            Singleton<GameManager>.Instance.ShowAlert("You have too many boss cards.");
            isPlayable = false;
        }

        if (isPlayable)
        {
            GoToScene(ScenesManager.SceneTypes.Play);
        }
    }

    public void UpdateAllCardLines ()
    {
        // Sorting happens before drawing so each row reflects the current order at its stored
        // offset.
        CardManager.SortCards (CardManager.deck);
        CardManager.SortCards (CardManager.pool);

        DisplayDeckWithOffset (deckOffset);
        DisplayFilteredPoolWithOffset (filteredPoolOffset);
    }

    public void ToggleDeckBuilderInstructions ()
    {
        Singleton<GameManager>.Instance.ToggleInstructions (deckBuilderInstructions, !deckBuilderInstructions.activeSelf);
    }

    public void AddToDeck (Card card)
    {
        CardManager.SendCardToZone (card, CardManager.deck);
    }

    public static void MoveToPool (Card card)
    {
        CardManager.SendCardToZone (card, CardManager.pool);
    }

    public void UpdateStatistics ()
    {
        // The count turns to the bad colour while below minimumDeckCount. The button label
        // switches to autofill for a partly built deck, which matches the branch
        // RequestRecommendedDeck takes.
        deckCountText.text = CardManager.deck.Count + "/20";
        if (CardManager.deck.Count < minimumDeckCount)
        {
            deckCountText.color = deckCountBad;
        }
        else
        {
            deckCountText.color = deckCountGood;
        }
        generateDeckText.text = (CardManager.deck.Count > 0 && CardManager.deck.Count < minimumDeckCount) ? "Autofill deck" : "Generate deck";

        // Totals restart at zero each call and are summed again over the whole deck.
        deckValue = 0;
        deckPhysicalValue = 0;
        deckSocialValue = 0;
        deckMentalValue = 0;
        deckMagicalValue = 0;
        bossCardCount = 0;
        foreach(Card card in CardManager.deck)
        {
            deckValue += card.value;
            deckPhysicalValue += card.physical;
            deckSocialValue += card.social;
            deckMentalValue += card.mental;
            deckMagicalValue += card.magical;
            if (card.isBossCard)
            {
                bossCardCount++;
            }
        }
        deckPhysicalValueText.text = deckPhysicalValue.ToString();
        deckSocialValueText.text = deckSocialValue.ToString();
        deckMentalValueText.text = deckMentalValue.ToString();
        deckMagicalValueText.text = deckMagicalValue.ToString();
        deckValueText.text = deckValue.ToString() + "/" + Singleton<GameManager>.Instance.maxCardValue;
        // Being exactly at the limit counts as good; only going over uses the bad colour.
        if (Singleton<GameManager>.Instance.maxCardValue < deckValue)
        {
            deckValueText.color = deckCountBad;
        }
        else
        {
            deckValueText.color = deckCountGood;
        }

        bossCardText.text = bossCardCount.ToString() + "/" + Singleton<GameManager>.Instance.bosscardsAllowed;
        if (Singleton<GameManager>.Instance.bosscardsAllowed < bossCardCount)
        {
            bossCardText.color = deckCountBad;
        }
        else
        {
            bossCardText.color = deckCountGood;
        }
    }

    /// <summary>
    /// Moves the pool row by one step, rebuilds the filtered list so it matches the current
    /// filters, then keeps the offset DisplayCardLine returns.
    /// </summary>
    public void ScrollPool (bool left)
    {
        if (left)
        {
            filteredPoolOffset--;
        }
        else
        {
            filteredPoolOffset++;
        }

        FilterPool ();

        filteredPoolOffset = Singleton<CardManager>.Instance.DisplayCardLine (CardManager.filteredPool, filteredPoolOffset, poolSlots, true);
    }
    public void ScrollDeck (bool left)
    {
        if (left)
        {
            deckOffset--;
        }
        else
        {
            deckOffset++;
        }

        deckOffset = Singleton<CardManager>.Instance.DisplayCardLine(CardManager.deck, deckOffset, deckSlots, true);
    }

    /// <summary>
    /// Always re-filters before drawing, so filteredPool and the shown cards agree with the current
    /// masks.
    /// </summary>
    public void DisplayFilteredPoolWithOffset (int offset)
    {
        FilterPool ();
        filteredPoolOffset = Singleton<CardManager>.Instance.DisplayCardLine (CardManager.filteredPool, offset, poolSlots, true);
    }

    public void DisplayDeckWithOffset (int offset)
    {
        deckOffset = Singleton<CardManager>.Instance.DisplayCardLine (CardManager.deck, offset, deckSlots, true);
    }

    /// <summary>
    /// For a partly built deck, when rules are enforced, it first estimates whether filling is
    /// possible and then asks to add cards. For an empty or already full deck it asks to regenerate
    /// everything.
    /// </summary>
    public void RequestRecommendedDeck ()
    {
        if (CardManager.deck.Count > 0 && CardManager.deck.Count < minimumDeckCount)
        {
            if ((Singleton<GameManager>.Instance.gameSettings.HasFlag (GameManager.Settings.DontEnforceRules)) == false)
            {
                if (deckValue > Singleton<GameManager>.Instance.maxCardValue)
                {
                    Singleton<GameManager>.Instance.ShowAlert ("Your deck value already exceeds your maximum.");
                    return;
                }

                // minVal begins at 3 and drops by one for each non-boss zero-value card already in
                // the deck, never going below 0.
                int minVal = 3;
                int deckVal = 0;
                int numberOfBossCards = 0;

                foreach (Card card in CardManager.deck)
                {
                    if ((card.isBossCard == false) && (card.value == 0))
                    {
                        minVal -= 1;
                    }

                    if (card.isBossCard)
                    {
                        numberOfBossCards++;
                    }

                    deckVal += card.value;
                }

                if (minVal < 0)
                {
                    minVal = 0;
                }

                // Adds one point for every open slot left after setting aside minVal slots and the
                // unused boss slots. Example: 5 cards worth 8, no zero-value cards, 2 bosses
                // allowed and none held give 8 + (20 - (5 + 3 + 2)) = 18.
                deckVal += (minimumDeckCount - (CardManager.deck.Count + minVal + (Singleton<GameManager>.Instance.bosscardsAllowed - numberOfBossCards)));

                if (deckVal > Singleton<GameManager>.Instance.maxCardValue)
                {
                    Singleton<GameManager>.Instance.ShowAlert ("Based on the cards already in your deck, it is not possible to auto-fill without exceeding your Maximum Deck Value.");
                    return;
                }
            }

            Singleton<GameManager>.Instance.ShowConfirmation ("Would you like to fill out your deck with recommended cards?", AutofillRecommendedDeck, "Fill deck", "Keep current deck");

            return;
        }

        Singleton<GameManager>.Instance.ShowConfirmation ("Would you like to generate a recommended deck?\nWarning: This will overwrite your current deck!", GenerateRecommendedDeck, "Generate deck", "Keep current deck");
    }

    /// <summary>
    /// Clears the deck back to the pool first, so the autofill starts with nothing protected.
    /// </summary>
    public void GenerateRecommendedDeck ()
    {
        CardManager.SendAllCardsToPool ();
        AutofillRecommendedDeck ();
    }

    /// <summary>
    /// Fills the deck toward minimumDeckCount. Cards already in the deck are protected from swaps.
    /// Boss cards fill the free boss slots, normal cards ranked by CompareCardToRatio fill the
    /// rest, and then unprotected cards are swapped to move the total deck value toward
    /// maxCardValue.
    /// </summary>
    public void AutofillRecommendedDeck ()
    {
        int currDVal = 0;
        int currBossCount = 0;
        List<Card> protectedCards = new List<Card> ();
        foreach (Card card in CardManager.deck)
        {
            currDVal += card.value;
            if (card.isBossCard)
            {
                currBossCount++;
            }
            protectedCards.Add (card);
        }

        bool isMaxed = false;
        // Slots left for normal cards once unused boss slots are reserved. Example: 20 - (2 - 0) -
        // 5 = 13.
        int cardsWeNeed = this.minimumDeckCount - (Singleton<GameManager>.Instance.bosscardsAllowed - currBossCount) - CardManager.deck.Count;
        // With no normal slots left, the divisor is forced to 1 and the normal-card fill and value
        // balancing are skipped; only boss cards can still be added.
        if (cardsWeNeed <= 0)
        {
            isMaxed = true;
            cardsWeNeed = 1;
        }

        avrgCardVal = (float)(Singleton<GameManager>.Instance.maxCardValue - currDVal) / cardsWeNeed;

        int categoryCount = 0;
        int physCount = 0;
        int socCount = 0;
        int menCount = 0;
        int magCount = 0;
        physRatio = 0.0f;
        socRatio = 0.0f;
        menRatio = 0.0f;
        magRatio = 0.0f;
        // Each category starts at aptitude * aptitudeWeight + 10 and gains one for each talent of
        // that type.
        physCount = Singleton<GameManager>.Instance.aptitudePhysical * aptitudeWeight + 10;
        socCount = Singleton<GameManager>.Instance.aptitudeSocial * aptitudeWeight + 10;
        menCount = Singleton<GameManager>.Instance.aptitudeMental * aptitudeWeight + 10;
        magCount = Singleton<GameManager>.Instance.aptitudeMagical * aptitudeWeight + 10;
        bool magical = false;
        foreach (Talent talent in Singleton<GameManager>.Instance.avatarTalents)
        {
            if (talent.type.HasFlag (Talent.TalentType.Physical))
            {
                physCount++;
            }
            if (talent.type.HasFlag (Talent.TalentType.Social))
            {
                socCount++;
            }
            if (talent.type.HasFlag (Talent.TalentType.Mental))
            {
                menCount++;
            }
            if (talent.type.HasFlag (Talent.TalentType.Magic))
            {
                magCount++;
                magical = true;
            }
        }
        // Without any magic talent, magical weight is dropped entirely, so magRatio becomes 0 and
        // the extra magic term in CompareCardToRatio applies.
        if (magical == false)
        {
            magCount = 0;
        }
        categoryCount = physCount + socCount + menCount + magCount;
        if (categoryCount > 0)
        {
            float oneOfCategoryCount = 1.0f / (float)categoryCount;
            // Each ratio is that category's share of the weight times the per-card budget.
            // Example: weights 20, 15, 10, 0 with avrgCardVal 2.0 give physRatio 20 / 45 * 2 ≈
            // 0.89.
            physRatio = ((float)physCount) * oneOfCategoryCount * avrgCardVal;
            socRatio = ((float)socCount) * oneOfCategoryCount * avrgCardVal;
            menRatio = ((float)menCount) * oneOfCategoryCount * avrgCardVal;
            magRatio = ((float)magCount) * oneOfCategoryCount * avrgCardVal;

            Debug.Log ("Ratio's:\naverage dv: " + avrgCardVal + "\nphysical: " + physRatio + "\nsocial: " + socRatio + "\nmental: " + menRatio + "\nmagical: " + magRatio);
        }
        else
        {
            physRatio = 1.0f * avrgCardVal * 1.0f;
            socRatio = 1.0f * avrgCardVal * 1.0f;
            menRatio = 1.0f * avrgCardVal * 1.0f;
            magRatio = 0.0f;
        }

        List<Card> bosscards = CardManager.pool.FindAll (c => c.isBossCard);
        // Shuffling before the sort puts cards that compare equal in random order, so repeated
        // runs can differ.
        Play.Shuffle (bosscards);
        bosscards.Sort (CompareCardToRatio);
        // Adds boss cards in ranked order until the free boss slots are used or the deck reaches
        // the minimum size.
        for (int i = 0; i < (Singleton<GameManager>.Instance.bosscardsAllowed - currBossCount) && CardManager.deck.Count < minimumDeckCount; i++)
        {
            CardManager.SendCardToZone (bosscards [i], CardManager.deck);
        }

        if (isMaxed == false)
        {
            // Only non-boss cards with a value above zero are candidates; the cards left over stay
            // in this list as swap candidates.
            List<Card> normalCards = CardManager.pool.FindAll (c => (c.isBossCard == false) && (c.value > 0));
            Play.Shuffle (normalCards);
            normalCards.Sort (CompareCardToRatio);
            // Takes the best-ranked card each time and removes it, so index 0 is always the next
            // best. currDVal keeps the running deck value.
            for (int i = 0; i < cardsWeNeed; i++)
            {
                currDVal += normalCards [0].value;
                CardManager.SendCardToZone (normalCards [0], CardManager.deck);
                normalCards.RemoveAt (0);
            }

            // Swap passes are capped by this counter. The under-limit branch stops once it drops
            // below 0; the over-limit branch continues until it drops below -20.
            int infLoopPrevention = 100;
            int lastRandomDeleteIndex = 0;
            while (currDVal != Singleton<GameManager>.Instance.maxCardValue)
            {
                if (currDVal < Singleton<GameManager>.Instance.maxCardValue)
                {
                    if (infLoopPrevention < 0)
                    {
                        break;
                    }
                    // Finds the lowest-value non-boss card that is not protected. The index starts
                    // at 0, which may be protected or a boss card, and the second test replaces
                    // such a start with any eligible card.
                    int randomDeleteIndex = 0;
                    for (int j = 0; j < CardManager.deck.Count; j++)
                    {
                        if (protectedCards.Contains (CardManager.deck [j]) == false)
                        {
                            if ((CardManager.deck [j].value < CardManager.deck [randomDeleteIndex].value) && (CardManager.deck [j].isBossCard == false))
                            {
                                randomDeleteIndex = j;
                            }
                            if ((CardManager.deck [randomDeleteIndex].isBossCard || protectedCards.Contains (CardManager.deck [randomDeleteIndex])) && (CardManager.deck [j].isBossCard == false))
                            {
                                randomDeleteIndex = j;
                            }
                        }
                    }

                    // Stops when the same card is picked twice in a row and its value is already 6
                    // or more.
                    if ((lastRandomDeleteIndex == randomDeleteIndex) && (CardManager.deck [randomDeleteIndex].value >= 6))
                    {
                        break;
                    }
                    lastRandomDeleteIndex = randomDeleteIndex;

                    // Swaps in the first remaining candidate, in ranked order, that is worth more.
                    // The removed card takes the candidate's place in the list so it can come back
                    // later. Example: replacing a 1 with a 3 raises currDVal by 2. If no candidate
                    // is worth more, nothing changes this pass.
                    for (int j = 0; j < normalCards.Count; j++)
                    {
                        if (normalCards [j].value > CardManager.deck [randomDeleteIndex].value)
                        {
                            currDVal += normalCards [j].value - CardManager.deck [randomDeleteIndex].value;
                            Card cardDeleter = normalCards [j];
                            normalCards [j] = CardManager.deck [randomDeleteIndex];
                            CardManager.SendCardToZone (CardManager.deck [randomDeleteIndex], CardManager.pool);
                            CardManager.SendCardToZone (cardDeleter, CardManager.deck);
                            break;
                        }
                    }
                }
                else
                {
                    if (infLoopPrevention + 20 < 0)
                    {
                        break;
                    }
                    // Finds the highest-value unprotected card; a protected card at index 0 is
                    // replaced by the first unprotected one.
                    int deleteIndex = 0;

                    for (int j = 0; j < CardManager.deck.Count; j++)
                    {
                        if ((protectedCards.Contains (CardManager.deck [j]) == false) && ((CardManager.deck [j].value > CardManager.deck [deleteIndex].value) || protectedCards.Contains (CardManager.deck [deleteIndex])))
                        {
                            deleteIndex = j;
                        }
                    }
                    // Lowest replacement value allowed, so a swap never lowers the total by more
                    // than the overshoot. Example: limit 40, total 43 and a card worth 5 give 5 -
                    // 3 = 2, so a candidate worth 2 to 4 is accepted and 2 lands exactly on 40.
                    int randomRange = CardManager.deck [deleteIndex].value - (currDVal - Singleton<GameManager>.Instance.maxCardValue);
                    if (randomRange < 0)
                    {
                        randomRange = 0;
                    }
                    for (int j = 0; j < normalCards.Count; j++)
                    {
                        if ((normalCards [j].value < CardManager.deck [deleteIndex].value) && (normalCards [j].value >= randomRange))
                        {
                            currDVal -= (CardManager.deck [deleteIndex].value - normalCards [j].value);
                            Card cardDeleter = normalCards [j];
                            normalCards [j] = CardManager.deck [deleteIndex];
                            CardManager.SendCardToZone (CardManager.deck [deleteIndex], CardManager.pool);
                            CardManager.SendCardToZone (cardDeleter, CardManager.deck);
                            break;
                        }
                    }
                }
                infLoopPrevention--;
            }
        }
        
        // Re-sorts and redraws both rows at their stored offsets once all moves are done.
        UpdateAllCardLines ();
    }

    /// <summary>
    /// Sort comparer that returns a negative value when card1 is closer to the ratio targets, so
    /// the best matches sort first. It adds raw attribute distances when neither card is a boss,
    /// and always adds distances of attributes scaled per point of card value.
    /// </summary>
    int CompareCardToRatio (Card card1, Card card2)
    {
        float comp = 0.0f;

        if ((card1.isBossCard == false) && (card2.isBossCard == false))
        {
            comp += Mathf.Abs (card1.physical - physRatio) - Mathf.Abs (card2.physical - physRatio);
            comp += Mathf.Abs (card1.social - socRatio) - Mathf.Abs (card2.social - socRatio);
            comp += Mathf.Abs (card1.mental - menRatio) - Mathf.Abs (card2.mental - menRatio);
            comp += Mathf.Abs (card1.magical - magRatio) - Mathf.Abs (card2.magical - magRatio);
        }

        int d1Value = card1.value;
        // A value below 1 would divide by zero or flip signs, so it is replaced by 6 for boss
        // cards and 1 for others.
        if (d1Value < 1)
        {
            d1Value = (card1.isBossCard) ? 6 : 1;
        }
        int d2Value = card2.value;
        if (d2Value < 1)
        {
            d2Value = (card2.isBossCard) ? 6 : 1;
        }

        comp += Mathf.Abs (((float)card1.physical / (float)d1Value) * avrgCardVal - physRatio) - Mathf.Abs (((float)card2.physical / (float)d2Value) * avrgCardVal - physRatio);
        comp += Mathf.Abs (((float)card1.social / (float)d1Value) * avrgCardVal - socRatio) - Mathf.Abs (((float)card2.social / (float)d2Value) * avrgCardVal - socRatio);
        comp += Mathf.Abs (((float)card1.mental / (float)d1Value) * avrgCardVal - menRatio) - Mathf.Abs (((float)card2.mental / (float)d2Value) * avrgCardVal - menRatio);
        comp += Mathf.Abs (((float)card1.magical / (float)d1Value) * avrgCardVal - magRatio) - Mathf.Abs (((float)card2.magical / (float)d2Value) * avrgCardVal - magRatio);

        // When magic is not wanted, each magical point counts against the card directly, on top of
        // the distance terms.
        if (Mathf.Approximately (magRatio, 0.0f))
        {
            comp += card1.magical - card2.magical;
        }

        // Scaling by 10 before rounding makes differences under 0.05 count as equal. Example: 0.04
        // becomes RoundToInt(0.4) = 0.
        return Mathf.RoundToInt(comp * 10.0f);
    }

    /// <summary>
    /// Rebuilds filteredPool from the whole pool each call. A cleared positiveFilter lets every
    /// card through that check, and any shared bit with negativeFilter hides the card. Cards that
    /// are filtered out are hidden, not removed from the pool.
    /// </summary>
    public static void FilterPool ()
    {
        CardManager.filteredPool.Clear ();

        foreach (Card card in CardManager.pool)
        {
            if ((positiveFilter != 0) && ((card.statistics & positiveFilter) == 0))
            {
                card.ToggleShowHide (false);
            }
            else if ((card.statistics & negativeFilter) != 0)
            {
                card.ToggleShowHide (false);
            }
            else
            {
                CardManager.filteredPool.Add (card);
                card.ToggleShowHide (true);
            }
        }

        CardManager.SortCards (CardManager.filteredPool);
    }

    /// <summary>
    /// Moves one filter through three states, neutral to on, on to off, off to neutral. On sets the
    /// bit in positiveFilter; off clears it there and sets it in negativeFilter. An unknown option
    /// is logged and changes no mask.
    /// </summary>
    public void ToggleFilterX (string filterOption)
    {
        Debug.Log ("Toggling " + filterOption);
        Card.CardStatistic filterToChange = Card.CardStatistic.None;
        Image toggleButton = null;
        switch (filterOption)
        {
            case "Zero":
            filterToChange = Card.CardStatistic.CardValue0;
            toggleButton = filter0Button;
            break;

            case "One":
            filterToChange = Card.CardStatistic.CardValue1;
            toggleButton = filter1Button;
            break;

            case "Two":
            filterToChange = Card.CardStatistic.CardValue2;
            toggleButton = filter2Button;
            break;

            case "Three":
            filterToChange = Card.CardStatistic.CardValue3;
            toggleButton = filter3Button;
            break;

            case "Four":
            filterToChange = Card.CardStatistic.CardValue4;
            toggleButton = filter4Button;
            break;

            case "Five":
            filterToChange = Card.CardStatistic.CardValue5;
            toggleButton = filter5Button;
            break;

            case "Six":
            filterToChange = Card.CardStatistic.CardValue6;
            toggleButton = filter6Button;
            break;

            case "Physical":
            filterToChange = Card.CardStatistic.Physical;
            toggleButton = filterPButton;
            break;

            case "Social":
            filterToChange = Card.CardStatistic.Social;
            toggleButton = filterSButton;
            break;

            case "Mental":
            filterToChange = Card.CardStatistic.Mental;
            toggleButton = filterMeButton;
            break;

            case "Magical":
            filterToChange = Card.CardStatistic.Magical;
            toggleButton = filterMaButton;
            break;

            case "Boss":
            filterToChange = Card.CardStatistic.Boss;
            toggleButton = filterBButton;
            break;

            default:
            Debug.LogWarning ("Tried to toggle an non-existent filter option.");
            break;
        }

        if (filterToChange != 0)
        {
            if (((positiveFilter & filterToChange) == filterToChange) && ((negativeFilter & filterToChange) != filterToChange))
            {
                // XOR clears the bit here because the test above confirmed it was set.
                positiveFilter ^= filterToChange;
                negativeFilter |= filterToChange;
                toggleButton.color = filterOff;
            }
            else if((negativeFilter & filterToChange) == filterToChange)
            {
                negativeFilter ^= filterToChange;
                toggleButton.color = filterNeutral;
            }
            else
            {
                positiveFilter |= filterToChange;
                toggleButton.color = filterOn;
            }
        }
        // The pool row is refiltered and shown from its start after every toggle, including an
        // unknown option.
        DisplayFilteredPoolWithOffset (0);
    }

    public void ToggleClassToggles ()
    {
        ToggleClassToggles (!classTogglesVisible);
    }

    /// <summary>
    /// Shows either the expanded or the collapsed class toggle panel and rotates the arrow 180
    /// degrees while collapsed. The visibility flag is kept so the parameterless overload can flip
    /// it.
    /// </summary>
    public void ToggleClassToggles (bool show)
    {
        if (!show)
        {
            classTogglesVisible = false;
            classTogglesToggle.transform.eulerAngles = new Vector3(0, 0, 180);
            visibleClassToggles.SetActive(false);
            hiddenClassToggles.SetActive(true);
        }
        else
        {
            classTogglesVisible = true;
            classTogglesToggle.transform.eulerAngles = new Vector3 (0, 0, 0);
            visibleClassToggles.SetActive(true);
            hiddenClassToggles.SetActive(false);
        }
    }
    
    /// <summary>
    /// Each class handler writes the toggle's state to GameManager, which Enter reads back into
    /// classToggles.
    /// </summary>
    public void ToggleClassCaptain (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classCaptain = toggle.isOn;
    }
    public void ToggleClassDetective (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classDetective = toggle.isOn;
    }
    public void ToggleClassScholar (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classScholar = toggle.isOn;
    }
    public void ToggleClassTactician (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classTactician = toggle.isOn;
    }
    public void ToggleClassAthlete (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classAthlete = toggle.isOn;
    }
    public void ToggleClassAdventurer (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classAdventurer = toggle.isOn;
    }
    public void ToggleClassDiplomat (Toggle toggle)
    {
        Singleton<GameManager>.Instance.classDiplomat = toggle.isOn;
    }
}
