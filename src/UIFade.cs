/*
 * Fades a full-screen Image by changing its alpha in unscaled time, so fades still run while the
 * game is paused. With fadeIn true, alpha falls from 1 to 0 over duration and the object then
 * deactivates. With fadeIn false, alpha rises from 0 to 1 and the object stays active.
 * TransitionFade instead runs a fixed rise and fall that takes over Update until it ends. isFading
 * blocks the guarded StartToFade calls while a fade runs.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A script that fades the screen
/// </summary>
public class UIFade : MonoBehaviour
{
    public Image FadeImage;
    public float duration = 1.5f;
    public bool fadeIn = true;

    private float startTime;
    /// <summary>
    /// Seconds for each half of TransitionFade, so the whole transition takes 0.6 s.
    /// </summary>
    private readonly float transitionHalf = .3f;
    public bool isFading = false;

    /// <summary>
    /// When false, Start assigns neither FadeImage nor a starting alpha.
    /// </summary>
    public bool doInit = true;

    [Header("Runtime test")]
    public bool fadeNow = false;

    private bool transitionFade;

    //Starts the Fade, is always going in that direction the sprite started off in.
    void Start()
    {
        if (!doInit)
        {
            return;
        }
        if (!FadeImage)
        {
            FadeImage = gameObject.GetComponent<Image>();
        }
        startTime = Time.unscaledTime;
        isFading = true;
        if (fadeIn)
        {
            FadeImage.color = new Color(1, 1, 1, 1);
        }
        else
        {
            FadeImage.color = new Color(1, 1, 1, 0);
        }
    }

    void Update()
    {
        if (fadeNow)
        {
            StartToFade(!fadeIn);
            fadeNow = false;
        }
        if (FadeImage)
        {
            if (transitionFade)
            {
                if (Time.unscaledTime - startTime < transitionHalf)
                {
                    // Example: 0.15 s in gives lerpValueA 0.5 and alpha 0.5. The return below
                    // keeps the normal fade from overwriting this value.
                    float lerpValueA = (Time.unscaledTime - startTime) / transitionHalf;
                    float a = Mathf.Lerp(0, 1, lerpValueA);
                    FadeImage.color = new Color(FadeImage.color.r, FadeImage.color.g, FadeImage.color.b, a);
                }
                else if (Time.unscaledTime - startTime < transitionHalf * 2)
                {
                    float lerpValueB = (Time.unscaledTime - (startTime + transitionHalf)) / transitionHalf;
                    float b = Mathf.Lerp(1, 0, lerpValueB);
                    FadeImage.color = new Color(FadeImage.color.r, FadeImage.color.g, FadeImage.color.b, b);
                }
                else
                {
                    transitionFade = false;
                    isFading = false;
                    gameObject.SetActive(false);
                }
                return;
            }
            // Mathf.Lerp clamps, so alpha holds at its end value once duration has passed.
            // Example: 0.75 s into a 1.5 s fade-in gives alpha 0.5.
            float lerpValue = (Time.unscaledTime - startTime) / duration;

            if (fadeIn)
            {
                float a = Mathf.Lerp(1, 0, lerpValue);
                FadeImage.color = new Color(1, 1, 1, a);
                if (a <= 0)
                {
                    isFading = false;
                    gameObject.SetActive(false);
                }
            }
            else
            {
                float a = Mathf.Lerp(0, 1, lerpValue);
                FadeImage.color = new Color(1, 1, 1, a);
                if (a >= 1)
                {
                    isFading = false;
                }
            }
        }
    }

    //Cancels a running transition fade.
    void OnDisable()
    {
        transitionFade = false;
    }

    //Call this method to fade OUT the sprite
    public void StartToFadeOut()
    {
        // Skips the isFading and direction checks. Update then drives alpha from 1 down to 0 and
        // deactivates the object.
        FadeImage.color = new Color(1, 1, 1, 0);
        startTime = Time.unscaledTime;
        isFading = true;
        fadeIn = true;
    }

    //Call this method to fade IN the sprite
    public void StartToFadeIn()
    {
        // Also skips the checks. Update then drives alpha from 0 up to 1 and leaves the object
        // active.
        FadeImage.color = new Color(1, 1, 1, 1);
        startTime = Time.unscaledTime;
        isFading = true;
        fadeIn = false;
    }

    //Call this method to change the direction of the fade
    public void StartToFade(bool fadeIn)
    {
        // Ignores the call while a fade runs or when that direction is already set, so repeated
        // calls do not restart the timer.
        if (isFading || (fadeIn == this.fadeIn))
        {
            return;
        }
        FadeImage.color = new Color(1, 1, 1, fadeIn ? 1 : 0);
        startTime = Time.unscaledTime;
        isFading = true;
        this.fadeIn = fadeIn;
    }

    //Call this method to change the direction of the fade
    public void StartToFade(bool fadeIn, bool force)
    {
        // force skips both checks and restarts the fade at once.
        if (force)
        {
            FadeImage.color = new Color(1, 1, 1, fadeIn ? 1 : 0);
            startTime = Time.unscaledTime;
            isFading = true;
            this.fadeIn = fadeIn;
            return;
        }

        if (isFading || (fadeIn == this.fadeIn))
        {
            return;
        }
        FadeImage.color = new Color(1, 1, 1, fadeIn ? 1 : 0);
        startTime = Time.unscaledTime;
        isFading = true;
        this.fadeIn = fadeIn;
    }

    public void StartToFade()
    {
        if (!isFading)
        {
            StartToFade(!fadeIn);
        }
    }

    public void TransitionFade()
    {
        TransitionFade(new Color(1, 1, 1, 0));
    }
    public void TransitionFade(Color color)
    {
        // Only the RGB of color lasts, because Update sets alpha from the next frame on.
        FadeImage.color = color;
        startTime = Time.unscaledTime;
        isFading = true;
        transitionFade = true;
    }

}
