using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Game state for the talent screen. It lays out the taken talents of the avatar on a hex grid and
/// offers the untaken connections of the selected talent in a scrollable choice window. It also
/// handles the first class, spectra and aptitude choices.
/// </summary>
[RequireComponent(typeof(TalentBuilderPositioner))]
public class TalentsPicker : MonoBehaviour, IState
{
    public Canvas deckbuilderCanvas;
    public CanvasScaler scaler;
    private TalentBuilderPositioner talents; // The talentsPositioner assigned in Start()

    public GameObject talentPicker;
    public ScrollRect talentScrollView;
    public Transform talentChoiceWindow;
    public Transform[] talentChoiceSlots;
    public GameObject[] talentChoiceSlotLabels;
    public GameObject talentPickerInstructions;
    public GameObject firstLoadClassPicker; // The special window that is activated after the first load when choosing a class. Normally not active.
    public Aptitude[] aptitudeDisplays; // The Aptitude elements that lets you add/remove aptitude points.
    public Text xpLabel; // The graphic field with the current amount of XP spent on talents
    public Grid talentsGrid;
    public Button selectedTalentPointer;
    public GameObject spectraChoiceWindow; // The window that lets you pick a specialisation.
    public GameObject spectraDisplayField; // The parent of the Spectra display panels. The spectra talents appear here.
    public InputField characterNameFieldTalents;
    
    /// <summary>
    /// Layout grid indexed [y][x], with rows of varying length. 0 is empty, a positive value is the
    /// id of the talent placed there, and a negative value is a bridge cell of the parent whose id
    /// it negates.
    /// </summary>
    [HideInInspector]
    public List<List<int>> positionsGrid = new List<List<int>>();
    [HideInInspector]
    public Talent selectedTalent; // The currently selected talent.
    private Vector2[] gridMovement = new Vector2[6];
    private Talent adventurerID = null; // Fetches the Adventurer talent if found.
    private Talent athleteID = null; // Fetches the Athlete talent if found.
    private Talent captainID = null; // Fetches the Captain talent if found.
    private Talent detectiveID = null; // Fetches the Detective talent if found.
    private Talent diplomatID = null; // Fetches the Diplomat talent if found.
    private Talent scholarID = null; // Fetches the Scholar talent if found.
    private Talent tacticianID = null; // Fetches the Tactician talent if found.
    private int talentChoiceOffset; // The scroll offset of the Talent Choice list
    private int talentsBehindOffset; // If left over talents are adjected, this needs correction
    /// <summary>
    /// One id per choice slot; 0 marks an empty slot.
    /// </summary>
    private int[] talentChoiceSlotTalentID; // The IDs of the talents populating the Talent Choice list
    /// <summary>
    /// Positive filter: an offered talent needs every flag set here. 0 turns it off.
    /// </summary>
    private Talent.TalentType choiceFilter = 0; // The type to filter for in the Talent Choice list
    /// <summary>
    /// Negative filter: an offered talent with any flag set here is hidden.
    /// </summary>
    private Talent.TalentType negativeChoiceFilter = 0; // The type to filter out in the Talent Choice list
    private List<Talent> tinyTalentList = new List<Talent>(); // The smaller talents with card values below the main choice talent
    private Talent currentSpectraNode; // The spectra talent we're considering from the node list
    private bool avatarHasMagic = false; // Does this avatar have the 'Magic' talent type
    private bool preserveAvatar = true; // Whether the avatar is saved on exit.

    // Start is called before the first frame update
    void Start()
    {
        talents = GetComponent<TalentBuilderPositioner>();
        GameManager.ChangeState(this);

        // Hex neighbour steps in ring order, used by ReserveTalentPosition to walk around a
        // parent. Each step moves a full column sideways, or half a column together with one row.
        // The six steps sum to zero, so six runs of equal length trace a closed ring.
        gridMovement[0] = new Vector2(-0.5f, 1.0f);
        gridMovement[1] = new Vector2(-1.0f, 0);
        gridMovement[2] = new Vector2(-0.5f, -1.0f);
        gridMovement[3] = new Vector2(0.5f, -1.0f);
        gridMovement[4] = new Vector2(1.0f, 0);
        gridMovement[5] = new Vector2(0.5f, 1.0f);
    }

    /// <summary>
    /// Runs on entering the talent screen. Each Class talent is linked to its field by lower-cased
    /// title, and the firstClass is marked as taken. Every class whose flag is set is made sure to
    /// be in avatarTalents. With no class flag set, the class picker is shown instead of the tree.
    /// </summary>
    public void Enter()
    {
        deckbuilderCanvas.worldCamera = Camera.main;
        deckbuilderCanvas.planeDistance = 9.5f;
        talentPicker.SetActive(true);
        selectedTalentPointer.gameObject.SetActive(false);
        talentPickerInstructions.SetActive(false);
        spectraChoiceWindow.SetActive(false);
        characterNameFieldTalents.text = Singleton<GameManager>.Instance.avatarName;
        preserveAvatar = true; // Override the default where the avatar data is removed when you hit the back button.

        foreach (Talent t in GetTalentsByType(Talent.TalentType.Class))
        {
            switch (t.title.ToLower())
            {
                default:
                    break;
                case "adventurer":
                    adventurerID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "adventurer") Singleton<GameManager>.Instance.classAdventurer = true;
                    // The Contains check keeps a class from being added twice when Enter runs
                    // again.
                    if (Singleton<GameManager>.Instance.classAdventurer && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
                case "athlete":
                    athleteID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "athlete") Singleton<GameManager>.Instance.classAthlete = true;
                    if (Singleton<GameManager>.Instance.classAthlete && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
                case "captain":
                    captainID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "captain") Singleton<GameManager>.Instance.classCaptain = true;
                    if (Singleton<GameManager>.Instance.classCaptain && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
                case "detective":
                    detectiveID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "detective") Singleton<GameManager>.Instance.classDetective = true;
                    if (Singleton<GameManager>.Instance.classDetective && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
                case "diplomat":
                    diplomatID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "diplomat") Singleton<GameManager>.Instance.classDiplomat = true;
                    if (Singleton<GameManager>.Instance.classDiplomat && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
                case "scholar":
                    scholarID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "scholar") Singleton<GameManager>.Instance.classScholar = true;
                    if (Singleton<GameManager>.Instance.classScholar && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
                case "tactician":
                    tacticianID = t;
                    if (Singleton<GameManager>.Instance.firstClass.ToLower() == "tactician") Singleton<GameManager>.Instance.classTactician = true;
                    if (Singleton<GameManager>.Instance.classTactician && !Singleton<GameManager>.Instance.avatarTalents.Contains(t)) Singleton<GameManager>.Instance.avatarTalents.Add(t);
                    break;
            }
        }

        CardManager.ReturnCardsToDeck(false);
        foreach (Card card in CardManager.pool)
        {
            card.ToggleShowHide(false);
            card.Turn(false);
        }
        Singleton<GameManager>.Instance.ToggleInstructions(talentPickerInstructions,false);
        talentChoiceSlotTalentID = new int[talentChoiceSlots.Length];
        for (int i = 0; i < talentChoiceSlotTalentID.Length; i++) talentChoiceSlotTalentID[i] = 0;

        // If no class is chosen, then start the class picker
        if (Singleton<GameManager>.Instance.classAdventurer ||
            Singleton<GameManager>.Instance.classAthlete ||
            Singleton<GameManager>.Instance.classCaptain ||
            Singleton<GameManager>.Instance.classDetective ||
            Singleton<GameManager>.Instance.classDiplomat ||
            Singleton<GameManager>.Instance.classScholar ||
            Singleton<GameManager>.Instance.classTactician)
            {
                FirstPickDone();
            } else
            {
                firstLoadClassPicker.SetActive(true);
                for (int i = 0; i < aptitudeDisplays.Length; i++)
                {
                    if (aptitudeDisplays[i]) aptitudeDisplays[i].gameObject.SetActive(false);
                }
                talents.talentsArea.gameObject.SetActive(false);
                talents.experienceCounter.gameObject.SetActive(false);
            }
    }
    
    /// <summary>
    /// Copies the layout of each matching element from the CanvasPositioner. Elements missing on
    /// either side are skipped by CopyRectValues.
    /// </summary>
    public void PositionObjects(CanvasPositioner positions){
        if (talents==null) {
            Debug.LogWarning("the menuPositioner object of the Menu was null.");
            return;
        }
        if (positions.talents==null){
            Debug.LogWarning("the menuPositioner object of the CanvasPositioner was null.");
            return;
        }

        // Adjust the scaling
        scaler.matchWidthOrHeight = positions.scaler.matchWidthOrHeight;
        scaler.referenceResolution = positions.scaler.referenceResolution;
        
        // Move the elements
        CopyRectValues(positions.talents.deckbuilderButton,talents.deckbuilderButton);
        CopyRectValues(positions.talents.menuButton,talents.menuButton);
        CopyRectValues(positions.talents.playButton,talents.playButton);
        CopyRectValues(positions.talents.avatarNameField,talents.avatarNameField);
        CopyRectValues(positions.talents.importAvatar,talents.importAvatar);
        CopyRectValues(positions.talents.exportAvatar,talents.exportAvatar);
        CopyRectValues(positions.talents.instructionsToggle,talents.instructionsToggle);
        CopyRectValues(positions.talents.instructionsPopup,talents.instructionsPopup);
        CopyRectValues(positions.talents.firstLoadSetupArea,talents.firstLoadSetupArea);
        CopyRectValues(positions.talents.talentsArea,talents.talentsArea);
        CopyRectValues(positions.talents.experienceCounter,talents.experienceCounter);
        CopyRectValues(positions.talents.physicalAptitude,talents.physicalAptitude);
        CopyRectValues(positions.talents.socialAptitude,talents.socialAptitude);
        CopyRectValues(positions.talents.mentalAptitude,talents.mentalAptitude);
        CopyRectValues(positions.talents.magicalAptitude,talents.magicalAptitude);
        CopyRectValues(positions.talents.wealthAptitude,talents.wealthAptitude);
        CopyRectValues(positions.talents.deleteButton,talents.deleteButton);
        CopyRectValues(positions.talents.spectraChoiceWindow,talents.spectraChoiceWindow);
        
        UpdateAllCardLines();
    }
    
    private void CopyRectValues(RectTransform source,RectTransform destination){
        if (source == null) return;
        if (destination == null) return;
        destination.anchorMin = source.anchorMin;
        destination.anchorMax = source.anchorMax;
        destination.anchoredPosition = source.anchoredPosition;
        destination.sizeDelta = source.sizeDelta;
        // The world position is set last, so it decides where the element ends up over the
        // anchored position copied above.
        destination.position = source.position;
        destination.localScale = source.localScale;
    }

    /// <summary>
    /// Leaves the talent screen. Every talent moves back under the GameManager hidden, deck values
    /// are recalculated, and the avatar is saved unless it was just deleted.
    /// </summary>
    public void Exit()
    {
        Singleton<GameManager>.Instance.ToggleLoadingScreen(true);
        if (selectedTalent!=null) selectedTalent.OnDeselect();
        selectedTalent = null;
        currentSpectraNode = null;
        talentPicker.SetActive(false);
        talentPickerInstructions.SetActive(false);
        foreach (Talent t in Singleton<GameManager>.Instance.allTalents)
        {
            t.transform.SetParent(Singleton<GameManager>.Instance.transform);
            t.gameObject.SetActive(false);
        }
        Singleton<GameManager>.Instance.RecalculateDeckValues();
        // preserveAvatar is false only after ConfirmDeleteSave, and Enter sets it back to true.
        if (preserveAvatar) SaveController.Save();
    }

    public void DoUpdate()
    {
        if (Input.touchSupported && Input.touchCount == 2)
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Change of the distance between both touches, relative to the previous frame's distance.
            float prevTouchDistance = ((touchZero.position - touchZero.deltaPosition) - (touchOne.position - touchOne.deltaPosition)).magnitude;
            // Pinch zoom: the change in finger distance, relative to the distance last frame, is
            // added to the scale. Fingers moving from 200 to 220 apart add 0.1. Each axis stays
            // between 0.1 and 10.
            float deltaMagnitudeDiff = ((touchZero.position - touchOne.position).magnitude - prevTouchDistance) / prevTouchDistance;

            // Adjust the Scale of the talents by that amount.
            talentScrollView.content.localScale = new Vector3(
                Mathf.Clamp(talentScrollView.content.localScale.x + deltaMagnitudeDiff, 0.1f, 10),
                Mathf.Clamp(talentScrollView.content.localScale.y + deltaMagnitudeDiff, 0.1f, 10),
                Mathf.Clamp(talentScrollView.content.localScale.z + deltaMagnitudeDiff, 0.1f, 10)
            );
        }
    }

    public void ActivateCard(Card card)
    {
        Singleton<GameManager>.Instance.ShowAlert("Where did you find a card? You certainly are talented.");
    }
    
    public string ActionDisplayCard(Card card)
    {
        return "No action";
    }

    public void UpdateAllCardLines() // Only makes sense in the play screen
    {
        
    }

    [EnumAction(typeof(GameManager.DefaultSounds))]
    public void PlayDefaultSound(int sound)
    {
        Singleton<GameManager>.Instance.PlayDefaultSound((GameManager.DefaultSounds)sound);
    }
    
    public void ToggleInstructions()
    {
        Singleton<GameManager>.Instance.ToggleInstructions(talentPickerInstructions,!talentPickerInstructions.activeInHierarchy);
    }

    public void ExportCurrentSave()
    {
        Singleton<GameManager>.Instance.ExportCurrentSave();
    }

    public void ImportSave()
    {
        Singleton<GameManager>.Instance.ImportSave();
    }
    
    public void ChangeAvatarName(Text newName)
    {
        Singleton<GameManager>.Instance.avatarName = newName.text;
    }

    public void DeleteSave()
    {
        Singleton<GameManager>.Instance.ShowConfirmation("Are you sure you wish to delete this avatar?",ConfirmDeleteSave,"Yes","No");
    }
    public void ConfirmDeleteSave()
    {
        // Stops Exit from saving the avatar back into the deleted slot.
        preserveAvatar = false;
        Singleton<SaveController>.Instance.DeleteCurrentSlot();
    }

    // This fetches the Captain talent. If this is not available, the program gets mad.
    public void PickFirstClassCaptain()
    {
        // Called from the first load class picker. It alerts and stops when Enter found no Captain
        // talent. Otherwise it adds the talent once, sets the flag and firstClass, and opens the
        // tree. The other PickFirstClass methods follow the same steps.
        if (captainID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Captain class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(captainID))
        {
            captainID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(captainID);
        }
        Singleton<GameManager>.Instance.classCaptain = true;
        Singleton<GameManager>.Instance.firstClass = "Captain";
        FirstPickDone();
    }

    // This fetches the Detective talent. If this is not available, the program gets mad.
    public void PickFirstClassDetective()
    {
        if (detectiveID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Detective class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(detectiveID))
        {
            detectiveID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(detectiveID);
        }
        Singleton<GameManager>.Instance.classDetective = true;
        Singleton<GameManager>.Instance.firstClass = "Detective";
        FirstPickDone();
    }

    // This fetches the Scholar talent. If this is not available, the program gets mad.
    public void PickFirstClassScholar()
    {
        if (scholarID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Scholar class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(scholarID))
        {
            scholarID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(scholarID);
        }
        Singleton<GameManager>.Instance.classScholar = true;
        Singleton<GameManager>.Instance.firstClass = "Scholar";
        FirstPickDone();
    }

    // This fetches the Tactician talent. If this is not available, the program gets mad.
    public void PickFirstClassTactician()
    {
        if (tacticianID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Tactician class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(tacticianID))
        {
            tacticianID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(tacticianID);
        }
        Singleton<GameManager>.Instance.classTactician = true;
        Singleton<GameManager>.Instance.firstClass = "Tactician";
        FirstPickDone();
    }

    // This fetches the Athlete talent. If this is not available, the program gets mad.
    public void PickFirstClassAthlete()
    {
        if (athleteID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Athlete class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(athleteID))
        {
            athleteID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(athleteID);
        }
        Singleton<GameManager>.Instance.classAthlete = true;
        Singleton<GameManager>.Instance.firstClass = "Athlete";
        FirstPickDone();
    }

    // This fetches the Adventurer talent. If this is not available, the program gets mad.
    public void PickFirstClassAdventurer()
    {
        if (adventurerID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Adventurer class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(adventurerID))
        {
            adventurerID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(adventurerID);
        }
        Singleton<GameManager>.Instance.classAdventurer = true;
        Singleton<GameManager>.Instance.firstClass = "Adventurer";
        FirstPickDone();
    }

    // This fetches the Diplomat talent. If this is not available, the program gets mad.
    public void PickFirstClassDiplomat()
    {
        if (diplomatID == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("Unable to select Diplomat class. Talent not found.");
            return;
        }
        if (!Singleton<GameManager>.Instance.avatarTalents.Contains(diplomatID))
        {
            diplomatID.preservedParent = 0; // Thanks to this, free talents won't count towards the experiencing.
            Singleton<GameManager>.Instance.avatarTalents.Add(diplomatID);
        }
        Singleton<GameManager>.Instance.classDiplomat = true;
        Singleton<GameManager>.Instance.firstClass = "Diplomat";
        FirstPickDone();
    }

    // This is called when the first class is picked to activate the talent picker.
    public void FirstPickDone()
    {
        // Switches from the class picker to the tree: shows and recalculates the aptitudes, hides
        // the choice window and lays out the tree.
        firstLoadClassPicker.SetActive(false);
        for (int i = 0; i < aptitudeDisplays.Length; i++)
        {
            if (aptitudeDisplays[i])
            {
                aptitudeDisplays[i].gameObject.SetActive(true);
                aptitudeDisplays[i].Recalculate();
            }
        }
        talents.talentsArea.gameObject.SetActive(true);
        talents.experienceCounter.gameObject.SetActive(true);
        talentChoiceWindow.gameObject.SetActive(false);
        RefreshTalents();
    }

    public Talent GetTalentByTitle(string title)
    {
        Talent returnMe = null;
        foreach(Talent t in Singleton<GameManager>.Instance.allTalents) if (t.title == title)
        {
            returnMe = t;
            break;
        }
        return returnMe;
    }
    public Talent GetTalentByID(int ID)
    {
        Talent returnMe = null;
        // The first match wins; the result is null when the id is unknown.
        foreach (Talent t in Singleton<GameManager>.Instance.allTalents) if (t.id == ID)
        {
            returnMe = t;
            break;
        }
        return returnMe;
    }

    public List<Talent> GetTalentsByType(Talent.TalentType needle)
    {
        List<Talent> returnMe = new List<Talent>();
        // HasFlag needs every bit of needle; with Undefined (0), every talent matches.
        foreach (Talent t in Singleton<GameManager>.Instance.allTalents) if (t.type.HasFlag(needle)) returnMe.Add(t);
        return returnMe;
    }

    // Returns the number of connections this talent has.
    // The bool decides whether to calculate the connections that are already picked by the player; 'true' means calculate picked nodes; 'false' calculates unpicked nodes.
    public int GetNumberOfTalentConnections(Talent needle, bool picked)
    {
        // An id listed in several connection arrays is counted once per array. A spectra node also
        // counts every spectra start node in allTalents.
        int connectionTotal = 0;
        foreach (int t in needle.simpleConnections)
        {
            Talent checkMe = GetTalentByID(t);
            if (checkMe == null) continue;
            // On picked or unpicked nodes, increase connections.
            if (Singleton<GameManager>.Instance.avatarTalents.Contains(checkMe) == picked) connectionTotal += 1;
        }
        foreach (int t in needle.oneWayConnections)
        {
            Talent checkMe = GetTalentByID(t);
            if (checkMe == null) continue;
            // On picked or unpicked nodes, increase connections.
            if (Singleton<GameManager>.Instance.avatarTalents.Contains(checkMe) == picked) connectionTotal += 1;
        }
        foreach (int t in needle.choiceConnections)
        {
            Talent checkMe = GetTalentByID(t);
            if (checkMe == null) continue;
            // On picked or unpicked nodes, increase connections.
            if (Singleton<GameManager>.Instance.avatarTalents.Contains(checkMe) == picked) connectionTotal += 1;
        }
        // If it's a SpectraNode, apply a possible connection to a SpectraStartNode as well.
        if (needle.type.HasFlag(Talent.TalentType.SpectraNode))
        {
            foreach (Talent t in Singleton<GameManager>.Instance.allTalents)
            {
                if (!t.type.HasFlag(Talent.TalentType.SpectraStartNode)) continue;
                if (t == null) continue;
                // On picked or unpicked nodes, increase connections.
                if (Singleton<GameManager>.Instance.avatarTalents.Contains(t) == picked) connectionTotal += 1;
            }
        }
        return connectionTotal;
    }

    /// <summary>
    /// Rebuilds the whole tree view from avatarTalents. Every talent is reset and parked hidden
    /// under the GameManager, and the XP is recounted. The taken talents are then laid out from the
    /// starting class and the grid is centred on cell 0.
    /// </summary>
    public void RefreshTalents()
    {
        // Reset the talent memory - the ordered lists of unlocked talents.
        foreach(List<int> row in positionsGrid) row.Clear();
        positionsGrid.Clear();
        foreach (Talent t in Singleton<GameManager>.Instance.allTalents)
        {
            t.gridX = 0;
            t.gridY = 0;
            t.connectedNodes = 0;
            t.totalChoices = 0;
            t.transform.SetParent(Singleton<GameManager>.Instance.transform);
            t.gameObject.SetActive(false);
        }
        // Now find the adventurer node.
        Talent adventurerNode = null;
        int numShared = 0;
        int numCapstones = 0;
        int totalXP = 0;
        // XP cost: the first class found is free and each further class costs one more than the
        // one before (2, 3, ...). Capstones cost 1, 2, 3 in order, spectra start nodes are
        // skipped, and every other talent costs 1. For example, two classes, two capstones and
        // four others give 2 + 3 + 4 = 9 xp.
        foreach (Talent t in Singleton<GameManager>.Instance.avatarTalents)
        {
            if (t.type.HasFlag(Talent.TalentType.Class))
            {
                if (adventurerNode == null) // Take the first found class node as the adventurer node.
                {
                    adventurerNode = t;
                }
                else // If another class is found, up the base experience to reflect multiclassing
                {
                    totalXP += (1 + numShared);
                }
                // The class named by firstClass becomes the root even when another class comes
                // first in the list. Which class is free depends only on list order.
                if (t.title.ToLower() == Singleton<GameManager>.Instance.firstClass.ToLower()) adventurerNode = t; // If we find the character's original class, take it as the adventurer node.
                numShared++;
            }
            else if (t.type.HasFlag(Talent.TalentType.Capstone))
            {
                totalXP += (1 + numCapstones);
                numCapstones++;
            }
            else if (t.type.HasFlag(Talent.TalentType.SpectraStartNode))
            {
                continue; // Ignore spectra cost and deal with those later.
            }
            else
            {
                totalXP += 1;
            }
        }
        if (adventurerNode == null)
        {
            Singleton<GameManager>.Instance.ShowAlert("No starting class found in talents.");
            return;
        }
        xpLabel.text = totalXP.ToString() + " xp";
        List<int> allReserved = new List<int>();
        allReserved = ReserveTalentPosition(adventurerNode, null, allReserved);
        // A null result means some talent found no free cell. avatarTalents is not empty here,
        // since an empty list would already have returned above with no class node.
        if (allReserved == null)
        {
            Debug.Log("Unable to form talent tree; Talents keep getting stacked.");
            string lastTalent = Singleton<GameManager>.Instance.avatarTalents[Singleton<GameManager>.Instance.avatarTalents.Count - 1].title;
            Singleton<GameManager>.Instance.ShowConfirmation("The talents cannot be displayed due to too much crammed positioning. Would you like to remove the last purchased talent node ('"+lastTalent+"') to allow rendering?",RemoveLastTalent,"Yes, Remove "+lastTalent,"No");
            return;
        }
        int gridWidth = 0;
        int gridHeight = positionsGrid.Count;
        foreach (List<int> row in positionsGrid) if (row.Count > gridWidth) gridWidth = row.Count;
        // Shifts the layout so the middle cell sits at 0. A grid 5 wide and 3 high subtracts 2 and
        // 1, so cell (4,2) ends at (2,1).
        int xMinus = Mathf.FloorToInt(gridWidth / 2);
        int yMinus = Mathf.FloorToInt(gridHeight / 2);
        foreach (int talID in allReserved)
        {
            Talent reservedTalent = GetTalentByID(talID);
            if (reservedTalent == null) continue;
            reservedTalent.transform.SetParent(talentsGrid.transform);
            reservedTalent.transform.SetAsFirstSibling();
            reservedTalent.transform.localScale = Vector3Int.one;
            RectTransform rectTransform = reservedTalent.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);

            // gridX and gridY are changed in place and hold centred coordinates until the next
            // RefreshTalents resets them.
            reservedTalent.gridX -= xMinus;
            reservedTalent.gridY -= yMinus;
            reservedTalent.transform.localPosition = talentsGrid.CellToLocal(new Vector3Int(reservedTalent.gridX, reservedTalent.gridY, 1));
            reservedTalent.gameObject.SetActive(true);
            Sprite tempSprite = reservedTalent.nodeImage.sprite;
            reservedTalent.nodeImage.sprite = null; // I'm almost certain this does nothing, but it fixes the delayed visual update.
            reservedTalent.nodeImage.sprite = tempSprite;
            reservedTalent.BranchConnect(1.0f);
            Button button = reservedTalent.GetComponent<Button>();
            if (button)
            {
                button.interactable = true;
            }
            // If the Adventurer has a branch parent - (this means it was accidentally cut off) - then give experience back for the talent point 'it didn't know'.
            if (reservedTalent==adventurerID && reservedTalent.branchParent != null)
                if (reservedTalent.branchParent.type.HasFlag(Talent.TalentType.Class))
                {
                    totalXP += 2;
                    xpLabel.text = totalXP.ToString() + " xp";
                }
        }
        // Adjust the content of the scroll area to fit the talents
        RectTransform content = talentScrollView.content;
        if (content)
        {
            // Each column or row adds 150 units and 700 more is added on top: a grid 6 wide makes
            // the content 6*150+700 = 1600 wide.
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, gridWidth*150f+700f);
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, gridHeight*150f+700f);
        }
        // Re-do the scroll position
        if (selectedTalent == null) talentScrollView.content.anchoredPosition = Vector2.zero;
        else talentScrollView.content.anchoredPosition = -selectedTalent.transform.localPosition;
        
        // Deactivate the little talent pointer.
        selectedTalentPointer.gameObject.SetActive(false);
    }

    // Adds the needle to the "meta-array" of the talent tree - positionsGrid.
    // Returns a list containing the 'needle' and all found connections.
    // Returns 'null' if a stackage was found.
    // The offset denotes how many extra spaces are left between the nodes. This decreases stackage.
    private List<int> ReserveTalentPosition(Talent resMe, Talent parent, List<int> alreadyReserved)
    {
        return ReserveTalentPosition(resMe, parent, alreadyReserved, 0);
    }
    /// <summary>
    /// Places resMe on positionsGrid and then, depth first, every taken talent that hangs from it.
    /// It returns the ids placed by this call. It returns an empty list when nothing is placed: the
    /// talent is already placed, its parent is not placed, or it has no connection to the parent.
    /// It returns null when no free cell was found even after widening the spacing. Callers treat
    /// only null as failure. alreadyReserved is shared by every level of the recursion and is added
    /// to in place.
    /// </summary>
    private List<int> ReserveTalentPosition(Talent resMe, Talent parent, List<int> alreadyReserved, int increasedOffset)
    {
        // An already placed talent returns an empty list rather than null, so loops in the talent
        // graph end here instead of recursing forever.
        if (alreadyReserved.Contains(resMe.id) == true) return new List<int>();
        
        int newX = 0;
        int newY = 0;
        resMe.branchParent = parent;
        if (parent != null)
        {
            // Fail-safe: Don't allow reserving talents from an unreserved parent
            if (alreadyReserved.Contains(parent.id) == false) return new List<int>();
            
            // Update the branchParent and parentConnection data inside the talents
            resMe.parentConnection = parent.GetConnection(resMe.id);
            if (resMe.parentConnection == Talent.TalentConnection.NONE) return new List<int>(); // Non-connected talents shouldn't reserve spots.
            
            // The first try is straight right of the parent. The distance grows by one cell for
            // every six children the parent has, and by one for every retry. For example,
            // connectedNodes 7 and increasedOffset 1 give 7/6 + 1 + 1 = 3 cells, using integer
            // division.
            int offsetPlus = Mathf.FloorToInt(parent.connectedNodes / 6) + 1 + increasedOffset;
            newX = parent.gridX + offsetPlus;
            newY = parent.gridY;
            // Hex steps move x by half a column, so x is tracked as a float and floored after each
            // step. The extra 0.1 keeps the value off whole numbers: from 3.1, two steps of -0.5
            // give 2.6 and 2.1, both column 2.
            float tinyMoveStepsX = newX + 0.1f;
            // If this spot is still taken, try finding a new one around the parent.
            if (!CheckReservationPosition(parent, newX, newY))
            {
                bool foundASpot = false;
                // Walks the ring of radius offsetPlus around the parent, taking offsetPlus steps
                // along each of the six gridMovement directions in turn. It starts from the cell
                // right of the parent and stops at the first free cell.
                for (int i = 0; i < 6; i++)
                {
                    for(int j=0;j<offsetPlus;j++)
                    {
                        tinyMoveStepsX += gridMovement[i].x;
                        newX = Mathf.FloorToInt(tinyMoveStepsX);
                        newY = Mathf.RoundToInt(newY + gridMovement[i].y);
                        // The grid has no negative indices, so a step below row 0 inserts a new
                        // row 0 instead. Every placed talent, the parent included, moves up one
                        // row, and newY is raised to stay on the same cell relative to them.
                        if (newY < 0)
                        {
                            BumpReservationGridOverY();
                            newY++;
                        }
                        // The same applies to columns. tinyMoveStepsX moves as well, so later half
                        // steps continue from the shifted column.
                        if (newX < 0)
                        {
                            BumpReservationGridOverX();
                            newX++;
                            tinyMoveStepsX++;
                        }
                        foundASpot = CheckReservationPosition(parent, newX, newY);
                        if (foundASpot) break;
                    }
                    if (foundASpot) break;
                }
                // When this ring has no free cell, the call is retried one ring further out, up to
                // an extra offset of 16. Past that, null is returned and the callers unwind.
                if (!foundASpot) {
                    if (increasedOffset < 16) return ReserveTalentPosition(resMe, parent, alreadyReserved, increasedOffset + 1);
                    else return null; // If no spot was found (and the offset has maxed out), we have exhaused our options. Break the chain of reservations off.
                }
            }
        }
        else
        {
            // We have no parent.
            Debug.Log("Taking talent '" + resMe.title + "' with ID #" + resMe.id + " as first node.");
        }
        while (positionsGrid.Count <= newY) positionsGrid.Add(new List<int>());
        while (positionsGrid[newY].Count <= newX) positionsGrid[newY].Add(0);
        // The loops above grow rows and columns on demand and pad them with 0, so rows can differ
        // in length. Every reader checks bounds before indexing.
        positionsGrid[newY][newX] = resMe.id;
        resMe.gridX = newX;
        resMe.gridY = newY;
        // The id is added before the children are visited, so a child that links back to this
        // talent stops at the check at the top.
        alreadyReserved.Add(resMe.id);
        
        // If the talent is not rendered next to its parent, draw a bridge in between in the grid.
        // This is only relavent for rotated hex grids.
        if (parent != null)
        {
            // When the child is not next to its parent, the cells between them are marked with
            // -parent.id, so no other talent is placed on that line. Other children of the same
            // parent may share these cells.
            Vector2Int[] bridgeholders = GetHexInBetween(parent.gridX, parent.gridY, newX, newY);
            foreach(Vector2Int holderTile in bridgeholders)
            {
                while (positionsGrid.Count <= holderTile.y) positionsGrid.Add(new List<int>());
                while (positionsGrid[holderTile.y].Count <= holderTile.x) positionsGrid[holderTile.y].Add(0);
                positionsGrid[holderTile.y][holderTile.x] = -parent.id; // Negative talent IDs means a bridge tile.
            }
        }
        
        List<int> returnMe = new List<int>();
        returnMe.Add(resMe.id);

        // Then, reserve the spot of every child of this talent.
        List<Talent> children = new List<Talent>();
        foreach(int t in resMe.simpleConnections)
        {
            foreach (Talent a in Singleton<GameManager>.Instance.avatarTalents)
            {
                if (a.id == t)
                {
                    // A taken talent is laid out only under the parent stored in preservedParent.
                    // A value of 0 lets whichever connected parent reaches it first claim it.
                    if (a.preservedParent == 0 || a.preservedParent == resMe.id) children.Add(a);
                }
            }
        }
        foreach (int t in resMe.oneWayConnections)
        {
            foreach (Talent a in Singleton<GameManager>.Instance.avatarTalents)
            {
                if (a.id == t)
                {
                    if (a.preservedParent == 0 || a.preservedParent == resMe.id) children.Add(a);
                }
            }
        }

        List<Talent> choiceChildren = new List<Talent>();
        foreach (int t in resMe.choiceConnections)
        {
            foreach (Talent a in Singleton<GameManager>.Instance.avatarTalents)
            {
                if (a.id == t)
                {
                    if (a.preservedParent == 0 || a.preservedParent == resMe.id)
                    {
                        children.Add(a);
                        choiceChildren.Add(a);
                    }
                }
            }
        }

        // Specialisation talents have a chance to connect to one of the 'spectraIDs'.
        // If they do, these need to be counted as connections as well.
        if (resMe.type.HasFlag(Talent.TalentType.SpectraNode))
        {
            // A spectra node also links to every talent in spectraIDs, matching
            // Talent.GetConnection.
            foreach (int t in Singleton<GameManager>.Instance.spectraIDs)
            {
                foreach (Talent a in Singleton<GameManager>.Instance.avatarTalents)
                {
                    if (a.id == t)
                    {
                        if (a.preservedParent == 0 || a.preservedParent == resMe.id) children.Add(a);
                    }
                }
            }
        }

        // Weed out any 'choice connections' that are already connected to some other talent.
        resMe.totalChoices = 0;
        // This only applies with two or more choice children. A choice child that was not taken
        // from this talent is dropped here when another taken talent that is not yet placed also
        // connects to it, so that talent can place it instead. totalChoices counts the choice
        // children kept.
        if (choiceChildren.Count > 1)
        {
            foreach (Talent c in choiceChildren)
            {
                if (c.preservedParent == resMe.id) resMe.totalChoices += 1; // Don't remove choice connections that are connected to us.
                else
                {
                    bool isConnected = false;
                    foreach (Talent possibleConnection in Singleton<GameManager>.Instance.avatarTalents)
                    {
                        if (
                            possibleConnection == resMe ||
                            possibleConnection == c ||
                            possibleConnection.GetConnection(c.id) == Talent.TalentConnection.NONE ||
                            alreadyReserved.Contains(possibleConnection.id)
                            ) continue;
                        // If the talent is a connection for the needle, but not yet reserved, consider this a 'connected' talent and remove it from the list.
                        isConnected = true;
                        break;
                    }
                    if (isConnected) children.Remove(c);
                    else resMe.totalChoices += 1;
                }
            }
        }
        else resMe.totalChoices = choiceChildren.Count;

        // Now determine how many 'choices' there are through choice nodes, versus taken links.
        resMe.connectedNodes = children.Count;

        // Lastly, go through each tllent to reserve them.
        foreach (Talent child in children)
        {
            List<int> backCheckMe;
            // The root hands its retry offset to its direct children; deeper levels start at 0 and
            // widen on their own. connectedNodes is set from children.Count before this loop,
            // because the spacing of each child reads it.
            if (parent != null)
            {
                backCheckMe = ReserveTalentPosition(child, resMe, alreadyReserved);
            }
            else
            {
                backCheckMe = ReserveTalentPosition(child, resMe, alreadyReserved, increasedOffset);
            }
            // A child that could not be placed undoes this whole subtree. Each id in returnMe,
            // this talent included, is cleared from the grid and from alreadyReserved. This talent
            // is then retried one step wider, up to 11, before null is returned.
            if (backCheckMe == null)
            {
                // If a stackage was found, revoke everything added so far. The parent will try again.
                foreach (int addedTal in returnMe)
                {
                    UnreserveTalent(addedTal);
                    // RemoveAll is used because an id is added to alreadyReserved both inside the
                    // child call and again by the loop below, so one id can be listed twice.
                    alreadyReserved.RemoveAll(match => match == addedTal);
                }
                if (increasedOffset < 11) return ReserveTalentPosition(resMe, parent, alreadyReserved, increasedOffset + 1);
                else return null;
            }
            foreach (int backChecked in backCheckMe)
            {
                returnMe.Add(backChecked);
                alreadyReserved.Add(backChecked);
            }
        }

        return returnMe;
    }

    /// <summary>
    /// Clears every cell holding the id or its negative, so bridges drawn from this talent as a
    /// parent are removed too. The talent's grid coordinates go back to 0.
    /// </summary>
    private void UnreserveTalent(int talID)
    {
        Talent reservedTalent = GetTalentByID(talID);
        reservedTalent.gridX = 0;
        reservedTalent.gridY = 0;
        for (int y = 0; y < positionsGrid.Count; y++) for (int x = 0; x < positionsGrid[y].Count; x++) if (positionsGrid[y][x] == talID || positionsGrid[y][x] == -talID) positionsGrid[y][x] = 0;

        return;
    }

    /// <summary>
    /// A target cell is free when it lies outside the current grid or holds 0. A cell holding any
    /// bridge, even one of this parent, is not free. Every cell between parent and target must be
    /// empty, outside the grid, or a bridge of this same parent.
    /// </summary>
    private bool CheckReservationPosition(Talent parent, int newX, int newY)
    {
        // Check if the spot is free
        bool success = false;
        if (positionsGrid.Count <= newY) success = true;
        else if (positionsGrid[newY].Count <= newX) success = true;
        else if (positionsGrid[newY][newX] == 0) success = true;
        // If this is a rotated hexgrid, whether we're adjacent or not determines wether we place bridging tiles or not.
        // rendering the hexgrid should handle bridgerendering.
        // If bridging tiles have an ID that is greater than 1, then a render request should be sent.
        if (success)
        {
            Vector2Int[] bridgeholders = GetHexInBetween(parent.gridX, parent.gridY, newX, newY);
            foreach (Vector2Int holderTile in bridgeholders)
            {
                if (positionsGrid.Count <= holderTile.y) continue;
                if (positionsGrid[holderTile.y].Count <= holderTile.x) continue;
                if (positionsGrid[holderTile.y][holderTile.x] != 0 && positionsGrid[holderTile.y][holderTile.x] != -parent.id) return false;
            }
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Prepends a 0 to every row and moves every placed talent one column right. Empty cells and
    /// bridge cells are skipped, since only positive values are talent ids.
    /// </summary>
    private void BumpReservationGridOverX()
    {
        // If a spot was calculated with an X-position less than 0, move everything right instead.
        for (int i = 0; i < positionsGrid.Count; i++)
        {
            positionsGrid[i].Insert(0,0);
            foreach (int shiftX in positionsGrid[i])
            {
                if (shiftX > 0) GetTalentByID(shiftX).gridX += 1;
            }
        }
    }

    /// <summary>
    /// Prepends an empty row and moves every placed talent one row up, with the same skipping of 0
    /// and negative cells.
    /// </summary>
    private void BumpReservationGridOverY()
    {
        // If a spot was calculated with a Y-position less than 0, shift every row up by one instead.
        positionsGrid.Insert(0,new List<int>());
        for (int i = 0; i < positionsGrid.Count; i++)
        {
            foreach (int shiftY in positionsGrid[i])
            {
                if (shiftY > 0) GetTalentByID(shiftY).gridY += 1;
            }
        }
    }

    /// <summary>
    /// Handles a click on a talent node. A taken talent toggles the selection and the choice
    /// window. An untaken spectra start node is added while a spectra node is waiting. Any other
    /// untaken talent is added, or opens the spectra window if it is a spectra node, but only when
    /// its branchParent is already taken.
    /// </summary>
    public void TalentActivated(Talent sender)
    {
        // If this talent is already part of the graph, select the talent.
        if (Singleton<GameManager>.Instance.avatarTalents.Contains(sender))
        {
            if (sender == selectedTalent)
            {
                selectedTalent.OnDeselect();
                CloseTalentWindowChoices();
                selectedTalent = null;
                selectedTalentPointer.gameObject.SetActive(false);
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.TalentPress);
                return;
            }
            if (selectedTalent != null) selectedTalent.OnDeselect();
            selectedTalent = sender;
            sender.OnSelect();
            ShowChoices(sender);
            selectedTalentPointer.gameObject.SetActive(false);
            Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.TalentPress);
            return;
        }
        // If the talent is a connection to a 3rd party, e.g. the spectra node, then pray this is the special window we were waiting for.
        if (sender.type.HasFlag(Talent.TalentType.SpectraStartNode) && currentSpectraNode!=null) // Oh boy it is.
        {
            AddTalent(sender);
            CancelSpectraWindow();
            return;
        }
        // Check if this talent is a child of something already picked. In that case, display this talent for interest.
        if (sender.branchParent != null)
            if (Singleton<GameManager>.Instance.avatarTalents.Contains(sender.branchParent))
            {
                if (sender.type.HasFlag(Talent.TalentType.SpectraNode)) ShowSpectraWindow(sender);
                else AddTalent(sender);
            }
    }

    /// <summary>
    /// Adds addMe under its branchParent and redraws the tree; it does nothing when that parent is
    /// not taken. For a spectra start node picked from the spectra window, the waiting spectra node
    /// is added first under its own parent. It then becomes the parent of the start node, so both
    /// are taken in one step.
    /// </summary>
    public void AddTalent(Talent addMe)
    {
        // Check the spectra node thing
        if (addMe.type.HasFlag(Talent.TalentType.SpectraStartNode) && currentSpectraNode != null)
        {
            if (currentSpectraNode.branchParent!=null)
            {
                currentSpectraNode.preservedParent = currentSpectraNode.branchParent.id;
                Singleton<GameManager>.Instance.avatarTalents.Add(currentSpectraNode);
                // Place the start node as the parent of this talent.
                addMe.branchParent = currentSpectraNode;
                currentSpectraNode = null;
            } else
            {
                // In this case the start node keeps the null branchParent set by ShowSpectraWindow
                // and is not added below.
                Singleton<GameManager>.Instance.ShowAlert("The connection to the spectra talent was lost.\nPlease re-select it and try again.");
            }
        }

        if (addMe.branchParent != null)
        {
            if (Singleton<GameManager>.Instance.avatarTalents.Contains(addMe.branchParent))
            {
                // From now on, ReserveTalentPosition lays this talent out only under this same
                // parent.
                addMe.preservedParent = addMe.branchParent.id; // Remember your roots! A talent doesn't reserve spots when adding new links.
                Singleton<GameManager>.Instance.avatarTalents.Add(addMe);
                
                // If this is an adventurer class, keep track of it (for the initial spawn handler)
                if (addMe.type.HasFlag(Talent.TalentType.Class))
                {
                    switch (addMe.title.ToLower())
                    {
                        default:
                            break;
                        case "adventurer":
                            Singleton<GameManager>.Instance.classAdventurer = true;
                            break;
                        case "athlete":
                            Singleton<GameManager>.Instance.classAthlete = true;
                            break;
                        case "captain":
                            Singleton<GameManager>.Instance.classCaptain = true;
                            break;
                        case "detective":
                            Singleton<GameManager>.Instance.classDetective = true;
                            break;
                        case "diplomat":
                            Singleton<GameManager>.Instance.classDiplomat = true;
                            break;
                        case "scholar":
                            Singleton<GameManager>.Instance.classScholar = true;
                            break;
                        case "tactician":
                            Singleton<GameManager>.Instance.classTactician = true;
                            break;
                    }
                }

                // If this talent affects Aptitudes, recalculate them.
                if ((
                    (addMe.type & Talent.TalentType.AptitudeIncrease) == Talent.TalentType.AptitudeIncrease) ||
                    (addMe.type & Talent.TalentType.SubAptitude) == Talent.TalentType.SubAptitude
                   ) RecalculateAptitudes();

                CloseTalentWindowChoices();
                RefreshTalents();
                if (selectedTalent != null) selectedTalent.OnDeselect();
                selectedTalent = null;
                Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.TalentPurchase);
            }
        }
    }

    public void RequestRemoveSelectedTalent()
    {
        if (selectedTalent!=null)
        {
            Singleton<GameManager>.Instance.ShowConfirmation("This will remove the selected " + selectedTalent.title + " talent. Are you sure?", RemoveTalent, "Yes, remove it", "No, keep it");
        } else
        {
            Singleton<GameManager>.Instance.ShowAlert("No talent selected.");
        }
    }
    public void RemoveTalent()
    {
        if (selectedTalent!=null)RemoveTalent(selectedTalent);
    }
    /// <summary>
    /// Removes the most recently added talent. It is offered when the layout fails, and the list is
    /// not empty at that point.
    /// </summary>
    public void RemoveLastTalent()
    {
        RemoveTalent(Singleton<GameManager>.Instance.avatarTalents[Singleton<GameManager>.Instance.avatarTalents.Count - 1]);
    }
    /// <summary>
    /// Removes removeMe unless another taken talent hangs from it through one of its connections.
    /// Removing a spectra start node also removes its branchParent, the spectra node added with it.
    /// The tree is redrawn and the selection cleared even when nothing was removed.
    /// </summary>
    public void RemoveTalent(Talent removeMe)
    {
        if (Singleton<GameManager>.Instance.avatarTalents.Contains(removeMe))
        {
            bool safeToRemove = true;
            foreach (Talent checkMe in Singleton<GameManager>.Instance.avatarTalents)
            {
                if (checkMe == removeMe) continue;
                // Both must hold: removeMe connects to checkMe, and the current branchParent of
                // checkMe is removeMe.
                if (removeMe.GetConnection(checkMe.id) != Talent.TalentConnection.NONE && checkMe.branchParent == removeMe)
                {
                    safeToRemove = false;
                    break;
                }
            }
            if (safeToRemove) {
                Singleton<GameManager>.Instance.avatarTalents.Remove(removeMe);
                // If this was an adventurer class, ditch the Can't live without me trick.
                if (removeMe.type.HasFlag(Talent.TalentType.Class))
                {
                    switch (removeMe.title.ToLower())
                    {
                        default:
                            break;
                        case "adventurer":
                            Singleton<GameManager>.Instance.classAdventurer = false;
                            break;
                        case "athlete":
                            Singleton<GameManager>.Instance.classAthlete = false;
                            break;
                        case "captain":
                            Singleton<GameManager>.Instance.classCaptain = false;
                            break;
                        case "detective":
                            Singleton<GameManager>.Instance.classDetective = false;
                            break;
                        case "diplomat":
                            Singleton<GameManager>.Instance.classDiplomat = false;
                            break;
                        case "scholar":
                            Singleton<GameManager>.Instance.classScholar = false;
                            break;
                        case "tactician":
                            Singleton<GameManager>.Instance.classTactician = false;
                            break;
                    }
                }
                if ((
                    (removeMe.type & Talent.TalentType.AptitudeIncrease) == Talent.TalentType.AptitudeIncrease) ||
                    (removeMe.type & Talent.TalentType.SubAptitude) == Talent.TalentType.SubAptitude
                   ) RecalculateAptitudes();

                // If this is a SPECTRA node, remove it's parent node as well.
                if (removeMe.type.HasFlag(Talent.TalentType.SpectraStartNode)) Singleton<GameManager>.Instance.avatarTalents.Remove(removeMe.branchParent);
            } else {
                Singleton<GameManager>.Instance.ShowAlert("Cannot remove talents that are branched from");
            }
        }
        CloseTalentWindowChoices();
        RefreshTalents();
        if (selectedTalent != null) selectedTalent.OnDeselect();
        selectedTalent = null;
        Singleton<GameManager>.Instance.PlayDefaultSound(GameManager.DefaultSounds.TalentSell);
    }

    public void ShowChoices(Talent sender)
    {
        // The window is placed at the cell two rows below the selected talent.
        talentChoiceWindow.localPosition = talentsGrid.CellToLocal(new Vector3Int(sender.gridX, sender.gridY - 2, 1));
        talentChoiceOffset = 0;
        talentChoiceWindow.gameObject.SetActive(true);
        // Checked once per opening; the Magic rule in PlaceTalentOnChoiceWindow reads it.
        avatarHasMagic = false;
        foreach (Talent t in Singleton<GameManager>.Instance.avatarTalents) if (t.type.HasFlag(Talent.TalentType.Magic))
            {
                avatarHasMagic = true;
                break;
            }
        ScrollTalentWindowChoices(sender, 0);
    }

    public void ScrollTalentWindowChoices(int scrollDirection)
    {
        if (selectedTalent != null) ScrollTalentWindowChoices(selectedTalent, scrollDirection);
    }
    /// <summary>
    /// Redraws the choice window for sender, scrolled by scrollDirection entries. A direction of 0
    /// always redraws, which is how opening and filter changes use it. A non-zero scroll that hits
    /// either end does nothing.
    /// </summary>
    public void ScrollTalentWindowChoices(Talent sender, int scrollDirection)
    {
        int oldOffset = talentChoiceOffset;
        talentChoiceOffset += scrollDirection;
        // The highest offset is the number of untaken connections minus the slot count, never
        // below 0: 9 untaken connections and 4 slots allow offsets 0 to 5. The count comes from
        // GetNumberOfTalentConnections, which does not apply the filters used when placing.
        int cap = GetNumberOfTalentConnections(sender,false) - talentChoiceSlots.Length;
        if (cap < 0) cap = 0;
        talentChoiceOffset = Mathf.Clamp(talentChoiceOffset, 0, cap);
        if (oldOffset == talentChoiceOffset) if (scrollDirection != 0) return;
        
        for (int i = 0; i < talentChoiceSlotTalentID.Length; i++)
        {
            talentChoiceSlotLabels[i].SetActive(false);
            if (talentChoiceSlotTalentID[i] != 0)
            {
                Talent removeMe = GetTalentByID(talentChoiceSlotTalentID[i]);
                talentChoiceSlotTalentID[i] = 0;
                if (removeMe == null) continue;
                removeMe.transform.SetParent(Singleton<GameManager>.Instance.transform);
                removeMe.gameObject.SetActive(false);
            }
        }
        foreach (Talent t in tinyTalentList)
        {
            t.transform.SetParent(Singleton<GameManager>.Instance.transform);
            t.gameObject.SetActive(false);
        }
        tinyTalentList.Clear();

        // A talent can only be placed on top of another if they both have the same talentConnection.
        // To get connected talents at all, check the following in order:
        // 1) get 'simple' connections first.
        // 2) If no space is left, continue to try and find 'oneway' connections.
        // 3) If still no space is left, continue to find 'choice' connections
        talentsBehindOffset = 0;
        int currentSlot = 0;
        foreach (int t in sender.simpleConnections)
        {
            currentSlot = PlaceTalentOnChoiceWindow(sender, t, Talent.TalentConnection.Simple, currentSlot);
            if (currentSlot >= talentChoiceSlots.Length) break;
        }
        if (currentSlot < talentChoiceSlots.Length)
        {
            foreach (int t in sender.oneWayConnections)
            {
                currentSlot = PlaceTalentOnChoiceWindow(sender, t, Talent.TalentConnection.OneWay, currentSlot);
                if (currentSlot >= talentChoiceSlots.Length) break;
            }
            if (currentSlot < talentChoiceSlots.Length)
            {
                foreach (int t in sender.choiceConnections)
                {
                    currentSlot = PlaceTalentOnChoiceWindow(sender, t, Talent.TalentConnection.Choice, currentSlot);
                    if (currentSlot >= talentChoiceSlots.Length) break;
                }
            }
        }
    }
    /// <summary>
    /// Shows talent talID in slot currentSlot and returns the next slot index, or currentSlot
    /// unchanged when the talent is skipped. Skipped talents are unknown ids and talents already
    /// taken. Talents missing any flag of choiceFilter are skipped, since HasFlag needs all of
    /// them, as are talents with any flag of negativeChoiceFilter. Once the avatar has a Magic
    /// talent, Magic talents offered from a Class node are skipped too.
    /// </summary>
    private int PlaceTalentOnChoiceWindow(Talent sender, int talID, Talent.TalentConnection connection, int currentSlot)
    {
        Talent rightTalent = GetTalentByID(talID);
        if (rightTalent == null) return currentSlot;
        
        // The Talent must not be taken already.
        if (Singleton<GameManager>.Instance.avatarTalents.Contains(rightTalent)) return currentSlot;
        
        // If a choice filter is active, the talent must have a type that is a specialisation of the filter.
        if (choiceFilter != 0)
            if (rightTalent.type.HasFlag(choiceFilter) == false) return currentSlot;

        // If a negative filter is active, the talent must not have any of the filtered types.
        if ((rightTalent.type & negativeChoiceFilter) != 0) return currentSlot;

        // New rule as of Feb 2024: It is too easy to hit every magic node with just 20xp to get an easy Mystic or Shaman. As magic is played as a side-quest, this shouldn't be allowed at start.
        if (avatarHasMagic)
            if (sender.type.HasFlag(Talent.TalentType.Class))
                if (rightTalent.type.HasFlag(Talent.TalentType.Magic)) return currentSlot;
        
        // We need to skip talents due to scrolling
        if (talentChoiceOffset > talentsBehindOffset)
        {
            // Only talents that passed every filter count toward the scroll offset.
            // talentsBehindOffset is reset to 0 before each redraw, so an offset of 2 hides the
            // first two eligible talents.
            talentsBehindOffset += 1;
            return currentSlot;
        }
        
        rightTalent.transform.SetParent(talentsGrid.transform);
        rightTalent.transform.localScale = Vector3.one;
        rightTalent.transform.localPosition = talentChoiceWindow.transform.localPosition + talentChoiceSlots[currentSlot].localPosition;
        // Recorded so the next redraw or CloseTalentWindowChoices can put this talent back.
        talentChoiceSlotTalentID[currentSlot] = rightTalent.id;
        rightTalent.gameObject.SetActive(true);
        Sprite tempSprite = rightTalent.nodeImage.sprite;
        rightTalent.nodeImage.sprite = null; // I'm almost certain this does nothing, but it fixes the delayed visual update.
        rightTalent.nodeImage.sprite = tempSprite;

        talentChoiceSlotLabels[currentSlot].SetActive(true);
        talentChoiceSlotLabels[currentSlot].GetComponentInChildren<Text>().text = "+" + GetNumberOfTalentConnections(rightTalent, false);

        // TalentActivated adds an untaken talent only when its branchParent is taken, so this link
        // is what makes the offered talent clickable into the tree.
        rightTalent.branchParent = sender;
        rightTalent.parentConnection = connection;
        rightTalent.BranchConnect(0.6f);
        Button button = rightTalent.GetComponent<Button>();
        if (button)
        {
            button.interactable = true;
        }

        /*
         * CARD VALUE TALENTS
         * Up to three of their own not yet taken connections are shown as smaller markers below the main node.
         * Each minor marker is not part of the main tree and cannot be pressed.
         */
        if (rightTalent.type.HasFlag(Talent.TalentType.CardValueNode))
        {
            int smallsFound = 0;
            foreach (int t in rightTalent.simpleConnections)
            {
                // Talents the sender also connects to are left out, as they can appear in the
                // choice slots themselves.
                if (sender.GetConnection(t) != Talent.TalentConnection.NONE) continue;
                Talent smallTalent = GetTalentByID(t);
                if (smallTalent == null) continue;
                if (Singleton<GameManager>.Instance.avatarTalents.Contains(smallTalent)) continue;
                tinyTalentList.Add(smallTalent);
                smallTalent.transform.SetParent(talentsGrid.transform);
                smallTalent.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                // Markers sit 50 units below the offered talent, 40 apart starting from x = -50:
                // -50, -10 and 30 for the three of them.
                smallTalent.transform.localPosition = rightTalent.transform.localPosition + new Vector3(-50f + (smallsFound * 40f), -50f, 0f);
                smallTalent.gameObject.SetActive(true);
                tempSprite = smallTalent.nodeImage.sprite;
                smallTalent.nodeImage.sprite = null; // I'm almost certain this does nothing, but it fixes the delayed visual update.
                smallTalent.nodeImage.sprite = tempSprite;
                smallTalent.branchParent = rightTalent;
                smallTalent.parentConnection = Talent.TalentConnection.Simple;
                // The marker's line is drawn fully transparent and its button is disabled below.
                smallTalent.BranchConnect(0);
                
                Button miniButton = smallTalent.GetComponent<Button>();
                if (miniButton)
                {
                    miniButton.interactable = false;
                }
                
                smallsFound += 1;
                // At most three markers in all; the one-way and choice loops run only while fewer
                // than three were found.
                if (smallsFound > 2) break;
            }
            // add the 'oneway' connectors if we ain't got space yet.
            if (smallsFound < 3) {
                foreach (int t in rightTalent.oneWayConnections)
                {
                    if (sender.GetConnection(t) != Talent.TalentConnection.NONE) continue;
                    Talent smallTalent = GetTalentByID(t);
                    if (smallTalent == null) continue;
                    if (Singleton<GameManager>.Instance.avatarTalents.Contains(smallTalent)) continue;
                    tinyTalentList.Add(smallTalent);
                    smallTalent.transform.SetParent(talentsGrid.transform);
                    smallTalent.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    smallTalent.transform.localPosition = rightTalent.transform.localPosition + new Vector3(-50f + (smallsFound * 40f), -50f, 0f);
                    smallTalent.gameObject.SetActive(true);
                    tempSprite = smallTalent.nodeImage.sprite;
                    smallTalent.nodeImage.sprite = null; // I'm almost certain this does nothing, but it fixes the delayed visual update.
                    smallTalent.nodeImage.sprite = tempSprite;
                    smallTalent.branchParent = rightTalent;
                    smallTalent.parentConnection = Talent.TalentConnection.OneWay;
                    smallTalent.BranchConnect(0);

                    Button miniButton = smallTalent.GetComponent<Button>();
                    if (miniButton)
                    {
                        miniButton.interactable = false;
                    }

                    smallsFound += 1;
                    if (smallsFound > 2) break;
                }
                // lastly, add the 'choice' connectors if we ain't got space yet.
                if (smallsFound < 3) {
                    foreach (int t in rightTalent.choiceConnections)
                    {
                        if (sender.GetConnection(t) != Talent.TalentConnection.NONE) continue;
                        Talent smallTalent = GetTalentByID(t);
                        if (smallTalent == null) continue;
                        if (Singleton<GameManager>.Instance.avatarTalents.Contains(smallTalent)) continue;
                        tinyTalentList.Add(smallTalent);
                        smallTalent.transform.SetParent(talentsGrid.transform);
                        smallTalent.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                        smallTalent.transform.localPosition = rightTalent.transform.localPosition + new Vector3(-50f + (smallsFound * 40f), -50f, 0f);
                        smallTalent.gameObject.SetActive(true);
                        tempSprite = smallTalent.nodeImage.sprite;
                        smallTalent.nodeImage.sprite = null; // I'm almost certain this does nothing, but it fixes the delayed visual update.
                        smallTalent.nodeImage.sprite = tempSprite;
                        smallTalent.branchParent = rightTalent;
                        smallTalent.parentConnection = Talent.TalentConnection.Choice;
                        smallTalent.BranchConnect(0);
                        
                        Button miniButton = smallTalent.GetComponent<Button>();
                        if (miniButton)
                        {
                            miniButton.interactable = false;
                        }

                        smallsFound += 1;
                        if (smallsFound > 2) break;
                    }
                }
            }
        }

        return currentSlot + 1;
    }

    public void CloseTalentWindowChoices()
    {
        for (int i = 0; i < talentChoiceSlotTalentID.Length; i++)
        {
            if (talentChoiceSlotTalentID[i] != 0)
            {
                Talent removeMe = GetTalentByID(talentChoiceSlotTalentID[i]);
                talentChoiceSlotTalentID[i] = 0;
                if (removeMe == null) continue;
                removeMe.transform.SetParent(Singleton<GameManager>.Instance.transform);
                removeMe.gameObject.SetActive(false);
            }
        }
        foreach (Talent t in tinyTalentList)
        {
            t.transform.SetParent(Singleton<GameManager>.Instance.transform);
            t.gameObject.SetActive(false);
        }
        tinyTalentList.Clear();
        talentChoiceWindow.gameObject.SetActive(false);
    }

    // This function toggles the talent filter between three states - no flag (off) - filter for flag (positive) - filter OUT flag (negative)
    public void ToggleTalentChoiceFilter(Talent.TalentType newFilter,Image sender)
    {
        // Cycles newFilter through off, positive (green), negative (red) and back to off (white).
        // From positive, both XORs run and move the flag to negativeChoiceFilter. From negative,
        // only the second XOR runs and clears it.
        if ((choiceFilter|negativeChoiceFilter).HasFlag(newFilter))
        // If the talent is either in the positive or negational list, move it on.
        {
            sender.color = Color.white;
             // Move it from the positive to the negative list, or remove it from the negative list.
            if (choiceFilter.HasFlag(newFilter))
            {
                choiceFilter ^= newFilter;
                sender.color = Color.red;
            }
            negativeChoiceFilter ^= newFilter;
        }
        else
        // If it's not in any list, add it to the positive list.
        {
            choiceFilter |= newFilter;
            sender.color = Color.green;
        }

        // Redraws with direction 0, so the current offset is kept and only clamped.
        if (selectedTalent != null) ScrollTalentWindowChoices(0);
    }

    public void ToggleTalentChoiceFilterPhysical(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Physical, sender); }
    public void ToggleTalentChoiceFilterSocial(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Social, sender); }
    public void ToggleTalentChoiceFilterMental(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Mental, sender); }
    public void ToggleTalentChoiceFilterMagic(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Magic, sender); }
    public void ToggleTalentChoiceFilterSpecialisation(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Spectra, sender); }
    public void ToggleTalentChoiceFilterTitle(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Title, sender); }
    public void ToggleTalentChoiceFilterGrantsPower(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.GrantsPower, sender); }
    public void ToggleTalentChoiceFilterSkill(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.SpectraStartNode, sender); }
    public void ToggleTalentChoiceFilterClass(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Class, sender); }
    public void ToggleTalentChoiceFilterCardValueNode(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.CardValueNode, sender); }
    public void ToggleTalentChoiceFilterAptitudeIncrease(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.AptitudeIncrease, sender); }
    public void ToggleTalentChoiceFilterSubAptitude(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.SubAptitude, sender); }
    public void ToggleTalentChoiceFilterBossCardNode(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.BossCardNode, sender); }
    public void ToggleTalentChoiceFilterSpecialisationNode(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.SpectraNode, sender); }
    public void ToggleTalentChoiceFilterCapstone(Image sender) { ToggleTalentChoiceFilter(Talent.TalentType.Capstone, sender); }

    // The specialisation we're currently considering adding.
    public void ShowSpectraWindow(Talent sender)
    {
        // The clicked spectra node waits here. It is added only when one of the start nodes shown
        // below is picked; CancelSpectraWindow and Exit drop it.
        currentSpectraNode = sender;

        spectraChoiceWindow.SetActive(true);
        // Talents left in the field from an earlier opening are hidden and returned to the
        // GameManager first.
        Talent[] childSpectraTals = spectraDisplayField.GetComponentsInChildren<Talent>();
        foreach (Talent t in childSpectraTals)
        {
            t.transform.SetParent(Singleton<GameManager>.Instance.transform);
            t.gameObject.SetActive(false);
        }
        foreach (Talent t in Singleton<GameManager>.Instance.allTalents)
        {
            if (Singleton<GameManager>.Instance.avatarTalents.Contains(t)) continue;
            if (!t.type.HasFlag(Talent.TalentType.SpectraStartNode)) continue;
            t.transform.SetParent(spectraDisplayField.transform);
            t.transform.localScale = new Vector3(2f, 2f, 2f);
            // Cleared so the start nodes show no line in the window; AddTalent gives the picked
            // one the waiting spectra node as its parent.
            t.branchParent = null;
            t.BranchConnect(0);
            Sprite tempSprite = t.nodeImage.sprite;
            t.nodeImage.sprite = null; // I'm almost certain this does nothing, but it fixes the delayed visual update.
            t.nodeImage.sprite = tempSprite;
            t.gameObject.SetActive(true);
            Button button = t.GetComponent<Button>();
            if (button)
            {
                button.interactable = true;
            }
        }
    }

    public void CancelSpectraWindow()
    {
        currentSpectraNode = null;
        spectraChoiceWindow.SetActive(false);
    }

    /// <summary>
    /// Shows an edge pointer toward the selected talent while the talent is outside the viewport.
    /// The pointer is kept 50 units inside each edge. outsideDistance holds how far past that band
    /// the talent lies, and sets the rotation. An axis inside the band contributes 0.
    /// </summary>
    public void TalentAreaScroll()
    {
        if (selectedTalent != null)
        {
            Vector2 selectedPosition = new Vector2(selectedTalent.transform.localPosition.x + talentsGrid.transform.localPosition.x, selectedTalent.transform.localPosition.y + talentsGrid.transform.localPosition.y);
            // If the talent is outside the view of the talent field, render the pointer to point towards it.
            if (talentScrollView.viewport.rect.Contains(selectedPosition))
            {
                selectedTalentPointer.gameObject.SetActive(false);
            }
            else
            {
                selectedTalentPointer.gameObject.SetActive(true);
                Vector2 outsideDistance = Vector2.zero;
                float posX = selectedPosition.x - (talentScrollView.viewport.rect.width * 0.5f);
                float canvasScreenSafetyEdge = (talentScrollView.viewport.rect.width * 0.5f) - 50;
                if (posX > canvasScreenSafetyEdge)
                {
                    outsideDistance.x = posX - canvasScreenSafetyEdge;
                    posX = canvasScreenSafetyEdge;
                }
                else if (posX < -canvasScreenSafetyEdge)
                {
                    outsideDistance.x = posX + canvasScreenSafetyEdge;
                    posX = -canvasScreenSafetyEdge;
                }
                float posY = selectedPosition.y + 350;
                canvasScreenSafetyEdge = (talentScrollView.viewport.rect.height * 0.5f) - 50;
                if (posY > canvasScreenSafetyEdge)
                {
                    outsideDistance.y = posY - canvasScreenSafetyEdge;
                    posY = canvasScreenSafetyEdge;
                }
                else if (posY < -canvasScreenSafetyEdge)
                {
                    outsideDistance.y = posY + canvasScreenSafetyEdge;
                    posY = -canvasScreenSafetyEdge;
                }
                this.selectedTalentPointer.transform.localPosition = new Vector3(
                    posX,
                    posY,
                    0
                );
                float angle = Mathf.Atan2(outsideDistance.y, outsideDistance.x) * Mathf.Rad2Deg; // get angle between -180 and 180 degrees
                this.selectedTalentPointer.transform.localEulerAngles = new Vector3(
                    0,
                    0,
                    angle - 90
                );
            }
            return;
        }
        this.selectedTalentPointer.gameObject.SetActive(false);
    }

    public void FocusOnSelectedTalent()
    {
        if (selectedTalent != null)
        {
            talentScrollView.content.anchoredPosition = -selectedTalent.transform.localPosition;
        }
    }

    // Useful shareable functions:
    public static Vector2Int[] GetHexInBetween(int FromX, int FromY, int ToX,int ToY) {
        return GetHexInBetween(new Vector2Int(FromX, FromY), new Vector2Int(ToX, ToY));
    }
    /// <summary>
    /// Returns the cells strictly between From and To in walking order, with neither end included;
    /// adjacent or equal cells give an empty array. Straight and exact diagonal differences step
    /// both axes together: (0,0) to (3,0) gives (1,0), (2,0), and (0,0) to (2,2) gives (1,1).
    /// Otherwise one step on the longer axis alternates with one step on the shorter axis until the
    /// shorter is used up: (0,0) to (3,1) gives (1,0), (1,1), (2,1). Each axis stops once it
    /// matches To, so the loops always end.
    /// </summary>
    public static Vector2Int[] GetHexInBetween(Vector2Int From, Vector2Int To)
    {
        // Implements stepping between hexes using cube-coordinate distances.
        
        List<Vector2Int> returnList = new List<Vector2Int>();
        Vector2Int diff = To - From;
        if (diff.x == 0 || diff.y == 0 || Mathf.Abs(diff.x) == Mathf.Abs(diff.y))
        {
            int xMod = diff.x == 0 ? 0 : (diff.x < 0 ? -1 : 1);
            int yMod = diff.y == 0 ? 0 : (diff.y < 0 ? -1 : 1);
            while (From != To)
            {
                From.x += xMod;
                From.y += yMod;
                // Don't register the ending parent as a step.
                if (From != To) returnList.Add(new Vector2Int(From.x, From.y));
            }
        }
        else
        {
            // Not going straight towards the goal. Let's get smart about this.

            /*
             * An easier algorithm for this:
             * 
             * If dx and dy are opposite signs, move in dx or dy one at a time.
             * As long as the signs are opposite, continue moving one direction.
             * 
             * Otherwise, if |dx| ≤ |dy|, move in dy ,
             * or if |dx| > |dy|, move in dx .
             * 
             * As long as |dx| ≤ |dy|, keep moving in dy,
             * or otherwise, keep moving in dx.
             * 
             */
             int xMod = diff.x < 0 ? -1 : 1;
            int yMod = diff.y < 0 ? -1 : 1;
            if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
            {
                // |dx| > |dy|
                while (From != To)
                {
                    From.x += xMod;
                    if (From != To)
                    {
                        returnList.Add(new Vector2Int(From.x, From.y));
                        if (From.y != To.y)
                        {
                            From.y += yMod;
                            if (From != To) returnList.Add(new Vector2Int(From.x, From.y));
                        }
                    }
                }
            } else {
                // |dx| <= |dy|
                while (From != To)
                {
                    From.y += yMod;
                    if (From != To)
                    {
                        returnList.Add(new Vector2Int(From.x, From.y));
                        if (From.x != To.x)
                        {
                            From.x += xMod;
                            if (From != To) returnList.Add(new Vector2Int(From.x, From.y));
                        }
                    }
                }
            }
        }

        return returnList.ToArray();
    }
    
    // Aptitude adding
    public void PlayScrollSound(AudioSource audioSource) { Singleton<GameManager>.Instance.PlayScrollSound(audioSource); }
    public void RecalculateAptitudes()
    {
        for (int i = 0; i < aptitudeDisplays.Length; i++)
        {
            if (aptitudeDisplays[i])
            {
                aptitudeDisplays[i].Recalculate();
            }
        }
    }
    /// <summary>
    /// With points left in the pool, physical, social and mental go up to 5 and magical goes up to
    /// 3. With DontEnforceRules, each can go up to 10 even with an empty pool, which can make the
    /// pool negative. Every change moves exactly one point between the pool and the aptitude.
    /// </summary>
    public void AddPhysicalAptitude()
    {
        if ((Singleton<GameManager>.Instance.aptitudePointsPool > 0 && Singleton<GameManager>.Instance.aptitudePhysical < 5) || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudePhysical < 10))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
            Singleton<GameManager>.Instance.aptitudePhysical += 1;
            RecalculateAptitudes();
        }
    }
    /// <summary>
    /// An aptitude stays at least 1, or at least 0 with DontEnforceRules; the point returns to the
    /// pool.
    /// </summary>
    public void RemovePhysicalAptitude()
    {
        if (Singleton<GameManager>.Instance.aptitudePhysical > 1 || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudePhysical > 0))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
            Singleton<GameManager>.Instance.aptitudePhysical -= 1;
            RecalculateAptitudes();
        }
    }
    public void AddSocialAptitude()
    {
        if ((Singleton<GameManager>.Instance.aptitudePointsPool > 0 && Singleton<GameManager>.Instance.aptitudeSocial < 5) || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudeSocial < 10))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
            Singleton<GameManager>.Instance.aptitudeSocial += 1;
            RecalculateAptitudes();
        }
    }
    public void RemoveSocialAptitude()
    {
        if (Singleton<GameManager>.Instance.aptitudeSocial > 1 || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudeSocial > 0))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
            Singleton<GameManager>.Instance.aptitudeSocial -= 1;
            RecalculateAptitudes();
        }
    }
    public void AddMentalAptitude()
    {
        if ((Singleton<GameManager>.Instance.aptitudePointsPool > 0 && Singleton<GameManager>.Instance.aptitudeMental < 5) || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules)  && Singleton<GameManager>.Instance.aptitudeMental < 10))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
            Singleton<GameManager>.Instance.aptitudeMental += 1;
            RecalculateAptitudes();
        }
    }
    public void RemoveMentalAptitude()
    {
        if (Singleton<GameManager>.Instance.aptitudeMental > 1 || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudeMental > 0))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
            Singleton<GameManager>.Instance.aptitudeMental -= 1;
            RecalculateAptitudes();
        }
    }
    public void AddMagicalAptitude()
    {
        if ((Singleton<GameManager>.Instance.aptitudePointsPool > 0 && Singleton<GameManager>.Instance.aptitudeMagical < 3) || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudeMagical < 10))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
            Singleton<GameManager>.Instance.aptitudeMagical += 1;
            RecalculateAptitudes();
        }
    }
    public void RemoveMagicalAptitude()
    {
        if (Singleton<GameManager>.Instance.aptitudeMagical > 1 || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudeMagical > 0))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
            Singleton<GameManager>.Instance.aptitudeMagical -= 1;
            RecalculateAptitudes();
        }
    }
    /// <summary>
    /// Wealth has no upper limit and needs a point in the pool unless DontEnforceRules is set.
    /// </summary>
    public void AddWealthAptitude()
    {
        if ((Singleton<GameManager>.Instance.aptitudePointsPool > 0 || Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules)))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
            Singleton<GameManager>.Instance.aptitudeWealth += 1;
            RecalculateAptitudes();
        }
    }
    public void RemoveWealthAptitude()
    {
        if (Singleton<GameManager>.Instance.aptitudeWealth > 1 || (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules) && Singleton<GameManager>.Instance.aptitudeWealth > 0))
        {
            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
            Singleton<GameManager>.Instance.aptitudeWealth -= 1;
            RecalculateAptitudes();
        }
    }

    /// <summary>
    /// Exit runs first, so the avatar is saved and the talents are parked before the scene loads.
    /// </summary>
    public void GoToScene(ScenesManager.SceneTypes sceneType)
    {
        Exit();
        Singleton<ScenesManager>.Instance.LoadScene(sceneType);
    }
    public void ReturnToMenu()
    {
        GoToScene(ScenesManager.SceneTypes.Menu);
    }
    public void GoToDeckbuilder()
    {
        GoToScene(ScenesManager.SceneTypes.Deckbuilder);
    }
    /// <summary>
    /// An empty deck always blocks play. Otherwise, unless DontEnforceRules is set, all three rules
    /// are checked so each broken one shows its alert: at least 20 cards, total value at most
    /// maxCardValue, and no more boss cards than bosscardsAllowed.
    /// </summary>
    public void GoToPlay()
    {
        // If you have no cards in your deck, don't allow it.
        if (CardManager.deck.Count == 0)
        {
            Singleton<GameManager>.Instance.ShowAlert("You cannot enter play mode without cards in your deck.");
            return;
        }
        if (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules))
        {
            GoToScene(ScenesManager.SceneTypes.Play);
            return;
        }
        int deckValue = 0;
        int bosscardNumber = 0;
        bool telledThis = false;
        foreach (Card c in CardManager.deck)
        {
            deckValue += c.value;
            if (c.isBossCard) bosscardNumber++;
        }
        telledThis = true;
        if (CardManager.deck.Count < 20)
        {
            Singleton<GameManager>.Instance.ShowAlert("You have less than 20 cards.");
            telledThis = false;
        }
        if (Singleton<GameManager>.Instance.maxCardValue < deckValue)
        {
            Singleton<GameManager>.Instance.ShowAlert("The deckvalue exceeds your limit.");
            telledThis = false;
        }
        if (Singleton<GameManager>.Instance.bosscardsAllowed < bosscardNumber)
        {
            Singleton<GameManager>.Instance.ShowAlert("You have too many boss cards.");
            telledThis = false;
        }
        if (telledThis)GoToScene(ScenesManager.SceneTypes.Play);
    }
}
