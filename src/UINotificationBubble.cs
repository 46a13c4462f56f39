/*
 * Shows a text bubble that scales in, stays for displayDuration seconds, scales out and hides, all
 * in unscaled time so it keeps running during pause. Three flags form a state machine in Update,
 * and at most one of them acts per frame. Notify starts it, Disappear jumps to the scale-out, and
 * StopNotifications hides the bubble at once. Visibility is the Image's enabled flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINotificationBubble : MonoBehaviour
{
    public float displayDuration = 2;
    public float appearDuration = 0.1f;
    public float disappearDuration = 0.1f;

    private TextMeshProUGUI notificationText;
    private Image bubbleImage;
    private bool appearing = false;
    private bool displaying = false;
    private bool disappearing = false;
    private bool persistent = false;
    private float currentTimer;
    private float currentScale = 1;


    // Start is called before the first frame update
    void Start()
    {
        // Notify may run before Start. In that case appearing is already true, and the bubble is
        // not hidden here.
        getImageAndText();
        if (!appearing)
        {
            notificationText.enabled = false;
            bubbleImage.enabled = false;
        }
        
        if (Mibelia.JSONHandler.instance && Mibelia.JSONHandler.instance.currentConfig != null)
        {
            // A loaded configuration overrides the displayDuration set in the Inspector.
            displayDuration = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.notificationDuration;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (appearing)
        {
            if (currentScale < 1)
            {
                // Example: with appearDuration 0.1, a 0.02 s frame adds 0.2 to the scale, so the
                // bubble grows in about five frames.
                currentScale += Time.unscaledDeltaTime / appearDuration;
                transform.localScale = new Vector3(currentScale, currentScale, currentScale);
            }
            if (currentScale >= 1)
            {
                currentScale = 1;
                transform.localScale = new Vector3(currentScale, currentScale, currentScale);
                appearing = false;
                displaying = true;
                currentTimer = 0;
            }
        }
        else if (displaying)
        {
            currentTimer += Time.unscaledDeltaTime;
            // Persistent bubbles stay until Disappear or StopNotifications is called.
            if (!persistent && currentTimer > displayDuration)
            {
                displaying = false;
                disappearing = true;
            }
        }
        else if (disappearing)
        {
            if (currentScale > 0)
            {
                currentScale -= Time.unscaledDeltaTime / disappearDuration;
                transform.localScale = new Vector3(currentScale, currentScale, currentScale);
            }
            if (currentScale <= 0)
            {
                currentScale = 0;
                transform.localScale = new Vector3(currentScale, currentScale, currentScale);
                disappearing = false;
                notificationText.enabled = false;
                bubbleImage.enabled = false;
            }
        }
    }

    public void Notify(string text, bool persistent = false, AudioClip clip = null)
    {
        getImageAndText();
        // A bubble that is already shown and not scaling out is kept, and the new text is dropped.
        // A bubble that is scaling out restarts from scale 0 with the new text.
        if (bubbleImage.enabled && !disappearing)
        {
            return;
        }
        if (notificationText != null)
        {
            notificationText.text = text;
        }
        notificationText.enabled = true;
        bubbleImage.enabled = true;
        transform.localScale = Vector3.zero;
        currentTimer = 0;
        currentScale = 0;
        appearing = true;
        this.persistent = persistent;

        if (clip != null)
        {
            AudioSource a = GetComponent<AudioSource>();
            if (a)
            {
                a.PlayOneShot(clip);
            }
        }
    }

    public void Disappear()
    {
        appearing = false;
        displaying = false;
        disappearing = true;
    }

    public void StopNotifications()
    {
        getImageAndText();
        notificationText.enabled = false;
        bubbleImage.enabled = false;

        appearing = false;
        displaying = false;
        disappearing = false;
        currentTimer = 0;
        currentScale = 0;
    }

    public bool IsVisible()
    {
        return bubbleImage.enabled;
    }

    /// <summary>
    /// Looks up the components lazily, so Notify and StopNotifications work even when called before
    /// Start. The text search includes inactive children.
    /// </summary>
    private void getImageAndText()
    {
        if (!notificationText)
        {
            notificationText = gameObject.GetComponentInChildren<TextMeshProUGUI>(true);
        }
        if (!bubbleImage)
        {
            bubbleImage = gameObject.GetComponent<Image>();
        }
    }
}
