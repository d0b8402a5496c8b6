/*
 * Keeps the shared card canvas's CanvasScaler in step with whichever CanvasPositioner is active,
 * copying that canvas's ratio and reference resolution. It then matches height or width depending
 * on whether the screen is wider than that ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsScaler : MonoBehaviour
{
    [Header("General")]
    public Canvas canvas;

    public CanvasScaler scaler;

    [HideInInspector] public float ratio;
    [HideInInspector] public Vector2 resolution; 

    // Start is called before the first frame update
    protected void Start()
    {
        ratio = scaler.referenceResolution.x / scaler.referenceResolution.y;
    }

    public void ReCheck(float currentRatio, CanvasPositioner activeCanvasPositioner)
    {
        ratio = activeCanvasPositioner.ratio;

        var activeScaler = activeCanvasPositioner.GetComponent<CanvasScaler>();
        // Without a CanvasScaler on the active canvas, the resolution from the previous call is
        // reused.
        if(activeScaler != null)
            resolution = activeScaler.referenceResolution;
        

        scaler.referenceResolution = resolution;
        // Example: a 2.0 screen against a 1.78 canvas matches height (1), while a 1.5 screen
        // matches width (0).
        if (currentRatio > ratio)
        {
            scaler.matchWidthOrHeight = 1.0f;
        }else
        {
            scaler.matchWidthOrHeight = 0f;
            return;
        }
    }
}
