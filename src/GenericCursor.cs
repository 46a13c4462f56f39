/*
 * Drives a UI image cursor from one hand of the pose manager's current pose. Each frame it maps
 * the hand to 0..1 screen coordinates, eases the cursor toward that point and scales by the canvas
 * pixel size. It then clamps to the screen and an optional bottom limit and places the image. When
 * two cursors are not allowed, it hides itself off the canvas while its sibling's last placed
 * position counts as on screen. previousPosition records each placement so that sibling can query
 * it.
 */
using UnityEngine;

public class GenericCursor : MonoBehaviour
{
    public float smoothFactor = 5f;
    public bool rightHand = true;

    public UnityEngine.UI.Image cursor;
    public Vector3 cursorScreenPos = Vector3.zero;
    public RectTransform targetTransform;
    /// <summary>
    /// Target in 0..1 canvas units, refreshed by GetScreenPosition. It keeps its last value when
    /// there is no pose manager or pose.
    /// </summary>
    Vector3 handScreenPos;

    public bool lockHorizontal = true;

    public bool stayOnScreen = true;

    private float bottomAllowedArea = 100f; // Don't go behind the text
    
    public bool allowTwoCursors = false;
    public RectTransform bottomLimit;
    GenericCursor otherCursor;
    private Vector2 previousPosition;

    // Start is called before the first frame update
    void Start() { }
    
    private void OnEnable()
    {
        if (Mibelia.JSONHandler.instance)
        {
            // The config's free-cursor flag turns off the fixed-x mode.
            this.lockHorizontal = !Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.freeCursor;
        }
        if (otherCursor == null)
        {
            // Needs at least two GenericCursor components under the parent, since index 1 is read;
            // whichever entry is not this one becomes the sibling.
            var cursors = transform.parent.GetComponentsInChildren<GenericCursor>();
            if (cursors[0] == this)
            {
                otherCursor = cursors[1];
            }
            else
            {
                otherCursor = cursors[0];
            }
        }

        // Starts off the canvas so the sibling does not see this cursor as on screen before its
        // first placement.
        previousPosition = new Vector2(-1000f, -1000f);
    }
    
    private void Update()
    {
        GetScreenPosition();

        // Smooth the movement
        float smooth = smoothFactor * Time.deltaTime;
        // A zero frame time would stop the lerp, so the cursor snaps to the target instead.
        if (smooth == 0)
        {
            smooth = 1;
        }

        // Vector3.Lerp clamps t to 1; with factor 5 at 60 fps, each frame covers about 8% of the
        // remaining distance.
        cursorScreenPos = Vector3.Lerp(cursorScreenPos, handScreenPos, smooth);
        Vector2 cursorPosition;

        Rect canvasRect = cursor.canvas.pixelRect;
        // A value of 0.58 on a 1920-pixel-wide canvas gives about 1114.
        cursorPosition = new Vector2(cursorScreenPos.x * canvasRect.width, cursorScreenPos.y * canvasRect.height);

        // Check bounds
        if (this.stayOnScreen)
        {
            // Keeps the cursor's centre at least a quarter of its size away from each edge.
            if (cursorPosition.x < cursor.rectTransform.sizeDelta.x * 0.25f)
            {
                cursorPosition.x = cursor.rectTransform.sizeDelta.x * 0.25f;
            }
            else if (cursorPosition.x > canvasRect.width - cursor.rectTransform.sizeDelta.x * 0.25f)
            {
                cursorPosition.x = canvasRect.width - cursor.rectTransform.sizeDelta.x * 0.25f;
            }

            if (cursorPosition.y < cursor.rectTransform.sizeDelta.y * 0.25f)
            {
                cursorPosition.y = cursor.rectTransform.sizeDelta.y * 0.25f;
            }
            else if (cursorPosition.y > canvasRect.height - cursor.rectTransform.sizeDelta.y * 0.25f)
            {
                cursorPosition.y = canvasRect.height - cursor.rectTransform.sizeDelta.y * 0.25f;
            }
        }

        // Applied after the screen clamp, so the bottom limit wins over the top bound if the two
        // conflict.
        if (bottomLimit && cursorPosition.y < bottomLimit.position.y)
        {
            cursorPosition.y = bottomLimit.position.y;
        }
        
        if (this.allowTwoCursors)
        {
            cursor.rectTransform.position = cursorPosition;
        }
        else if (!otherCursor.IsOnScreen())
        {
            cursor.rectTransform.position = cursorPosition;
        }
        else
        {
            // Parks the image off the canvas; its recorded position then fails IsOnScreen for the
            // sibling.
            cursor.rectTransform.position = new Vector2(-1000f, -1000f);
        }

        previousPosition = cursor.rectTransform.position;
    }

    /// <summary>
    /// Tests the last placed position against the same quarter-size margins as the clamp, but the
    /// bottom margin is raised by bottomAllowedArea. A cursor within 100 px above the lower clamp
    /// therefore counts as off screen.
    /// </summary>
    public bool IsOnScreen()
    {
        Rect canvasRect = cursor.canvas.pixelRect;
        
        return (previousPosition.x >= cursor.rectTransform.sizeDelta.x * 0.25f &&
                previousPosition.x <= canvasRect.width - cursor.rectTransform.sizeDelta.x * 0.25f &&
                previousPosition.y >= cursor.rectTransform.sizeDelta.y * 0.25f + this.bottomAllowedArea &&
                previousPosition.y <= canvasRect.height - cursor.rectTransform.sizeDelta.y * 0.25f);
    }
    
    void GetScreenPosition()
    {
        if (GenericPoseManager.instance == null || GenericPoseManager.instance.Pose == null)
        {
            return;
        }

        float aspectRatio = (float)Screen.width / (float)Screen.height;
        if (this.rightHand)
        {
            handScreenPos = GenericPoseManager.instance.Pose.joints[(int)Joints.RightHand].position.ToVector(); // Right hand

            if (lockHorizontal)
            {
                // Position the cursor to the right to simulate a hand cursor on the right hand
                if (aspectRatio > 1f)
                {
                    // The right cursor uses a fixed x of 0.58 on wide screens and 0.75 on tall
                    // ones; the left branch uses 0.42 and 0.25, symmetric about 0.5.
                    handScreenPos.x = 0.58f; // Wide screen
                }
                else
                {
                    handScreenPos.x = 0.75f; // Tall screen
                }
            }
            else
            {
                // Free mode maps pose x from -1..1 onto 0..1, so 0.4 becomes 0.7.
                handScreenPos.x *= 0.5f;
                handScreenPos.x += 0.5f;
            }
            
            // y is only halved, with no offset, so pose y 1 gives 0.5, and negative y lands below
            // the canvas before clamping.
            handScreenPos.y *= 0.5f;
            // Position the cursor more to the bottom
            if (lockHorizontal)
            {
                // Pose y 1 gives 0.5 * 1.5 = 0.75, which is capped to 0.65.
                handScreenPos.y = Mathf.Min(handScreenPos.y * 1.5f, 0.65f);
            }
        }
        else
        {
            // Mirrors the right-hand branch, but with the left hand and left-side fixed x values.
            handScreenPos = GenericPoseManager.instance.Pose.joints[(int)Joints.LeftHand].position.ToVector(); // Left hand
            
            if (lockHorizontal)
            {
                if (aspectRatio > 1f)
                {
                    handScreenPos.x = 0.42f; // Wide screen
                }
                else
                {
                    handScreenPos.x = 0.25f; // Tall screen
                }
            }
            else
            {
                handScreenPos.x *= 0.5f;
                handScreenPos.x += 0.5f;
            }
            
            handScreenPos.y *= 0.5f;
            // Position the cursor more to the bottom
            if (lockHorizontal)
            {
                handScreenPos.y = Mathf.Min(handScreenPos.y * 1.5f, 0.65f);
            }
        }
    }
}
