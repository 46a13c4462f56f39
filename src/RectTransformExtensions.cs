/*
 * Adds extension methods that work out a RectTransform's rectangle in world space and test two
 * such rectangles for overlap.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension class that adds functionalities to RectTransforms
/// </summary>
public static class RectTransformExtensions
{
    public static bool Overlaps(this RectTransform a, RectTransform b)
    {
        return a.WorldRect().Overlaps(b.WorldRect());
    }
    /// <summary>
    /// allowInverse is passed to Rect.Overlaps, which then also accepts rectangles with negative
    /// width or height, as a negative lossy scale produces.
    /// </summary>
    public static bool Overlaps(this RectTransform a, RectTransform b, bool allowInverse)
    {
        return a.WorldRect().Overlaps(b.WorldRect(), allowInverse);
    }

    public static Rect WorldRect(this RectTransform rectTransform)
    {
        // Treats position as the rectangle's centre and rotation is ignored. Example: sizeDelta
        // 100x50, lossyScale 2 and position (10,10) give x -90, y -40, width 200, height 100.
        Vector2 size = rectTransform.sizeDelta;
        float lossyScaleX = size.x * rectTransform.lossyScale.x;
        float lossyScaleY = size.y * rectTransform.lossyScale.y;
        Vector3 worldPosition = rectTransform.position;
        Rect worldRect = new Rect(worldPosition.x - lossyScaleX / 2, worldPosition.y - lossyScaleY / 2, lossyScaleX, lossyScaleY);
        return worldRect;
    }
}
