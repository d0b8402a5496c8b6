/*
 * Holds references, set in the Unity inspector, to the RectTransforms of the talent and avatar
 * screen: its navigation buttons, avatar name, import and export buttons, instructions, class
 * picker, talent tree, experience counter, five aptitude displays, delete button and spectra
 * choice window. It declares no methods, so by itself it moves nothing and only keeps these
 * references for code that reads its public fields.
 */
using UnityEngine;

public class TalentBuilderPositioner : MonoBehaviour
{
	/// <summary>
	/// Unity draws this header once, above the first field, so all eighteen references appear under
	/// one "General" heading in the inspector.
	/// </summary>
	[Header("General")]
	[Tooltip("The Deck Builder Button")] public RectTransform deckbuilderButton;
	[Tooltip("The Menu Button")] public RectTransform menuButton;
	[Tooltip("The Play Button")] public RectTransform playButton;
	[Tooltip("the Avatar Name text field")] public RectTransform avatarNameField;
	[Tooltip("The Import Avatar Button")] public RectTransform importAvatar;
	[Tooltip("The Export current Avatar Button")] public RectTransform exportAvatar;
	[Tooltip("The Instructions Toggle Button")] public RectTransform instructionsToggle;
	[Tooltip("The Instructions Popup")] public RectTransform instructionsPopup;
	[Tooltip("The class picker shown when a new avatar has no class yet")] public RectTransform firstLoadSetupArea;
	[Tooltip("The area holding the talent tree")] public RectTransform talentsArea;
	[Tooltip("The object displaying the experience spent on talents")] public RectTransform experienceCounter;
	[Tooltip("The Physical aptitude display")] public RectTransform physicalAptitude;
	[Tooltip("The Social aptitude display")] public RectTransform socialAptitude;
	[Tooltip("The Mental aptitude display")] public RectTransform mentalAptitude;
	[Tooltip("The Magical aptitude display")] public RectTransform magicalAptitude;
	[Tooltip("The Wealth aptitude display")] public RectTransform wealthAptitude;
	[Tooltip("The Delete Avatar Button")] public RectTransform deleteButton;
	[Tooltip("The window for picking a spectra talent")] public RectTransform spectraChoiceWindow;
}
