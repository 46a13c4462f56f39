/*
 * Every frame, and also in edit mode, stretches and rotates its RectTransform into a bar of the
 * given thickness running from start to end.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates a line between two UI elements
/// </summary>
[ExecuteAlways]
public class UILine : MonoBehaviour
{
    public Transform start;
    public Transform end;

    public float thickness = 12f;

    void Update()
    {
        RectTransform rect = GetComponent<RectTransform>();
        float distance = Vector2.Distance(start.position, end.position);
        // The angle is measured from down, so the rect's local down axis points at end. Dividing
        // by lossyScale.x turns the world length into local units.
        float angle = Vector2.SignedAngle(Vector2.down, end.position - start.position);

        rect.position = start.position;
        rect.sizeDelta = new Vector2(thickness, distance / rect.lossyScale.x);
        rect.rotation = Quaternion.Euler(0, 0, angle);
    }
}
