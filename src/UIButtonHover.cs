/*
 * Clicks its button when either on-screen hand cursor stays over it for hoverClickSpeed seconds,
 * and fills an image as the hover progresses. Cursors are looked up by name, or taken from the UI
 * controller's cursor pair and sorted by hand. While hovered, a button deselects every other
 * instance in the list gathered on enable. Input is ignored until a user is detected, for
 * activationDelay after enabling, and for afterClickDelay after a click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mibelia;

public class UIButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Button button;
    public Image fillImage;
    public float activationDelay;
    public float afterClickDelay;
    public float hoverClickSpeed = 1f;

    private GameObject guiCursorLeft;
    private GameObject guiCursorRight;
    bool hovering;
    float hoverStartTime;

    /// <summary>
    /// Snapshot of all hover buttons at enable time, including this one; buttons created later are
    /// not in it.
    /// </summary>
    UIButtonHover[] otherButtons;

    float activateTime;
    float clickTime;

    void Start()
    {
        button = GetComponent<Button>();
        guiCursorLeft = GameObject.Find("GUICursorLeft");
        guiCursorRight = GameObject.Find("GUICursorRight");
    }

    private void OnEnable()
    {
        hovering = false;
        hoverStartTime = 0f;
        // Start of the activation delay checked in Update.
        activateTime = Time.unscaledTime;
        fillImage.fillAmount = 0f;

        otherButtons = FindObjectsOfType<UIButtonHover>();

        // Runs when the name lookup in Start found nothing. On the first enable, which comes
        // before Start, the fields are still null, so this path runs then too.
        if (!guiCursorLeft || !guiCursorRight)
        {
            GenericCursor[] cursors = UIController.instance.GetCursors();

            // Exactly two cursors are required; otherwise an error is logged and the cursor fields
            // stay as they were.
            if(cursors == null || cursors.Length != 2)
            {
                Debug.LogError("UIButtonHover: Error retrieving cursors");
                return;
            }

            if(cursors[0].rightHand)
            {
                guiCursorRight = cursors[0].gameObject;
                guiCursorLeft = cursors[1].gameObject;
            }
            else
            {
                guiCursorRight = cursors[1].gameObject;
                guiCursorLeft = cursors[0].gameObject;
            }
        }
    }

    void Update()
    {
        if (!GenericPoseManager.instance.UserDetected)
        {
            return;
        }

        if(activateTime + activationDelay > Time.unscaledTime)
        {
            return;
        }

        if (clickTime + afterClickDelay > Time.unscaledTime)
        {
            return;
        }

        if (guiCursorLeft && guiCursorRight)
        {
            // A hidden cursor clears the selection and the hover state.
            if(!guiCursorLeft.activeInHierarchy || !guiCursorRight.activeInHierarchy)
            {
                SelectButton(false);
                hovering = false;
                return;
            }

            RectTransform rt = gameObject.GetComponent<RectTransform>();
            if (rt.Overlaps(guiCursorLeft.GetComponent<RectTransform>()) || rt.Overlaps(guiCursorRight.GetComponent<RectTransform>()))
            {
                SelectButton(true);

                if (!hovering)
                {
                    hovering = true;
                    // Hover timing uses scaled Time.time while the delays use unscaled time, so
                    // the fill stops advancing when time scale is 0.
                    hoverStartTime = Time.time;                    
                }

                //disable others
                foreach(var ub in otherButtons)
                {
                    if(ub != this)
                    {
                        ub.SelectButton(false);
                    }
                }

            }
            else
            {
               
                hovering = false;
                fillImage.fillAmount = 0;
            }
        }

        // A start time of exactly 0 counts as no hover.
        if (hovering && hoverStartTime != 0)
        {
            // With hoverClickSpeed 1, half a second over the button gives a fill of 0.5.
            fillImage.fillAmount = (Time.time - hoverStartTime) / hoverClickSpeed;

            if (Time.time - hoverStartTime > hoverClickSpeed)
            {
                hovering = false;
                // Starts the afterClickDelay lockout. Because hovering is cleared, a cursor still
                // over the button begins a new hover timing afterward.
                clickTime = Time.unscaledTime;
                button.onClick.Invoke();
            }
        }
    }

    public void SetHover(bool hover)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Clears the fill when deselecting, and selects the button in the event system when selecting;
    /// deselecting leaves the event system's selection unchanged.
    /// </summary>
    public void SelectButton(bool selected)
    {
        if(fillImage && !selected)
        {
            fillImage.fillAmount = 0;
        }

        if (selected)
        {
            button.Select();
        }
    }
}
