/*
 * Builds the Talentpicker canvas as a tree of objects made through Ui, with a TalentsPicker on the
 * root and the TalentBuilderPositioner read from that same root. Each control is created, stored
 * in a picker or positioner field, and wired with a scene call to a picker method. The popups,
 * class picker, choice window and spectra window start inactive. Ui.Serialize runs last, so every
 * serialized string, array or list still null becomes empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The Talentpicker scene: TalentsPicker on its canvas, the first-class picker, the five aptitudes, the talent
/// grid in its scroll view with the choice window, the spectra window, the name field, the xp label and the
/// instructions, every control wired to the picker's methods as the scene has them.
/// </summary>
public static class TalentpickerScene
{
	public static void Build()
	{
		// A null parent makes this object a root of the scene.
		var root = Ui.Child(null, "TalentpickerCanvas");
		var canvas = root.AddComponent<Canvas>();
		var scaler = root.AddComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(1920, 1080);
		var picker = root.AddComponent<TalentsPicker>();
		// The positioner is fetched, not added; the pos fields set below would throw if it were
		// not already on root after TalentsPicker is added.
		var pos = root.GetComponent<TalentBuilderPositioner>();
		picker.deckbuilderCanvas = canvas;
		picker.scaler = scaler;

		var main = Ui.Child(root, "TalentPicker");
		picker.talentPicker = main;
		pos.deckbuilderButton = Ui.Button(main, "Deckbuilder", "Deck builder", picker.GoToDeckbuilder).Rect();
		pos.menuButton = Ui.Button(main, "Menu", "Menu", picker.ReturnToMenu).Rect();
		pos.playButton = Ui.Button(main, "Play", "Play", picker.GoToPlay).Rect();
		pos.importAvatar = Ui.Button(main, "ImportAvatar", "Import avatar", picker.ImportSave).Rect();
		pos.exportAvatar = Ui.Button(main, "ExportAvatar", "Export avatar", picker.ExportCurrentSave).Rect();
		pos.deleteButton = Ui.Button(main, "DeleteAvatar", "Delete avatar", picker.DeleteSave).Rect();
		pos.instructionsToggle = Ui.Button(main, "Instructions", "Instructions", picker.ToggleInstructions).Rect();
		// nameField is declared first so the lambda can capture it; the lambda only runs at end of
		// edit, after the assignment, and passes the field's Text, not the edited string.
		InputField nameField = null;
		nameField = Ui.Input(main, "AvatarName", "", _ => picker.ChangeAvatarName(nameField.textComponent));
		picker.characterNameFieldTalents = nameField;
		pos.avatarNameField = nameField.Rect();

		// Created inactive; the Instructions button and its own Close button both call
		// ToggleInstructions.
		picker.talentPickerInstructions = Ui.Child(main, "InstructionsPopup", false);
		Ui.Text(picker.talentPickerInstructions, "InstructionsText", "Click a taken talent to see the talents it leads to, then click one of them to take it. "
			+ "The filters show only (green) or hide (red) a type of talent. Spend the 3 aptitude points with the arrows.");
		Ui.Button(picker.talentPickerInstructions, "InstructionsClose", "Close", picker.ToggleInstructions);
		pos.instructionsPopup = picker.talentPickerInstructions.Rect();

		var classPicker = Ui.Child(main, "ClassPicker", false);
		picker.firstLoadClassPicker = classPicker;
		pos.firstLoadSetupArea = classPicker.Rect();
		Ui.Text(classPicker, "ClassPickerText", "Choose the first class of your avatar.");
		Ui.Button(classPicker, "PickAdventurer", "Adventurer", picker.PickFirstClassAdventurer);
		Ui.Button(classPicker, "PickAthlete", "Athlete", picker.PickFirstClassAthlete);
		Ui.Button(classPicker, "PickCaptain", "Captain", picker.PickFirstClassCaptain);
		Ui.Button(classPicker, "PickDetective", "Detective", picker.PickFirstClassDetective);
		Ui.Button(classPicker, "PickDiplomat", "Diplomat", picker.PickFirstClassDiplomat);
		Ui.Button(classPicker, "PickScholar", "Scholar", picker.PickFirstClassScholar);
		Ui.Button(classPicker, "PickTactician", "Tactician", picker.PickFirstClassTactician);

		// Entries are in Physical, Social, Mental, Magical, Wealth order, and the indices 0 to 4
		// below depend on that order.
		picker.aptitudeDisplays = new[]
		{
			MakeAptitude(main, Aptitude.AptitudeType.Physical, picker.AddPhysicalAptitude, picker.RemovePhysicalAptitude),
			MakeAptitude(main, Aptitude.AptitudeType.Social, picker.AddSocialAptitude, picker.RemoveSocialAptitude),
			MakeAptitude(main, Aptitude.AptitudeType.Mental, picker.AddMentalAptitude, picker.RemoveMentalAptitude),
			MakeAptitude(main, Aptitude.AptitudeType.Magical, picker.AddMagicalAptitude, picker.RemoveMagicalAptitude),
			MakeAptitude(main, Aptitude.AptitudeType.Wealth, picker.AddWealthAptitude, picker.RemoveWealthAptitude),
		};
		pos.physicalAptitude = picker.aptitudeDisplays[0].Rect();
		pos.socialAptitude = picker.aptitudeDisplays[1].Rect();
		pos.mentalAptitude = picker.aptitudeDisplays[2].Rect();
		pos.magicalAptitude = picker.aptitudeDisplays[3].Rect();
		pos.wealthAptitude = picker.aptitudeDisplays[4].Rect();

		var xp = Ui.Child(main, "ExperienceCounter");
		pos.experienceCounter = xp.Rect();
		picker.xpLabel = Ui.Text(xp, "XpLabel", "0 xp");

		var area = Ui.Child(main, "TalentsArea");
		pos.talentsArea = area.Rect();
		// The viewport is a child of the scroll view and the content a child of the viewport; the
		// grid sits in the content, so it scrolls.
		var view = Ui.Child(area, "TalentScrollView").AddComponent<ScrollRect>();
		view.viewport = Ui.Rect(view.gameObject, "Viewport");
		view.viewport.sizeDelta = new Vector2(1400f, 800f);
		view.content = Ui.Rect(view.viewport.gameObject, "Content");
		picker.talentScrollView = view;
		var grid = Ui.Child(view.content.gameObject, "TalentsGrid").AddComponent<Grid>();
		// Each grid cell is 150 by 130 units.
		grid.cellSize = new Vector3(150f, 130f, 0f);
		picker.talentsGrid = grid;
		// A null label gives this button no Text child.
		picker.selectedTalentPointer = Ui.Button(area, "SelectedTalentPointer", null, picker.FocusOnSelectedTalent);

		// The choice window sits on the grid: the offered talents are placed at its slots.
		var choices = Ui.Child(grid.gameObject, "TalentChoiceWindow", false);
		picker.talentChoiceWindow = choices.transform;
		// Slot x positions use (i - 1.5) * 150, so the four slots sit at -225, -75, 75 and 225;
		// the 1.5 centres only a count of 4.
		const int slots = 4;
		picker.talentChoiceSlots = Ui.Many(choices, "ChoiceSlot", slots, (p, n) => (Transform)Ui.Rect(p, n));
		// Labels are Image objects made inactive.
		picker.talentChoiceSlotLabels = Ui.Many(choices, "ChoiceSlotLabel", slots, (p, n) => Ui.Image(p, n, null, false).gameObject);
		for (int i = 0; i < slots; i++)
		{
			picker.talentChoiceSlots[i].localPosition = new Vector3((i - 1.5f) * 150f, 0f, 0f);
			// Each label sits 80 units below its slot, at the same x.
			picker.talentChoiceSlotLabels[i].transform.localPosition = new Vector3((i - 1.5f) * 150f, -80f, 0f);
			Ui.Text(picker.talentChoiceSlotLabels[i], "Text", "+0");
		}
		// The two buttons move the offered choices by one step back or forward.
		Ui.Button(choices, "ChoicesPrevious", "<", () => picker.ScrollTalentWindowChoices(-1));
		Ui.Button(choices, "ChoicesNext", ">", () => picker.ScrollTalentWindowChoices(1));
		Ui.Button(choices, "RemoveTalent", "Remove talent", picker.RequestRemoveSelectedTalent);
		var filters = Ui.Child(choices, "Filters");
		// Each filter button passes its own Image to the picker's toggle call.
		Filter(filters, "Physical", picker.ToggleTalentChoiceFilterPhysical);
		Filter(filters, "Social", picker.ToggleTalentChoiceFilterSocial);
		Filter(filters, "Mental", picker.ToggleTalentChoiceFilterMental);
		Filter(filters, "Magic", picker.ToggleTalentChoiceFilterMagic);
		Filter(filters, "Specialisation", picker.ToggleTalentChoiceFilterSpecialisation);
		Filter(filters, "Title", picker.ToggleTalentChoiceFilterTitle);
		Filter(filters, "GrantsPower", picker.ToggleTalentChoiceFilterGrantsPower);
		Filter(filters, "Skill", picker.ToggleTalentChoiceFilterSkill);
		Filter(filters, "Class", picker.ToggleTalentChoiceFilterClass);
		Filter(filters, "CardValueNode", picker.ToggleTalentChoiceFilterCardValueNode);
		Filter(filters, "AptitudeIncrease", picker.ToggleTalentChoiceFilterAptitudeIncrease);
		Filter(filters, "SubAptitude", picker.ToggleTalentChoiceFilterSubAptitude);
		Filter(filters, "BossCardNode", picker.ToggleTalentChoiceFilterBossCardNode);
		Filter(filters, "SpecialisationNode", picker.ToggleTalentChoiceFilterSpecialisationNode);
		Filter(filters, "Capstone", picker.ToggleTalentChoiceFilterCapstone);

		// Starts inactive; SpectraCancel calls CancelSpectraWindow.
		var spectra = Ui.Child(main, "SpectraWindow", false);
		picker.spectraChoiceWindow = spectra;
		pos.spectraChoiceWindow = spectra.Rect();
		Ui.Text(spectra, "SpectraText", "Choose a spectra to start.");
		picker.spectraDisplayField = Ui.Child(spectra, "SpectraField");
		Ui.Button(spectra, "SpectraCancel", "Cancel", picker.CancelSpectraWindow);

		// This has to run after every field is set, because Serialize only replaces values that
		// are still null.
		Ui.Serialize(root);
	}

	/// <summary>An Aptitude display named after its type, with its value text and its up and down buttons.</summary>
	static Aptitude MakeAptitude(GameObject parent, Aptitude.AptitudeType type, UnityAction up, UnityAction down)
	{
		// Names come from the enum value, so Physical gives "PhysicalAptitude", "PhysicalLabel",
		// "PhysicalValue", "PhysicalUp" and "PhysicalDown".
		var go = Ui.Child(parent, type + "Aptitude");
		var aptitude = go.AddComponent<Aptitude>();
		aptitude.type = type;
		Ui.Text(go, type + "Label", type.ToString());
		// The shown value starts at "1".
		aptitude.valueDisplay = Ui.Text(go, type + "Value", "1");
		aptitude.valueUp = Ui.Button(go, type + "Up", "+", up);
		aptitude.valueDown = Ui.Button(go, type + "Down", "-", down);
		return aptitude;
	}

	/// <summary>A type filter button that hands its own Image to the picker's filter call.</summary>
	static void Filter(GameObject parent, string type, UnityAction<Image> call)
	{
		// A null call keeps Ui.Button from adding a scene call. The call is added below, once the
		// button's Image is known.
		var button = Ui.Button(parent, "Filter" + type, type, null);
		var image = button.GetComponent<Image>();
		// The Image is captured once, so every click hands the picker that same Image.
		button.onClick.AddSceneCall(() => call(image));
	}
}
