using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A node of the talent tree, made by the CardGenerator from the talent list.
/// </summary>
public class Talent : MonoBehaviour
{
    /// <summary>
    /// Each value is its own bit, so a talent can carry several types at once. HasFlag needs every
    /// bit of its argument, and HasFlag(Undefined) is true for every talent.
    /// </summary>
    [Flags]
    public enum TalentType
    {
        Undefined = 0,
        Physical = 1,
        Social = 2,
        Mental = 4,
        Magic = 8,
        Spectra = 16,
        AptitudeIncrease = 32,
        SubAptitude = 64,
        CardValueNode = 128,
        BossCardNode = 256,
        SpectraStartNode = 512,
        SpectraNode = 1024,
        Class = 2048,
        Capstone = 4096,
        Title = 8192,
        GrantsPower = 16384
    }

    public enum TalentConnection { NONE, Simple, OneWay, Choice }

    [Header("Talent Statistics")]
    public int id;
    public string title;
    public string talentTreeName;
    public TalentType type;
    public int[] simpleConnections = new int[0];
    public int[] oneWayConnections = new int[0];
    public int[] choiceConnections = new int[0];
    [Tooltip("The talent this one was taken from; 0 when it was not taken from another.")]
    public int preservedParent;

    [Header("Talent Display")]
    public Image nodeImage;
    public Text titleDisplay;
    [Tooltip("Show the title above the node instead of below it.")]
    public bool highTitleDisplay;
    public Image branchLine;
    public GameObject selectionMark;

    [HideInInspector] public int gridX;
    [HideInInspector] public int gridY;
    [HideInInspector] public int connectedNodes;
    [HideInInspector] public int totalChoices;
    [HideInInspector] public Talent branchParent;
    [HideInInspector] public TalentConnection parentConnection;

    /// <summary>
    /// The kind of connection this talent has to the talent with the given id.
    /// </summary>
    public TalentConnection GetConnection(int talentID)
    {
        // The arrays are checked in this order, so an id listed in more than one reports Simple
        // first, then OneWay, then Choice.
        if (Array.IndexOf(simpleConnections, talentID) >= 0) return TalentConnection.Simple;
        if (Array.IndexOf(oneWayConnections, talentID) >= 0) return TalentConnection.OneWay;
        if (Array.IndexOf(choiceConnections, talentID) >= 0) return TalentConnection.Choice;
        // A spectra node connects to every spectra start node.
        if (type.HasFlag(TalentType.SpectraNode) && Singleton<GameManager>.Instance.spectraIDs.Contains(talentID)) return TalentConnection.Simple;
        return TalentConnection.NONE;
    }

    /// <summary>
    /// Shows the title, above or below the node.
    /// </summary>
    public void ValuesChanged()
    {
        titleDisplay.text = title;
        titleDisplay.rectTransform.anchoredPosition = new Vector2(0, highTitleDisplay ? 60f : -60f);
    }

    /// <summary>
    /// Draws the line from the branch parent to this talent at the given opacity.
    /// </summary>
    public void BranchConnect(float opacity)
    {
        if (branchParent == null)
        {
            branchLine.gameObject.SetActive(false);
            return;
        }
        Vector2 difference = branchParent.transform.localPosition - transform.localPosition;
        branchLine.gameObject.SetActive(true);
        branchLine.color = new Color(branchLine.color.r, branchLine.color.g, branchLine.color.b, opacity);
        branchLine.rectTransform.sizeDelta = new Vector2(difference.magnitude, branchLine.rectTransform.sizeDelta.y);
        branchLine.rectTransform.anchoredPosition = difference * 0.5f;
        branchLine.transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg);
    }

    public void OnSelect()
    {
        selectionMark.SetActive(true);
    }

    public void OnDeselect()
    {
        selectionMark.SetActive(false);
    }

    /// <summary>
    /// Hands this talent to the talent picker when it is clicked there.
    /// </summary>
    public void Activate()
    {
        // Only acts while the current state is a TalentsPicker; clicks in any other state are
        // ignored.
        TalentsPicker picker = GameManager.GameState as TalentsPicker;
        if (picker != null)
        {
            picker.TalentActivated(this);
        }
    }
}
