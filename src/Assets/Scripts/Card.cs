/*
 * A playing card on a UI canvas. It holds a name, a value, four aptitude counts and a boss flag,
 * draws them as text and gem objects, and folds them into the statistics bit mask in
 * UpdateDisplay. Each frame, Update eases the RectTransform from the snapshot taken by
 * MoveToTransform toward the destination snapshot. Once within 0.1 units it snaps into place and
 * may hide the card. Showing and hiding go through the CanvasGroup's alpha, interactability and
 * scale. Clicks go to GameManager.GameState, pointer hover toggles the stats bar and action text,
 * and cards sort by id.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(CanvasGroup))]
public class Card : MonoBehaviour, IComparable<Card>, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Each member is a distinct power of two so they combine. UpdateDisplay builds one CardValue
    /// bit plus any aptitude bits and the Boss bit.
    /// </summary>
    [FlagsAttribute]
    public enum CardStatistic
    {
        None = 0,
        CardValue0 = 1,
        CardValue1 = 2,
        CardValue2 = 4,
        CardValue3 = 8, 
        CardValue4 = 16,
        CardValue5 = 32,
        CardValue6 = 64,
        Boss = 128,
        Magical = 256,
        Mental = 512,
        Physical = 1024,
        Social = 2048
    }

    //Statistics
    [Header("Card Statistics")]
    public string cardName;
    /// <summary>
    /// Derived data that UpdateDisplay clears and rebuilds on every call, so values set here by
    /// hand do not survive it.
    /// </summary>
    public CardStatistic statistics;
    public int value;
    public int social;
    public int mental;
    public int physical;
    public int magical;
    public bool isBossCard;
    public int id;

    //Display
    [Header("Card Variables Display")]
    public Text actiondisplay;
    public GameObject actionDisplayObject;
    public GameObject[] magicalGems;
    public GameObject[] mentalGems;
    public GameObject[] socialGems;
    public GameObject[] physicalGems;
    public Text nameDisplay;
    public Text idDisplay;
    public Text valueDisplay;
    public GameObject valueDisplayObject;
    public GameObject bossDisplayObject;
    public GameObject bossParticles;

    public Color nameColorReg;
    public Color nameColorBoss;

    //Card State
    [Header("Card State Variables")]
    public Sprite cardImage;
    public Sprite simplifiedImage;
    public Sprite cardBack;
    public bool isFaceUp;


    /// <summary>
    /// Set by MoveTo and MoveToTransform and cleared on arrival. While it is true, Activate and
    /// pointer-enter do nothing.
    /// </summary>
    private bool isMoving;
    /// <summary>
    /// Taken from MoveToTransform's hideAfterMove and consumed once, when the card arrives.
    /// </summary>
    private bool invisibleAfterMove;
    private bool _isVisible = true;

    [Obsolete("Deprecated. Use originRect instead.")]
    private Vector3 originPosition;
    [Obsolete("Deprecated. Use originRect instead.")]
    private Vector3 originScale;
    [Obsolete("Deprecated. Use destinationRect instead.")]
    private Vector3 destinationPosition;
    [Obsolete("Deprecated. Use destinationRect instead.")]
    private Vector3 destinationScale;

    /// <summary>
    /// Snapshots copied when MoveToTransform is called. Later changes to the destination transform
    /// are not followed during the move.
    /// </summary>
    private FakeRect destinationRect;
    private FakeRect originRect;
    [HideInInspector]
    public RectTransform cardRect;

    public enum CardState { Pool, Deck, Hand, Selected, DiscardPile, Retained, Marked, Exchanged }
    public CardState cardState;
    public Image cardImageComponent;
    public GameObject cardShadow;
    public GameObject statsBar;

    public bool isVisible
    {
        get { return _isVisible; }
        private set { _isVisible = value; }
    }


    /// <summary>
    /// Set in Awake, and fetched again in UpdateDisplay if it is still null. ToggleShowHide uses it
    /// for alpha and interactability.
    /// </summary>
    private CanvasGroup group;

    private void Awake()
    {
        if (group == null)
        {
            group = GetComponent<CanvasGroup>();
        }
        cardRect = GetComponent<RectTransform>();
    }

    public void ToggleStatsBar(bool on)
    {
        if (statsBar)
        {
            statsBar.SetActive(on);
        }
    }

    /// <summary>
    /// Runs every frame, but MoveToMatch returns at once unless a move is in progress.
    /// </summary>
    private void Update()
    {
        MoveToMatch();
    }

    [Obsolete("Deprecated. Use MoveToMatch instead")]
    public void MoveCard()
    {
        if (!Application.isPlaying || !isMoving) return;

        if (Vector3.Distance(transform.position, destinationPosition) < .1f)
        {
            transform.position = destinationPosition;
            transform.localScale = destinationScale;
            isMoving = false;
            return;
        }

        // Progress is the fraction of the straight path already covered, plus a per-frame step
        // scaled by the CardManager speed multiplier.
        float totalMovementTime = Vector3.Distance(originPosition, destinationPosition);
        float currentMovementTime = Vector3.Distance(originPosition, transform.position)
                                        / totalMovementTime + Time.deltaTime * Singleton<CardManager>.Instance.scrollSpeedMultiplier;

        transform.position = Vector3.Lerp(originPosition, destinationPosition, currentMovementTime);
        transform.localScale = Vector3.Lerp(originScale, destinationScale, currentMovementTime);
    }

    /// <summary>
    /// Moves the card to the specified transform position.
    /// </summary>
    public void MoveToMatch()
    {
        if (!Application.isPlaying || !isMoving) return;

        // Once within 0.1 units, every field is copied exactly from the destination, so the card
        // ends precisely on target.
        if (CompareTransform())
        {
            cardRect.anchorMin = destinationRect.anchorMin;
            cardRect.anchorMax = destinationRect.anchorMax;
            cardRect.anchoredPosition = destinationRect.anchoredPosition;
            cardRect.sizeDelta = destinationRect.sizeDelta;
            cardRect.position = destinationRect.position;
            cardRect.localScale = destinationRect.localScale;
            isMoving = false;

            // The hide runs after the snap, so a hideAfterMove card is visible for the whole trip
            // and only then disappears.
            if (invisibleAfterMove)
            {
                invisibleAfterMove = false;
                ToggleShowHide(false);
            }

            // A hidden card is kept at zero scale even though the destination scale was just
            // copied over it.
            if (!isVisible)
            {
                cardRect.localScale = Vector3.zero;
            }

            return;
        }
        else
        {
            // Example: a 100-unit path with 40 covered gives 0.4. With deltaTime 0.016 and
            // multiplier 5 that becomes 0.48, so each frame adds deltaTime times the multiplier of
            // the whole path, and the trip takes about 1/multiplier seconds. Lerp clamps t to 1,
            // so overshoot lands on the destination.
            float totalMovementTime = Vector3.Distance(originRect.position, destinationRect.position);
            float currentMovementTime = Vector3.Distance(originRect.position, cardRect.position)
                                            / totalMovementTime + Time.deltaTime * Singleton<CardManager>.Instance.scrollSpeedMultiplier;

            cardRect.anchorMin = Vector2.Lerp(originRect.anchorMin, destinationRect.anchorMin, currentMovementTime);
            cardRect.anchorMax = Vector2.Lerp(originRect.anchorMax, destinationRect.anchorMax, currentMovementTime);
            cardRect.anchoredPosition = Vector2.Lerp(originRect.anchoredPosition, destinationRect.anchoredPosition, currentMovementTime);
            cardRect.sizeDelta = Vector2.Lerp(originRect.sizeDelta, destinationRect.sizeDelta, currentMovementTime);
            // Position is set last, so it wins over the anchor-based values set above. Both
            // snapshots have z of 0, so the card moves in the x-y plane.
            cardRect.position = Vector2.Lerp(originRect.position, destinationRect.position, currentMovementTime);
            cardRect.localScale = Vector3.Lerp(originRect.localScale, destinationRect.localScale, currentMovementTime);
        }
    }

    /// <summary>
    /// Only world position is compared; anchors, size and scale are not checked. A missing
    /// RectTransform counts as not aligned.
    /// </summary>
    public bool CompareTransform() {
        if (cardRect == null) return false;
        bool aligned = true;

        if (Vector3.Distance(cardRect.position, destinationRect.position) > 0.1f) aligned = false;
        return aligned;
    }

    /// <summary>
    /// Updates the display according to the value the card is supposed to display
    /// </summary>
    public void UpdateDisplay()
    {
        // Reset first so the ORs below never keep bits from an earlier call.
        statistics = CardStatistic.None;

        //Apply the name
        if (nameDisplay)
        {
            nameDisplay.text = cardName;
        }

        //Apply the aptitudes
        if (physicalGems.Length > 0)
        {
            // Gem i is active when i is below the count. For example, physical 2 with five gems
            // lights the first two, and counts above the array length light them all.
            for (int i = 0; i < physicalGems.Length; i++)
            {
                if (i >= physical)
                {
                    physicalGems[i].SetActive(false);
                }
                else
                {
                    physicalGems[i].SetActive(true);
                }
            }
            // The aptitude bit is added only inside this block, so a card with no gem objects
            // never gets it.
            if (physical > 0) statistics |= CardStatistic.Physical;
        }

        if (socialGems.Length > 0)
        {
            for (int i = 0; i < socialGems.Length; i++)
            {
                if (i >= social)
                {
                    socialGems[i].SetActive(false);
                }
                else
                {
                    socialGems[i].SetActive(true);
                }
            }
            if (social > 0) statistics |= CardStatistic.Social;
        }

        if (mentalGems.Length > 0)
        {
            for (int i = 0; i < mentalGems.Length; i++)
            {
                if (i >= mental)
                {
                    mentalGems[i].SetActive(false);
                }
                else
                {
                    mentalGems[i].SetActive(true);
                }
            }
            if (mental > 0) statistics |= CardStatistic.Mental;
        }

        if (magicalGems.Length > 0)
        {
            for (int i = 0; i < magicalGems.Length; i++)
            {
                if (i >= magical)
                {
                    magicalGems[i].SetActive(false);
                }
                else
                {
                    magicalGems[i].SetActive(true);
                }
            }
            if (magical > 0) statistics |= CardStatistic.Magical;
        }

        //Value
        if (valueDisplayObject)
        {
            if (!isBossCard)
            {
                valueDisplayObject.SetActive(true);
                bossDisplayObject.SetActive(false);
                valueDisplay.text = value.ToString();
                nameDisplay.color = nameColorReg;

                // The button's target graphic follows whichever element is visible, so its tint
                // shows on the regular image or on the boss display.
                Button button = GetComponent<Button>();
                if (button)
                {
                    button.targetGraphic = cardImageComponent;
                }
            }
            else
            {
                valueDisplayObject.SetActive(false);
                bossDisplayObject.SetActive(true);
                nameDisplay.color = nameColorBoss;

                Button button = GetComponent<Button>();
                if (button)
                {
                    button.targetGraphic = bossDisplayObject.GetComponent<Image>();
                }

                statistics |= CardStatistic.Boss;
            }
        }

        //Id Display
        if (idDisplay)
        {
            // Shows the card id over the total, as "id", a newline, then "/total".
            idDisplay.text = id.ToString() + "\n/" + CardManager.totalCards.ToString();
        }

        // Values outside 0 to 6 fall into default, which shares the case 0 body. For example, a
        // value of 9 or -1 gets CardValue0.
        switch (value)
        {
            case 1:
                statistics |= CardStatistic.CardValue1;
                break;
            case 2:
                statistics |= CardStatistic.CardValue2;
                break;
            case 3:
                statistics |= CardStatistic.CardValue3;
                break;
            case 4:
                statistics |= CardStatistic.CardValue4;
                break;
            case 5:
                statistics |= CardStatistic.CardValue5;
                break;
            case 6:
                statistics |= CardStatistic.CardValue6;
                break;
            default:
            case 0:
                statistics |= CardStatistic.CardValue0;
                break;
        }

        // Repeats the Awake lookups so these fields are set even when this method runs before
        // Awake has run.
        if (group == null)
        {
            group = GetComponent<CanvasGroup>();
        }

        if (cardRect == null)
        {
            cardRect = GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// Realtime of the last click passed on to the game state.
    /// </summary>
    float clickTime;

    /// <summary>
    /// Activates this card according to the rules defined by the GameState class
    /// </summary>
    public void Activate()
    {
        // Rejects clicks during a move, and within ten frames' worth of deltaTime after the last
        // accepted click (about 0.16 seconds at 0.016 per frame). clickTime only advances when a
        // game state exists.
        if (isMoving || clickTime + Time.deltaTime * 10 > Time.realtimeSinceStartup)
        {
            Debug.Log("Can't click because is moving is " + isMoving);
            return;
        }

        if (GameManager.GameState != null)
        {
            clickTime = Time.realtimeSinceStartup;
            GameManager.GameState.ActivateCard(this);
        }
    }

    /// <summary>
    /// Hides or shows this card according to the parameters
    /// </summary>
    /// <param name="show">If set to <c>true</c> shows this card, else hides this card.</param>
    public void ToggleShowHide(bool show)
    {
        // Showing restores full alpha, or 0.4 when this card is CardManager's placeholder. It then
        // restores the destination scale, falling back to 1 when that scale is zero, as it is
        // after a move started while the card was hidden.
        if (show)
        {
            group.alpha = 1;

            if (CardManager.adaptPlaceholderCard != null && CardManager.adaptPlaceholderCard == this)
            {
                group.alpha = .4f;
            }

            group.interactable = true;
            if(destinationRect.localScale != Vector3.zero)
            {
                group.transform.localScale = destinationRect.localScale;
            }
            else
            {
                group.transform.localScale = new Vector3(1, 1, 1);
            }
            isVisible = true;

            //Forces re-rendering
            Sprite sprite = cardImageComponent.sprite;
            cardImageComponent.sprite = null;
            cardImageComponent.sprite = sprite;

            if (isBossCard)
            {
                bossParticles.SetActive(true);
            }
            return;
        }

        // Hiding zeroes alpha, interactability and scale. bossParticles is deactivated without a
        // null check, so it must be assigned on every card.
        group.alpha = 0;
        group.interactable = false;
        group.transform.localScale = new Vector3(0, 0, 0);
        isVisible = false;

        bossParticles.SetActive(false);
    }
    
    /// <summary>
    /// Turns this card face up
    /// </summary>
    /// <param name="faceUp">If set to <c>true</c> will turn the card face up.</param>
    public void Turn(bool faceUp)
    {
        // Does nothing when the card already faces the requested way. Face up prefers the
        // simplified sprite and falls back to cardImage; face down uses CardManager's shared back
        // image.
        if (faceUp == isFaceUp) return;

        if (faceUp)
        {
            if (simplifiedImage)
            {
                cardImageComponent.sprite = simplifiedImage;
            }
            else
            {
                cardImageComponent.sprite = cardImage;
            }
        }
        else
        {
            cardImageComponent.sprite = Singleton<CardManager>.Instance.cardBackImage;
        }

        isFaceUp = faceUp;
    }

    /// <summary>
    /// Moves this instance to the specified end position and end scale
    /// </summary>
    /// <param name="endPosition">End position.</param>
    /// <param name="endScale">End scale.</param>
    [Obsolete("Deprecated. Use MoveToTransform instead.")]
    public void MoveTo (Vector3 endPosition, Vector3 endScale) {
        MoveTo(endPosition, endScale, transform.position.z);
    }

    [Obsolete("Deprecated. Use MoveToTransform instead.")]
    public void MoveTo(Vector3 endPosition, Vector3 endScale, float zPos)
    {
        // A hidden card gets a zero target scale, so it stays invisible while it moves.
        originPosition = transform.position;
        destinationPosition = endPosition;
        destinationPosition.z = zPos;
        originScale = transform.localScale;
        if (isVisible)
        {
            destinationScale = endScale;
        }
        else
        {
            destinationScale = Vector3.zero;
        }
        isMoving = true;
    }

    /// <summary>
    /// Moves this card to match the destination transform's position and size.
    /// </summary>
    public void MoveToTransform(RectTransform destinationTransform) {
        MoveToTransform(destinationTransform, false);
    }

    /// <summary>
    /// Moves this card to match the destination transform's position and size.
    /// </summary>
    public void MoveToTransform(RectTransform destinationTransform, bool hideAfterMove)
    {
        // Logs a warning and leaves any current move untouched.
        if(destinationTransform == null || cardRect == null)
        {
            Debug.LogWarning("Could not find destinationTransform or card transform.");
            return;
        }
        
        originRect = new FakeRect();
        originRect.anchorMin = cardRect.anchorMin;
        originRect.anchorMax = cardRect.anchorMax;
        originRect.anchoredPosition = cardRect.anchoredPosition;
        originRect.sizeDelta = cardRect.sizeDelta;
        originRect.position = cardRect.position;
        // Replaces the previous assignment with z set to 0, matching the destination snapshot
        // below.
        originRect.position = new Vector3(cardRect.position.x, cardRect.position.y);
        originRect.localScale = cardRect.localScale;

        destinationRect = new FakeRect();
        destinationRect.anchorMin = destinationTransform.anchorMin;
        destinationRect.anchorMax = destinationTransform.anchorMax;
        destinationRect.anchoredPosition = destinationTransform.anchoredPosition;
        destinationRect.sizeDelta = destinationTransform.sizeDelta;
        destinationRect.position = new Vector3(destinationTransform.position.x, destinationTransform.position.y);
        destinationRect.localScale = destinationTransform.localScale;

        // A hidden card targets zero scale, so it does not pop into view during or after the move.
        if (!isVisible)
        {
            destinationRect.localScale = Vector3.zero;
        }

        // Calling this mid-move restarts the easing from the card's current spot toward the new
        // target. The next Update starts moving it.
        isMoving = true;
        invisibleAfterMove = hideAfterMove;
    }

    /// <summary>
    /// Orders by id; a null card sorts before this one.
    /// </summary>
    public int CompareTo(Card card)
    {
        if (card == null) return 1;

        return this.id.CompareTo(card.id);
    }

    /// <summary>
    /// Any non-Card object goes to int.CompareTo(object). That accepts null or a boxed int and
    /// throws ArgumentException for anything else.
    /// </summary>
    public int CompareTo(object obj)
    { 
        return obj is Card card ? CompareTo(card) : id.CompareTo(obj);
    }

    /// <summary>
    /// Ignored while the card is hidden or moving. It shows the stats bar and the action text that
    /// GameManager.GameState gives for this card, and puts the card art on CardManager's art
    /// display if one is set.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        if (!isVisible || isMoving) return;
        ToggleStatsBar(true);
        actiondisplay.text = GameManager.GameState.ActionDisplayCard(this);
        actionDisplayObject.SetActive(true);
        if (Singleton<CardManager>.Instance.cardArtDisplay != null) {
            Singleton<CardManager>.Instance.cardArtDisplay.sprite = cardImage;
        }
    }
    /// <summary>
    /// Hides the stats bar and action text whether or not the card is moving, so they never stay up
    /// after the pointer leaves.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) {
        ToggleStatsBar(false);
        actionDisplayObject.SetActive(false);
        if (Singleton<CardManager>.Instance.cardArtDisplay != null) {
            Singleton<CardManager>.Instance.cardArtDisplay.sprite = cardImage;
        }
    }
}
