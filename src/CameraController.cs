/*
 * Drives camera zoom, vignette and rotation effects. Boost and DampenSpeed set a target local
 * position and FOV and raise cameraEffectActive. UpdateCameraEffects eases position, FOV and
 * vignette toward that target on each call, clears the flag once within 0.01 of it, and afterwards
 * eases back to the rest values captured in Start. Vignette edits write into the post-processing
 * profile, and OnDisable puts the initial values back. FaceTransform and FaceSpline each stop
 * running coroutines and rotate over rotationDuration, toward a target or back to the starting
 * local rotation.
 */
using System.Collections;
using UnityEngine;
using Mibelia;
using UnityEngine.PostProcessing;

/// <summary>
/// Controls camera effects like zoom or screenshake.
/// </summary>
public class CameraController : MonoBehaviour
{

    public bool cameraGizmos;
    public Vector3 initialPos;
    public float initialFov;

    private Vector3 endPos;
    private float endFov;
    public bool cameraEffectActive;

    private PlayerController playerController;

    private Quaternion originalRotation;
    private Vector3 originalPosition;

    private bool freeze;

    [Header("Post process effect options")]
    public PostProcessingProfile postProcessProfile;
    public bool useScreenshake = true;

    public bool vignetteEffectActive;
    public float vignetteInitialIntensity;
    public float vignetteEffectIntensity = 0.75f;
    public Color vignetteInitialColor = Color.black;
    public Color vignetteEffectColor = Color.red;

    float rotationDuration = 1f;

    // Use this for initialization
    void Start()
    {
        // These local-space rest values are where the camera settles when no effect is active, and
        // Boost and DampenSpeed offset from them.
        initialPos = gameObject.transform.localPosition;
        initialFov = gameObject.GetComponent<Camera>().fieldOfView;

        originalRotation = transform.localRotation;
        originalPosition = transform.localPosition;

        playerController = FindObjectOfType<PlayerController>();

        // The vignette baseline is read only when a PostProcessingBehaviour is present; otherwise
        // postProcessProfile and the baselines keep their inspector values.
        if (gameObject.GetComponent<PostProcessingBehaviour>())
        {
            postProcessProfile = gameObject.GetComponent<PostProcessingBehaviour>().profile;
            vignetteInitialIntensity = postProcessProfile.vignette.settings.intensity;
            vignetteInitialColor = postProcessProfile.vignette.settings.color;
        }
    }

    /// <summary>
    /// Puts the initial vignette back so the profile does not keep effect values after this
    /// component is disabled.
    /// </summary>
    void OnDisable()
    {
        ResetVignette();
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDrawGizmos()
    {
        if (cameraGizmos)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, 2);

            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);

            Gizmos.DrawFrustum(transform.position, Camera.main.fieldOfView, 10, 1, 1f);
        }
    }

    void UpdateCameraEffects()
    {
        if (freeze)
        {
            return;
        }

        if (cameraEffectActive)
        {

            // A t of 7 × deltaTime moves a fixed fraction of the remaining gap each call, about
            // 0.117 at 60 fps, so the approach slows near endPos.
            Vector3 newPos = Vector3.Slerp(gameObject.transform.localPosition, endPos, 7 * Time.deltaTime);
            // At 60 fps t ≈ 0.167, and SmoothStep turns that into about 0.074 of the remaining FOV
            // gap per call.
            float newFov = Mathf.SmoothStep(gameObject.GetComponent<Camera>().fieldOfView, endFov, 10 * Time.deltaTime);


            Vector3 posCheck = endPos - newPos;

            // On the call that lands within 0.01, position and FOV are not written; only the final
            // vignette state is applied and the effect ends.
            if (posCheck.magnitude < 0.01f)
            {
                cameraEffectActive = false;

                if (vignetteEffectActive)
                {
                    ChangeVignette(vignetteEffectIntensity, vignetteEffectColor);
                }
                else
                {
                    ResetVignette();
                }
                return;
            }

            gameObject.transform.localPosition = newPos;
            gameObject.GetComponent<Camera>().fieldOfView = newFov;
            if (vignetteEffectActive)
            {
                float newIntesity = Mathf.SmoothStep(postProcessProfile.vignette.settings.intensity, vignetteEffectIntensity, 10 * Time.deltaTime);
                ChangeVignette(newIntesity, vignetteEffectColor);
            }
            else
            {
                ResetVignette();
            }
        }
        else
        {
            // The return trip uses slower rates (1.5 for position, 5 for FOV and vignette) than
            // the effect itself.
            if ((initialPos - gameObject.transform.position).magnitude > 0.01f)
            {

                gameObject.transform.localPosition = Vector3.Slerp(gameObject.transform.localPosition, initialPos, 1.5f * Time.deltaTime);
                gameObject.GetComponent<Camera>().fieldOfView = Mathf.SmoothStep(gameObject.GetComponent<Camera>().fieldOfView, initialFov, 5 * Time.deltaTime);
                if (vignetteEffectActive)
                {
                    float newIntesity = Mathf.SmoothStep(postProcessProfile.vignette.settings.intensity, vignetteInitialIntensity, 5 * Time.deltaTime);
                    ChangeVignette(newIntesity, vignetteEffectColor);
                }
                else
                {
                    ResetVignette();
                }
            }
            else
            {
                // Once close enough, the rest values are set exactly so the slowing approach ends.
                gameObject.transform.localPosition = initialPos;
                gameObject.GetComponent<Camera>().fieldOfView = initialFov;

                ResetVignette();
            }
        }
    }

    public void Boost(float boostAmount)
    {
        cameraEffectActive = true;
        // Boost pulls the camera back and widens the view; boostAmount 2 with initialFov 60 gives
        // z − 0.2 and FOV 80.
        endPos = new Vector3(initialPos.x, initialPos.y, initialPos.z - 0.1f * boostAmount);
        endFov = initialFov + 10f + (boostAmount * 5f);

        vignetteEffectActive = false;
    }

    public void DampenSpeed(float dampAmount)
    {
        cameraEffectActive = true;
        // DampenSpeed mirrors Boost; dampAmount 2 with initialFov 60 gives z + 0.2 and FOV 40.
        endPos = new Vector3(initialPos.x, initialPos.y, initialPos.z + (0.1f * dampAmount));
        endFov = initialFov - 10f - (dampAmount * 5f);


        vignetteEffectActive = false;
    }

    #region VIGNETTE CONTROL
    public void ChangeVignette(float intensity, Color color)
    {
        // The settings are copied, edited and assigned back whole, because editing only the copy
        // would leave the profile unchanged.
        var vignetteSettings = postProcessProfile.vignette.settings;
        vignetteSettings.intensity = intensity;
        vignetteSettings.color = color;
        postProcessProfile.vignette.settings = vignetteSettings;
    }

    public void ResetVignette()
    {
        var vignetteSettings = postProcessProfile.vignette.settings;
        vignetteSettings.intensity = vignetteInitialIntensity;
        vignetteSettings.color = vignetteInitialColor;
        postProcessProfile.vignette.settings = vignetteSettings;
        vignetteEffectActive = false;
    }
    #endregion

    #region AUTO ADJUST
    public void FaceTransform(Transform target)
    {
        // Stopping first keeps two rotation coroutines from writing the rotation at the same time.
        StopAllCoroutines();

        StartCoroutine(FaceTransformRotation(target));
    }

    public void FaceSpline()
    {
        StopAllCoroutines();

        StartCoroutine(FaceSplineRotation());
    }

    IEnumerator FaceTransformRotation(Transform target)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        // Start and target rotations are fixed once here, so later movement of the target is not
        // followed.
        Quaternion startRotation = transform.rotation;
        Vector3 relativePos = target.position - transform.position;
        Quaternion targetRotation = Quaternion.LookRotation(relativePos, Vector3.up);

        float dt = 0;
        while (dt < rotationDuration)
        {
            dt += Time.deltaTime;

            // Quaternion.Slerp clamps t, so the final step, where dt passes rotationDuration,
            // lands on the target rotation.
            transform.rotation = Quaternion.Slerp(startRotation, targetRotation, dt / rotationDuration);
            yield return wait;
        }
    }

    IEnumerator FaceSplineRotation()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        Quaternion startRotation = transform.localRotation;

        float dt = 0;
        while (dt < rotationDuration)
        {
            dt += Time.deltaTime;

            transform.localRotation = Quaternion.Slerp(startRotation, originalRotation, dt / rotationDuration);
            yield return wait;
        }
        // Sets the exact rest rotation after the loop ends.
        transform.localRotation = originalRotation;
    }

    #endregion

}
