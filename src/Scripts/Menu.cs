/*
 * Drives the title screen: it hides the cards, shows the settings stored in
 * GameManager.gameSettings on the option toggles, lays out the save slots on a hex grid, and shows
 * the data-update status on a button. Start() registers the component as the current state with
 * GameManager; Enter(), Exit(), DoUpdate() and PositionObjects() are the state hooks, and the
 * remaining public methods are targets for UI events. All option toggles read and flip bits in the
 * shared gameSettings flags, and settings are written to disk only on leaving the options screen
 * or enabling automatic updates. Save slots are rebuilt from GameManager.activeSaveSlots each time
 * RefreshSaveSlots() runs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// This class takes care of the main menu, the save slots and the options.
/// </summary>
[RequireComponent(typeof(MenuPositioner))]
public class Menu : MonoBehaviour, IState
{
    [Tooltip("The Canvas object of this menu.")]
    public Canvas menuCanvas;

    [Tooltip("The CanvasScaler object attached to the canvas (above).")]
    public CanvasScaler scaler;

    [Tooltip("The visual display for the update button.")]
    public Image updateButtonVisual;

    [Tooltip("The text to place feedback on update state (located on the update button).")]
    public Text updateButtonText;

    [Tooltip("The Menu Instructions container (to be toggled on and off)")]
    public GameObject instructions;

    [Tooltip("The Main menu screen container")]
    public GameObject mainMenu;

    [Tooltip("The Options menu screen container")]
    public GameObject optionsMenu;

    [Tooltip("The Credits menu screen container")]
    public GameObject creditsMenu;

    [Tooltip("An array of the save game names in the menu.")]
    public Text[] saveGameNames;

    [Tooltip("The saveslots area.")]
    public ScrollRect saveSlotView;

    [Tooltip("The saveslot prefab.")]
    public Button saveSlotPrefab;

    [Tooltip("The options toggle for enforcing the rules.")]
    public Toggle toggleEnforceRules;

    [Tooltip("The options toggle for allowing the horizontal screen mode.")]
    public Toggle toggleHorizontalMode;

    [Tooltip("The options toggle for allowing the square screen mode.")]
    public Toggle toggleSquareMode;

    [Tooltip("The options toggle for allowing the vertical screen mode.")]
    public Toggle toggleVerticalMode;

    [Tooltip("The options toggle for anti-aliasing mode.")]
    public Toggle toggleAntiAliasing;

    [Tooltip("The options toggle for muting the sounds.")]
    public Toggle toggleMuteSounds;

    [Tooltip("The input field for volume control.")]
    public InputField volumeSetting;

    /// <summary>
    /// A reference to this Menu's MenuPositioner
    /// </summary>
    private MenuPositioner menu;


    /// <summary>
    /// Set up menu positioner and switch to this state
    /// </summary>
    private void Start()
    {
        // PositionObjects returns early while this reference is null, so it has to be set here
        // before the menu registers itself as a state.
        menu = GetComponent<MenuPositioner>();

        GameManager.ChangeState(this);
    }

    /// <summary>
    /// Prepares the menu: hides the cards, fills in the options and save slots,
    /// and starts or offers a data update when none has been checked yet.
    /// </summary>
    public void Enter()
    {
        // The canvas renders against the main camera at a fixed plane distance, so it is
        // reassigned on every entry in case Camera.main has changed.
        menuCanvas.worldCamera = Camera.main;
        menuCanvas.planeDistance = 9.5f;

        // Make sure the game starts with an empty card pool
        // This cannot be done in the Start() method, as sending cards to the pool triggers each cards' deal()
        // method, which will assume a CardManager instance exists (and triggers a coroutine) before all start()
        // methods are done. This can and will break things. By not having this method present in any start() method,
        // we can guarantee that it is only run after all gameobjects are done preparing.
        CardManager.SendAllCardsToPool();

        // The card container and every pooled card are hidden while the menu is up; Exit()
        // reverses both steps.
        Singleton<GameManager>.Instance.cards.SetActive(false);
        foreach (Card card in CardManager.pool)
        {
            card.ToggleShowHide(false);
        }

        Singleton<GameManager>.Instance.ToggleInstructions(instructions, false);
        // The save slot view starts visible because the instructions were just closed;
        // ToggleInstructions keeps the two mutually exclusive.
        saveSlotView.gameObject.SetActive(true);

        // Rules and the three screen modes are stored as negative flags, so their toggles show the
        // inverse of the bit, while anti-aliasing and mute are stored as positive flags.
        toggleEnforceRules.isOn = !Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules);
        toggleHorizontalMode.isOn = !Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.NoHorizontalScreen);
        toggleSquareMode.isOn = !Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.NoSquareScreen);
        toggleVerticalMode.isOn = !Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.NoVerticalScreen);
        toggleAntiAliasing.isOn = Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.AntiAliasing);
        toggleMuteSounds.isOn = Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.MuteSounds);
        // The volume field shows the stored value, not the current audio channel volume.
        volumeSetting.text = SaveController.LoadVolumeSetting().ToString();

        // We really only care about save slot data, so we'll do this little thing instead of the entire update:
        RefreshSaveSlots();
        // Hiding everything first and then showing the main menu guarantees only one screen is
        // active, whatever screen was open last time.
        HideAllMenus();
        mainMenu.SetActive(true);

        // Update handling only happens while no check has run yet; later entries into the menu
        // leave the current status alone.
        if(Singleton<CardGenerator>.Instance.dataStatus == CardGenerator.UpdateStatus.Unchecked)
        {
            // With automatic updates on, the update starts at once and the return skips the
            // feedback text and the first-start prompt below.
            if(Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.AutoUpdateData)) {
                Singleton<CardGenerator>.Instance.UpdateData();
                return;
            }

            Singleton<CardGenerator>.Instance.updateFeedback = "Automatic update is disabled.\nClick here to start an update.";

            // First start: no save slot has ever been made
            if(PlayerPrefs.GetInt("SaveSlotIncrement", -1) == -1) {
                // The confirmation only has a "Yes" callback here; answering "No" leaves automatic
                // updates off and the feedback text set above in place.
                Singleton<GameManager>.Instance.ShowConfirmation(
                    "Welcome to the Facets of Fate avatarbuilder.\nWould you like to enable automatic update?",
                    () => EnableAutomaticUpdates(),
                    "Yes", "No"
                );
            }
        }
    }


    /// <summary>
    /// Set the objects to the right position
    /// </summary>
    public void PositionObjects(CanvasPositioner positions)
    {
        // This is called before Start(), so we have to handle that
        if(menu == null) { return; }
        // A positioner without menu layout data leaves the current layout untouched.
        if(positions.menu == null) { return; }

        // Scaler
        scaler.matchWidthOrHeight = positions.scaler.matchWidthOrHeight;
        // The scaler settings are copied before the rects, so the copied rect values are read
        // against the same reference resolution as their source.
        scaler.referenceResolution = positions.scaler.referenceResolution;

        // Everything else
        CopyRectValues(positions.menu.exit, menu.exit);
        CopyRectValues(positions.menu.instructionsPopup, menu.instructionsPopup);
        CopyRectValues(positions.menu.HSGLogo, menu.HSGLogo);
        CopyRectValues(positions.menu.updateButton, menu.updateButton);
        CopyRectValues(positions.menu.saveArea, menu.saveArea);
        CopyRectValues(positions.menu.optionsButton, menu.optionsButton);
        CopyRectValues(positions.menu.creditsButton, menu.creditsButton);
        CopyRectValues(positions.menu.mainMenuButton, menu.mainMenuButton);
        CopyRectValues(positions.menu.mainMenuButtonCredits, menu.mainMenuButtonCredits);
        CopyRectValues(positions.menu.optionsHeader, menu.optionsHeader);
        CopyRectValues(positions.menu.deleteSaveDataButton, menu.deleteSaveDataButton);
        CopyRectValues(positions.menu.enforceRulesToggle, menu.enforceRulesToggle);
        CopyRectValues(positions.menu.screenModeToggles, menu.screenModeToggles);
        CopyRectValues(positions.menu.antiAliasingToggle, menu.antiAliasingToggle);
        CopyRectValues(positions.menu.muteSoundsToggle, menu.muteSoundsToggle);
        CopyRectValues(positions.menu.volumeControl, menu.volumeControl);
        CopyRectValues(positions.menu.creditsText, menu.creditsText);
        CopyRectValues(positions.menu.reportButton, menu.reportButton);

        // The menu draws no card lines, so this call currently does nothing; it is kept so each
        // state ends positioning the same way.
        UpdateAllCardLines();
    }

    /// <summary>
    /// Copies all positional, anchoring and scaling values from source to destination.
    /// </summary>
    private void CopyRectValues(RectTransform source, RectTransform destination)
    {
        // A missing transform on either side is logged and skipped, so one absent element does not
        // stop the rest of PositionObjects from copying.
        if(source == null) { Debug.Log("[CopyRectValues] Could not find the source transform."); return; }
        if(destination == null) { Debug.Log("[CopyRectValues] Could not find the destination transform."); return; }

        // Anchors are copied before anchoredPosition and sizeDelta, because those two values are
        // read relative to the anchors.
        destination.anchorMin = source.anchorMin;
        destination.anchorMax = source.anchorMax;
        destination.anchoredPosition = source.anchoredPosition;
        destination.sizeDelta = source.sizeDelta;

        // Setting the world position after anchoredPosition overrides it, so the source's world
        // placement is what the destination ends up with.
        destination.position = source.position;
        destination.localScale = source.localScale;
    }

    /// <summary>
    /// Showing all the cards again
    /// </summary>
    public void Exit()
    {
        // The loading screen is switched on here and is not switched off in this class; whatever
        // state follows has to handle that.
        Singleton<GameManager>.Instance.ToggleLoadingScreen(true);
        Singleton<GameManager>.Instance.cards.SetActive(true);
        foreach (Card card in CardManager.pool)
        {
            card.ToggleShowHide(true);
        }
    }

    /// <summary>
    /// Updates the colour and feedback text of the update button.
    /// </summary>
    public void DoUpdate()
    {
        // Exact flag combinations are matched first; anything not listed falls through to the
        // default branch, which checks single flags.
        switch(Singleton<CardGenerator>.Instance.dataStatus)
        {       
        case CardGenerator.UpdateStatus.Unchecked:
            
            updateButtonVisual.color = Color.gray;
            
            break;

        // This case label is one value, the two flags OR-ed together, so it matches only when
        // UpToDate and Completed are both set and nothing else.
        case CardGenerator.UpdateStatus.UpToDate |
             CardGenerator.UpdateStatus.Completed:
            
            updateButtonVisual.color = Color.green;
            
            break;

        case CardGenerator.UpdateStatus.UnableToCheck:
            
            updateButtonVisual.color = new Color(1,0.5f,0,1);
            
            break;

        // Any completed update that changed cards, talents or both turns the button blue,
        // signalling that StartNewUpdate will reload data.
        case CardGenerator.UpdateStatus.UpdatedCards | CardGenerator.UpdateStatus.Completed:
        case CardGenerator.UpdateStatus.UpdatedTalents | CardGenerator.UpdateStatus.Completed:
        case CardGenerator.UpdateStatus.UpdatedCards | CardGenerator.UpdateStatus.UpdatedTalents | CardGenerator.UpdateStatus.Completed:
            
            updateButtonVisual.color = Color.blue;
            
            break;

        // An outdated app, with or without outdated cards or talents, paints the button magenta
        // and disables it.
        case CardGenerator.UpdateStatus.OutdatedApp | CardGenerator.UpdateStatus.Completed:
        case CardGenerator.UpdateStatus.OutdatedApp | CardGenerator.UpdateStatus.OutdatedCards | CardGenerator.UpdateStatus.Completed:
        case CardGenerator.UpdateStatus.OutdatedApp | CardGenerator.UpdateStatus.OutdatedTalents | CardGenerator.UpdateStatus.Completed:
        case CardGenerator.UpdateStatus.OutdatedApp | CardGenerator.UpdateStatus.OutdatedCards | CardGenerator.UpdateStatus.OutdatedTalents | CardGenerator.UpdateStatus.Completed:
            
            updateButtonVisual.color = Color.magenta;
            
            // The button is looked up on the same object as the visual; if none is found, only the
            // colour changes.
            Button updateButton = updateButtonVisual.GetComponent<Button>();
            if(updateButton) { updateButton.interactable = false; }
            
            break;

        // Running, Failed and TerminalFailure may be combined with other bits, so they are tested
        // one by one rather than as exact cases.
        default:

            // While running, the button is semi-transparent; if Failed is also set, the red below
            // overwrites this colour.
            if(Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.Running)) {
            
                updateButtonVisual.color = new Color(1,0.65f,0.2f,0.5f);
            
            }

            if(Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.Failed)) {
                updateButtonVisual.color = Color.red;
            }

            // A terminal failure disables the button without changing its colour, so it keeps
            // whatever colour the checks above set.
            if(Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.TerminalFailure)) {
                Button failedButton = updateButtonVisual.GetComponent<Button>();
                if(failedButton) { failedButton.interactable = false; }
            }

            break;
        }

        // The feedback text is copied every call, whichever branch ran, so the button text always
        // follows CardGenerator.updateFeedback.
        updateButtonText.text = Singleton<CardGenerator>.Instance.updateFeedback;

    }

    /// <summary>
    /// If a card is still in play at this point, put it to rest.
    /// </summary>
    public void ActivateCard(Card card)
    {
        // Cards are hidden while the menu is shown, so a click reaching here is logged and the
        // card is simply returned to the pool.
        Debug.Log(card.name + " (id: " + card.id + ") has been clicked in the menu. This should not happen. \nWe'll assume it has to be in the card pool and leave it at that.");
        CardManager.SendCardToZone(card, CardManager.pool);
    }

    /// <summary>
    /// This returns the text for debugging
    /// </summary>
    public string ActionDisplayCard(Card card)
    {
        // The menu offers no card action, so the debug text is fixed.
        return "No action";
    }

    /// <summary>
    /// The menu has no card lines to draw.
    /// </summary>
    public void UpdateAllCardLines()
    {
    }

    /// <summary>
    /// Every screen switch below calls this first and then activates exactly one screen container.
    /// </summary>
    public void HideAllMenus()
    {
        mainMenu.SetActive(false);
        optionsMenu.SetActive(false);
        creditsMenu.SetActive(false);
    }

    /// <summary>
    /// Drop in replacement for buttons
    /// </summary>
    [EnumAction(typeof(GameManager.DefaultSounds))]
    public void PlayDefaultSound(int sound)
    {
        // The sound arrives as an int so the method can be wired to a UI event in the inspector;
        // it is cast straight to the enum, so the int must be a valid DefaultSounds value.
        Singleton<GameManager>.Instance.PlayDefaultSound((GameManager.DefaultSounds)sound);
    }

    public void PlayScrollSound(AudioSource audioSource)
    {
        Singleton<GameManager>.Instance.PlayScrollSound(audioSource);
    }

    public void ExitGame()
    {
        Debug.Log("Saving & Quitting.");
        Application.Quit();
    }

    public void ToggleInstructions()
    {
        // The save slot view takes the instructions' current visibility before that visibility is
        // flipped, so opening the instructions hides the slots and closing them shows the slots
        // again.
        saveSlotView.gameObject.SetActive(instructions.activeSelf);
        Singleton<GameManager>.Instance.ToggleInstructions(instructions, !instructions.activeSelf);
    }

    public void OpenSave(int saveID)
    {
        // saveID 0 comes from the "New Avatar" button; what Load does with it is decided in
        // SaveController.
        SaveController.Load(saveID);
    }
    
    public void RefreshSaveSlots()
    {
        // Positions come from the Grid on the scroll content; without one, neither old slots are
        // removed nor new ones placed.
        Grid grid = saveSlotView.content.GetComponent<Grid>();
        if(grid == null) { return; }

        // The old buttons are collected before any new slot is created, so the buttons made below
        // are never destroyed in the same pass.
        Button[] slots = saveSlotView.content.GetComponentsInChildren<Button>();
        foreach(Button slot in slots)
        {
            // The button tagged FoFLogo is kept and moved to the centre cell (0, 0); every other
            // button is removed.
            if(slot.tag == "FoFLogo")
            {
                slot.transform.localPosition = grid.CellToLocal(new Vector3Int(0, 0, 1));
                continue;
            }
            // Destroy takes effect at the end of the frame, so removed slots remain under the
            // content until then.
            Destroy(slot.gameObject);
        }

        // Position 0 is the logo in the centre, so save slots are numbered from 1 outward along
        // the hex spiral.
        int slotPosition = 1;
        int slotId;
        foreach(int activeSaveSlot in Singleton<GameManager>.Instance.activeSaveSlots)
        {
            slotId = activeSaveSlot;
            // The position only advances when a slot was actually placed; a save whose info fails
            // to load leaves no gap.
            if(PlaceSaveSlot(slotId, slotPosition)) { slotPosition++; }
        }

        // The "New Avatar" button always comes after the saves; with two saves placed it takes
        // position 3, and slotPosition ends at 4.
        slotId = 0; // Create new avatar button
        PlaceSaveSlot(slotId, slotPosition);
        slotPosition++;

        RectTransform rect = saveSlotView.content;
        if(rect)
        {
            // Width and height grow by 600 for each hex ring in use, and the width by another 300:
            // with slotPosition 4, GetHexDistance(4) is 1, giving 900 by 600.
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetHexDistance(slotPosition) * 300f * 2f + 300f);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetHexDistance(slotPosition) * 300f * 2f);
            rect.anchoredPosition = Vector2.zero;
        }
    }

    private bool PlaceSaveSlot(int slotId, int slotPosition)
    {
        // The six steps walk around one hex ring side by side; the half steps in x stand for the
        // offset between neighbouring rows of cells.
        Vector2[] hexArray = new Vector2[6];
        hexArray[0] = new Vector2(-0.5f, 1f);
        hexArray[1] = new Vector2(-1f, 0f);
        hexArray[2] = new Vector2(-0.5f, -1f);
        hexArray[3] = new Vector2(0.5f, -1f);
        hexArray[4] = new Vector2(1f, 0f);
        hexArray[5] = new Vector2(0.5f, 1f);

        Grid grid = saveSlotView.content.GetComponent<Grid>();
        if(grid == null) { return false; }

        string name; string uclass; Color col;
        string idName; // For debug purposes
        // Any id below 1 becomes the white "New Avatar" button with no class icon; positive ids
        // must have loadable slot info, or no button is made.
        if(slotId < 1) {
            slotId = 0;
            idName = "new Saveslot button";
            name = "New Avatar"; uclass = ""; col = Color.white;
        } else {
            if(!SaveController.LoadSaveSlotInfo(slotId, out name, out uclass, out col)) {
                return false;
            }
            idName = "Saveslot " + slotId + ": " + name;
        }

        // Each slot is a fresh copy of the prefab parented to the scroll content, and it is named
        // for easier identification in the hierarchy.
        Button copyTarget = Instantiate<Button>(saveSlotPrefab, saveSlotView.content);
        copyTarget.name = idName;

        ColorBlock colors = copyTarget.colors;
        // The resting colour is the slot colour darkened to 75%, with zero channels raised to 0.2
        // first: a pure red (1, 0, 0) becomes (0.75, 0.15, 0.15), while hover, select and press
        // show the full colour.
        colors.normalColor = new Color(
            (Mathf.Approximately(col.r, 0) ? 0.2f : col.r) * 0.75f,
            (Mathf.Approximately(col.g, 0) ? 0.2f : col.g) * 0.75f,
            (Mathf.Approximately(col.b, 0) ? 0.2f : col.b) * 0.75f,
            1f
        );
        colors.highlightedColor = col;
        colors.selectedColor = col;
        colors.pressedColor = col;
        copyTarget.colors = colors;

        Text text = copyTarget.GetComponentInChildren<Text>();
        if(text) {
            text.text = name;
            // White text is used only when all three channels are below 0.5; any channel at 0.5 or
            // above switches the text to black.
            if(col.r < 0.5f && col.g < 0.5f && col.b < 0.5f) {
                text.color = Color.white;
            } else {
                text.color = Color.black;
            }
        }

        Image classlogo = null;
        // The class icon is found by the child object name "Classlogo"; the first match wins, and
        // if none exists the icon step is skipped.
        foreach(Image image in copyTarget.GetComponentsInChildren<Image>()) {
            if(image.name == "Classlogo") {
                classlogo = image;
                break;
            }
        }
        if(classlogo) {
            if(uclass == "") {
                classlogo.gameObject.SetActive(false);
            } else {
                // Everything but the letters A to Z is stripped and the rest lowercased, so "Dark
                // Knight" loads "ClassIcons/class_icon_darkknight"; a missing sprite hides the
                // icon.
                uclass = Regex.Replace(uclass, @"[^a-z]", "", RegexOptions.IgnoreCase).ToLower();
                Sprite sprite = Resources.Load<Sprite>("ClassIcons/class_icon_" + uclass);
                if(sprite != null) {
                    classlogo.sprite = sprite;
                } else {
                    classlogo.gameObject.SetActive(false);
                }
            }
        }

        // The lambda captures slotId after it was normalised above, so the "New Avatar" button
        // opens save 0.
        copyTarget.onClick.AddListener(() => OpenSave(slotId));

        int surplus = 0;
        // fullRows is the hex ring that the position lies in, and surplus is its 1-based place
        // within that ring; position 7 gives ring 2, place 1.
        int fullRows = GetHexDistance(slotPosition, out surplus);
        float xPos = fullRows;
        int yPos = 0;
        int row = 0;
        // The loop takes surplus steps from the ring's start at (ring, 0), switching to the next
        // direction every fullRows steps. Position 1 steps once by (-0.5, 1) to x 0.5, y 1;
        // position 2 then steps by (-1, 0) to x -0.5, y 1.
        for(int i = 0; i < surplus; i++) {
            if(i >= (row + 1) * fullRows) { row++; }
            xPos += hexArray[row].x; yPos = Mathf.FloorToInt(yPos + hexArray[row].y);
        }
        // x is floored only here, so half steps add up before rounding: position 1 lands in cell
        // (0, 1) and position 2 in cell (-1, 1), both on layer 1.
        copyTarget.transform.localPosition = grid.CellToLocal(new Vector3Int(Mathf.FloorToInt(xPos), yPos, 1));
        return true;
    }

    /// <summary>
    /// How many fields do you need (comfortably) to fit a certain amount of items "spirally"?
    /// </summary>
    public int GetHexDistance(int fields)
    {
        // Ring n holds 6n fields, so positions 1 to 6 give 1, 7 to 18 give 2, and 0 or a negative
        // count gives 0.
        int distance = 0;
        while(fields > 0) {
            distance++;
            fields -= distance * 6;
        }
        return distance;
    }

    /// <summary>
    /// How many fields do you need (comfortably) to fit a certain amount of items "spirally"?<para/>
    /// You also get back the surplus fields the current row has to hold.
    /// </summary>
    public int GetHexDistance(int fields, out int surplus)
    {
        int distance = 0;
        surplus = 0;
        while(fields > 0) {
            distance++;
            // surplus keeps the count left before the last subtraction, which is the place within
            // the final ring: 7 gives ring 2 with 1 left, and 6 gives ring 1 with 6 left.
            surplus = fields;
            fields -= distance * 6;
        }
        return distance;
    }

    public void GoToOptions()
    {
        HideAllMenus();
        optionsMenu.SetActive(true);
    }
    
    public void GoToCredits()
    {
        HideAllMenus();
        creditsMenu.SetActive(true);
    }

    public void StartNewUpdate()
    {
        // Checks run in a fixed priority: an outdated app opens the download page instead of
        // updating, and nothing else happens.
        if(Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.OutdatedApp)) {
            Application.OpenURL("http://avatarbuilder.example/downloads");
            return;
        }

        // After a completed update with new cards or talents, the button reloads that data instead
        // of checking again.
        if(
            Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.UpdatedCards) ||
            Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.UpdatedTalents)
        ) {
            Singleton<CardGenerator>.Instance.RefreshData();
            return;
        }

        // A new update is not started while one is running or after a terminal failure, so
        // repeated clicks cannot start overlapping updates.
        if( !Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.Running) &&
            !Singleton<CardGenerator>.Instance.dataStatus.HasFlag(CardGenerator.UpdateStatus.TerminalFailure) ) {
            Singleton<CardGenerator>.Instance.UpdateData();
        }
    }
    
    public void EnableAutomaticUpdates()
    {
        // The flag is saved to disk before the update starts, so the choice is kept even if the
        // update fails.
        Singleton<GameManager>.Instance.gameSettings |= GameManager.Settings.AutoUpdateData;
        SaveController.SaveGameSettings();
        Singleton<CardGenerator>.Instance.UpdateData();
    }

    public void DeleteAllSaves()
    {
        // Deletion happens only through the "Yes" callback of the confirmation;
        // SaveController.DeleteSaves is passed as the method itself.
        Singleton<GameManager>.Instance.ShowConfirmation(
            "Are you sure you wish to delete all saved avatars and settings?",
            Singleton<SaveController>.Instance.DeleteSaves,
            "Yes", "No"
        );
    }

    public void GoToMain()
    {
        // Settings changed on the options screen are written to disk only when leaving it this
        // way; BackToMain switches screens without saving.
        if(optionsMenu.activeSelf) {
            SaveController.SaveGameSettings();
        }
        HideAllMenus();
        mainMenu.SetActive(true);
    }
    
    public void EnforceRulesToggle()
    {
        // DontEnforceRules is a negative flag, so when the toggle's isOn equals the bit, the two
        // disagree and the bit is flipped: isOn true with the bit set clears it.
        if(toggleEnforceRules.isOn == Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules)) {
            Singleton<GameManager>.Instance.gameSettings ^= GameManager.Settings.DontEnforceRules;
        }
    }
    
    public void HorizontalModeToggle()
    {
        if(toggleHorizontalMode.isOn == Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.NoHorizontalScreen)) {
            Singleton<GameManager>.Instance.gameSettings ^= GameManager.Settings.NoHorizontalScreen;
        }
        // Each screen mode toggle runs the same check afterwards, so at least one mode always
        // stays allowed.
        CheckScreenModes();
    }
    
    public void SquareModeToggle()
    {
        if(toggleSquareMode.isOn == Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.NoSquareScreen)) {
            Singleton<GameManager>.Instance.gameSettings ^= GameManager.Settings.NoSquareScreen;
        }
        CheckScreenModes();
    }
    
    public void VerticalModeToggle()
    {
        if(toggleVerticalMode.isOn == Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.NoVerticalScreen)) {
            Singleton<GameManager>.Instance.gameSettings ^= GameManager.Settings.NoVerticalScreen;
        }
        CheckScreenModes();
    }

    private void CheckScreenModes()
    {
        // The switch matches which of the three screen mode bits are set together.
        switch(Singleton<GameManager>.Instance.GetWindowSetting())
        {
            // When two modes are off, the toggle of the remaining mode has its component disabled,
            // so the last allowed mode cannot be switched off too.
            case GameManager.Settings.NoHorizontalScreen | GameManager.Settings.NoSquareScreen:
                toggleVerticalMode.enabled = false;
                break;
            case GameManager.Settings.NoHorizontalScreen | GameManager.Settings.NoVerticalScreen:
                toggleSquareMode.enabled = false;
                break;
            case GameManager.Settings.NoVerticalScreen | GameManager.Settings.NoSquareScreen:
                toggleHorizontalMode.enabled = false;
                break;
            // If all three modes end up off, all three bits are cleared and every toggle is
            // switched back on and enabled again.
            case GameManager.Settings.NoHorizontalScreen | GameManager.Settings.NoVerticalScreen | GameManager.Settings.NoSquareScreen:
                Singleton<GameManager>.Instance.gameSettings &= (~GameManager.Settings.NoHorizontalScreen);
                Singleton<GameManager>.Instance.gameSettings &= (~GameManager.Settings.NoVerticalScreen);
                Singleton<GameManager>.Instance.gameSettings &= (~GameManager.Settings.NoSquareScreen);
                toggleVerticalMode.isOn = true;
                toggleSquareMode.isOn = true;
                toggleHorizontalMode.isOn = true;
                toggleVerticalMode.enabled = true;
                toggleSquareMode.enabled = true;
                toggleHorizontalMode.enabled = true;
                break;
            // With zero or one mode off, every screen mode toggle is usable.
            default:
                toggleVerticalMode.enabled = true;
                toggleSquareMode.enabled = true;
                toggleHorizontalMode.enabled = true;
                break;
        }
    }
    
    public void AntiAliasingToggle()
    {
        // AntiAliasing is a positive flag, so here the bit flips when it differs from the toggle.
        if(toggleAntiAliasing.isOn != Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.AntiAliasing)) {
            Singleton<GameManager>.Instance.gameSettings ^= GameManager.Settings.AntiAliasing;
        }
        
        // The setting takes effect at once on the main camera's post-process layer, using FXAA
        // when on; the camera must have a PostProcessLayer.
        PostProcessLayer layer = Singleton<GameManager>.Instance.mainCamera.GetComponent<PostProcessLayer>();
        if(Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.AntiAliasing)) {
            layer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
        } else {
            layer.antialiasingMode = PostProcessLayer.Antialiasing.None;
        }
    }
    
    public void MuteSoundsToggle()
    {
        // Only the flag changes here; how muting is applied to playback is up to the code that
        // reads MuteSounds.
        if(toggleMuteSounds.isOn != Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.MuteSounds)) {
            Singleton<GameManager>.Instance.gameSettings ^= GameManager.Settings.MuteSounds;
        }
    }
    
    public void ChangeSoundVolume()
    {
        // Text that is not a whole number is ignored, leaving the stored and live volume
        // unchanged.
        if(!int.TryParse(volumeSetting.text, out int value)) {
            return;
        }

        // Values are clamped to 0–100, so "150" becomes 100 and "-5" becomes 0.
        if(value > 100) {
            value = 100;
        }
        if(value < 0) {
            value = 0;
        }
        // The field is rewritten only when clamping or parsing changed the text, such as "150" to
        // "100" or "007" to "7".
        if(volumeSetting.text != value.ToString()) {
            volumeSetting.text = value.ToString();
        }

        SaveController.SaveVolumeSetting(value);
        // The percentage becomes a 0–1 factor for both audio channels and the scroll sound: 40
        // gives 0.4.
        float volume = value * 0.01f;
        Singleton<GameManager>.Instance.channel1.volume = volume;
        Singleton<GameManager>.Instance.channel2.volume = volume;
        Singleton<GameManager>.Instance.scrollVolume = volume;
    }

    public void ModifyVolume(int change)
    {
        // If the field holds no number, the change is applied to the stored volume instead, so the
        // buttons still work after bad input.
        if(!int.TryParse(volumeSetting.text, out int value)) {
            value = SaveController.LoadVolumeSetting();
        }
        value += change;
        
        if(value > 100) {
            value = 100;
        }
        if(value < 0) {
            value = 0;
        }
        volumeSetting.text = value.ToString();
        // The value is already clamped here; ChangeSoundVolume parses the text again, then saves
        // the value and applies it.
        ChangeSoundVolume();
    }
    
    public void ReportIssue()
    {
        Application.OpenURL("https://avatarbuilder.example/contact/index/fromapp");
    }
    
    public void BackToMain()
    {
        // Unlike GoToMain, this switches to the main screen without saving the game settings.
        HideAllMenus();
        mainMenu.SetActive(true);
    }
}
