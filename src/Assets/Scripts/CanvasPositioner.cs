/*
 * Keeps a Canvas at the reference resolution's aspect ratio. On Start it caches the four screen
 * positioner components, passes the reference ratio to the AspectRatioFitter, and tells the
 * CanvasScaler whether to match width or height for the current screen.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MenuPositioner))]
[RequireComponent(typeof(DeckbuilderPositioner))]
[RequireComponent(typeof(PlayPositioner))]
[RequireComponent(typeof(TalentBuilderPositioner))]
public class CanvasPositioner : MonoBehaviour
{
    [Header("General")]
    public Canvas canvas;
    public CanvasScaler scaler;
    [HideInInspector]
    public float ratio;
    public AspectRatioFitter fitter;

    [HideInInspector]
    public MenuPositioner menu;
    [HideInInspector]
    public DeckbuilderPositioner deckbuilder;
    [HideInInspector]
    public PlayPositioner play;
    [HideInInspector]
    public TalentBuilderPositioner talents;

    // Start is called before the first frame update
    void Start()
    {
        menu = GetComponent<MenuPositioner>();
        deckbuilder = GetComponent<DeckbuilderPositioner>();
        play = GetComponent<PlayPositioner>();
        talents = GetComponent<TalentBuilderPositioner>();

        // Width over height; for example, 1920x1080 gives about 1.78.
        ratio = scaler.referenceResolution.x / scaler.referenceResolution.y;

        fitter.aspectRatio = ratio;

        // The float cast avoids integer division of the two screen sizes.
        ReCheck((float)Screen.width / Screen.height);
    }

    public void ReCheck(float currentRatio)
    {
        // Screens wider than the reference match height (1), and the rest match width (0). For
        // example, 2560x1080 gives about 2.37 against 1.78, so it matches height.
        if (currentRatio > ratio)
        {
            scaler.matchWidthOrHeight = 1f;
        }
        else
        {
            scaler.matchWidthOrHeight = 0f;
        }
    }
}
