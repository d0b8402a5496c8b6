using UnityEngine;

/// <summary>
/// The positional values of a RectTransform, kept apart from any object.
/// </summary>
public struct FakeRect
{
    public Vector2 anchorMin;
    public Vector2 anchorMax;
    public Vector2 anchoredPosition;
    public Vector2 sizeDelta;
    public Vector3 position;
    public Vector3 localScale;
}
