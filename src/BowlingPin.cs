/*
 * Represents one pin. It reports whether it stands (up-axis y above 0.7) or has tilted since the
 * last frame, and it can return to its triangle slot, frozen as kinematic.
 */
using UnityEngine;

public class BowlingPin : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;

    private int row;
    private int xInRow;
    private float spacing;
    private float previousY;
    private bool falling;

    private void Start()
    {
        previousY = transform.up.y;
    }

    private void Update()
    {
        // Any change in up-axis y larger than 0.000001 since the last frame counts as falling.
        falling = Mathf.Abs(previousY - transform.up.y) > 0.000001;
        previousY = transform.up.y;
    }

    public bool IsUpright()
    {
        return transform.up.y > 0.7f;
    }

    public bool IsFalling()
    {
        return falling;
    }

    public void SetKinematic(bool value)
    {
        rb.isKinematic = value;
    }

    public void SetPinPosition(int row, int xInRow, float spacing)
    {
        this.row = row;
        this.xInRow = xInRow;
        this.spacing = spacing;

        ResetPin();
    }

    public void ResetPin()
    {
        rb.isKinematic = true;

        // Each row is centered on x=0 and sits further back in z; with spacing 1, row 3 gives x of
        // -1, 0 and 1 at z=2.
        transform.localPosition = new Vector3(
                -((row - 1) * spacing) / 2 + spacing * xInRow,
                0,
                (row - 1) * spacing
            );

        transform.rotation = Quaternion.identity;
    }
}
