/*
 * Fills a progress bar while the pose manager detects a user, and hides the overlay once detection
 * has added up to confirmationTime seconds of unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWebcamOverlay : MonoBehaviour
{
    public float confirmationTime = 2;
    public UIWebcamImage image;
    public Image progressBar;

    private float confirmationProgress;

    void OnEnable()
    {
        confirmationProgress = 0;
    }

    void Update()
    {
        GenericPoseManager manager = GenericPoseManager.instance;
        if (!manager)
        {
            return;
        }
        if (manager.UserDetected)
        {
            // Progress only pauses when detection is lost; it does not reset. Example: with
            // confirmationTime 2, one second of detection gives fillAmount 0.5.
            confirmationProgress += Time.unscaledDeltaTime;
        }
        confirmationProgress = Mathf.Clamp(confirmationProgress, 0, confirmationTime);
        progressBar.fillAmount = confirmationProgress / confirmationTime;
        if (confirmationProgress >= confirmationTime)
        {
            gameObject.SetActive(false);
        }
    }
}
