/*
 * Holds references to the menu scene's UI elements as public RectTransform fields. Unity
 * serializes these fields, so each one is set by assigning an object to it in the Inspector. The
 * class declares no methods and moves nothing itself, so any field left unassigned stays null for
 * whatever code reads it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Positions the Menu UI elements.
/// </summary>

public class MenuPositioner : MonoBehaviour
{
    [Tooltip("The Exit button (which closes the game).")]
    public RectTransform exit;
    [Tooltip("The PelbeLio Games Logo (no functionality).")]
    public RectTransform HSGLogo;
    [Tooltip("The Update button.")]
    public RectTransform updateButton;
    [Tooltip("The area that holds the saves and the instructions toggle / FoF logo.")]
    public RectTransform saveArea;
    [Tooltip("The instruction popup, including settings.")]
    public RectTransform instructionsPopup;
    [Tooltip("The button for switching to options menu.")]
    public RectTransform optionsButton;
    [Tooltip("The button for switching to credits menu.")]
    public RectTransform creditsButton;
    /// <summary>
    /// The options and credits screens each have their own return button, so there are two separate
    /// references that both lead back to the main menu.
    /// </summary>
    [Tooltip("The button for switching (back) to main menu from the options menu.")]
    public RectTransform mainMenuButton;
    [Tooltip("The button for switching (back) to main menu from the credits menu.")]
    public RectTransform mainMenuButtonCredits;
    [Tooltip("Header text for options screen.")]
    public RectTransform optionsHeader;
    [Tooltip("Delete all save data button.")]
    public RectTransform deleteSaveDataButton;
    /// <summary>
    /// The options controls are typed as RectTransform rather than Toggle or Slider, so code
    /// reading them gets their layout rectangle and needs GetComponent to reach the control's
    /// value.
    /// </summary>
    [Tooltip("Enforce rules options toggle.")]
    public RectTransform enforceRulesToggle;
    [Tooltip("Screen mode options toggles.")]
    public RectTransform screenModeToggles;
    [Tooltip("Anti-Aliasing options toggle.")]
    public RectTransform antiAliasingToggle;
    [Tooltip("Mute sounds options toggle.")]
    public RectTransform muteSoundsToggle;
    [Tooltip("Volume control input.")]
    public RectTransform volumeControl;
    [Tooltip("Credits text area.")]
    public RectTransform creditsText;
    [Tooltip("Button to report bugs.")]
    public RectTransform reportButton;
}
