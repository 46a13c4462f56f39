/*
 * Runs a three-throw distance minigame. A force bar sweeps between empty and full, and a completed
 * low-throw gesture launches a physics boot with an impulse scaled by the bar. After a fixed wait
 * the landing distance becomes points, a flag marks the spot and the boot is put back. Play waits
 * behind a tutorial phase; closing the tutorial leads through StartGame to a short delayed start
 * that clears tutorialShowing. Throws, resets and the tutorial run as coroutines, and ending the
 * game stops them all before the end screen hands the points to BootThrowManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia {
public class BootThrowMinigame : MonoBehaviour, GestureListener
{
    /// <summary>
    /// Fraction of the bar swept per second; at 1 a sweep from empty to full takes one second.
    /// </summary>
    [SerializeField, Tooltip("How fast the cursor in the fill bar move.")] public float forceBarSpeed = 1.0f;
    [SerializeField] private UIMinigameCanvas minigameCanvas;
    private PoseNetPoseDecoder poseNet;
    public GameObject boot;
    public Rigidbody bootRB;
    public GameObject bar;
    public Image fillBar;
    public GameObject cam1;
    public GameObject cam2;
    private bool isBootThrown;
    /// <summary>
    /// Direction of the bar sweep: true while the fill rises, false while it falls.
    /// </summary>
    private bool barFilling = true;
    /// <summary>
    /// Starts true, so Update keeps the bar, icons and labels hidden and gestures are ignored until
    /// StartGameDelayed clears it.
    /// </summary>
    private bool tutorialShowing = true;
    public int points;
    /// <summary>
    /// throws counts results still to be scored and drops after each landing is measured.
    /// throwsLeft drops at launch and only drives the icons, so the icons update at once while the
    /// game end waits for the last result.
    /// </summary>
    private int throws = 3;
    private int throwsLeft = 3;
    private float startTime;
    private bool gameStarted;
    private bool gameEnding;
    public Text throwsText;
    public Text distanceText;
    public Text pointText;
    private GameObject object1;
    private GameObject object2;
    public GameObject BootStartPosition;
    private float distance;
    private int score;
    public GameObject icons;
    public GameObject icon1;
    public GameObject icon2;
    public GameObject icon3;
    public GameObject flag;
    public GameObject flagParent;
    public TMP_Text zeroText;
    public TMP_Text hundredText;
    public Sprite tutorialSprite;

    /// <summary>
    /// The boot stays kinematic until MoveBoot, so it rests at its start pose; the wide camera
    /// starts active and the follow camera off.
    /// </summary>
    void Start()
    {
        bootRB.isKinematic = true;
        cam1.SetActive(true);
        cam2.SetActive(false);

        // Without a GestureManager no gesture is registered, so no throw can come from a gesture.
        if(GestureManager.instance)
        {
            GestureManager.instance.RegisterListener(this);
            GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
            GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
        }

        // Taskbar
        if (((float)Screen.width / (float)Screen.height) <= 1)
        {
            // An aspect ratio at or below 1 is a portrait or square screen (1080x1920 gives
            // 0.5625); the icon row moves to y 490 and each icon is halved.
            icons.transform.localPosition = new Vector3(0f, 490f, 0f);
            icon1.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            icon2.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            icon3.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
    }

    void OnDestroy() {
        if(GestureManager.instance)
        {
            GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
            GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
            GestureManager.instance.RemoveListener(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Once OnGameEnd has run, all per-frame work stops here.
        if (gameEnding) { return; }

        // After the third result throws reaches 0; OnGameEnd sets gameEnding, so later frames
        // return at the top.
        if (throws <= 0)
        {
            OnGameEnd();
        }

        // During the tutorial the game UI is re-hidden every frame and the rest of the frame is
        // skipped.
        if (tutorialShowing)
        {
            bar.SetActive(false);
            icon1.SetActive(false);
            icon2.SetActive(false);
            icon3.SetActive(false);
            throwsText.enabled = false;
            zeroText.enabled = false;
            hundredText.enabled = false;
            return;
        }

        throwsText.enabled = true;
        // The follow camera trails the boot by 3 units on x, 0.5 above and 0.125 along z, even
        // while it is not shown.
        cam2.transform.position = new Vector3(boot.transform.position.x - 3f, boot.transform.position.y + 0.5f, boot.transform.position.z + 0.125f);

        // Ping-pong sweep: the fill rises until it reaches 1, then falls until 0. Image.fillAmount
        // is clamped to 0..1, so the end checks hit exactly. Only the value at the moment of
        // launch matters.
        if (barFilling)
        {
            fillBar.fillAmount += Time.deltaTime * forceBarSpeed;
            if (fillBar.fillAmount >= 1)
            {
                barFilling = false;
            }
        }
        else
        {
            fillBar.fillAmount -= Time.deltaTime * forceBarSpeed;
            if (fillBar.fillAmount <= 0)
            {
                barFilling = true;
            }
        }

        // Shows one icon per throw not yet launched; 0 or any other value hides all three.
        if (throwsLeft == 3)
        {
            icon1.SetActive(true);
            icon2.SetActive(true);
            icon3.SetActive(true);
        }
        else if (throwsLeft == 2)
        {
            icon1.SetActive(true);
            icon2.SetActive(true);
            icon3.SetActive(false);
        }
        else if (throwsLeft == 1)
        {
            icon1.SetActive(true);
            icon2.SetActive(false);
            icon3.SetActive(false);
        }
        else
        {
            icon1.SetActive(false);
            icon2.SetActive(false);
            icon3.SetActive(false);
        }
    }

    public void OnGestureCompleted(GenericGesture gesture)
    {
        // Gestures are ignored after the end, during the tutorial and while a boot is in flight,
        // so each throw needs a new gesture after ResetBoot.
        if (gameEnding) { return; }

        if(!tutorialShowing)
        {
            if(!isBootThrown)
            {
                // Both gesture names launch the boot the same way and differ only in the exercise
                // event logged.
                switch(gesture.Name)
                {
                    case "lowthrowright":
                    {
                        MoveBoot();
                        StartCoroutine(CameraSwitchDelay());
                        if(GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseLowThrowRight);
                        }
                        break;
                    }
                    case "lowthrowleft":
                    {
                        MoveBoot();
                        StartCoroutine(CameraSwitchDelay());
                        if(GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseLowThrowLeft);
                        }
                        break;
                    }
                }
            }
        }
    }

    public void OnGestureEnded(GenericGesture gesture)
	{
		// Nothing to do here
	}

    public void MoveBoot()
    {
        // Physics is enabled and any earlier velocity cleared before the impulses are added.
        bootRB.isKinematic = false;
        bar.SetActive(false);
        zeroText.enabled = false;
        hundredText.enabled = false;
        isBootThrown = true;
        bootRB.velocity = Vector3.zero;
        // The forward and upward impulses are each 4.75 × (1 + fill). An empty bar gives 4.75 and
        // a full bar 9.5 on each axis, so the launch stays at 45 degrees and only the speed
        // changes.
        bootRB.AddForce(Vector3.forward * 4.75f, ForceMode.Impulse);
        bootRB.AddForce(Vector3.up * 4.75f, ForceMode.Impulse);
        bootRB.AddForce(Vector3.forward * 4.75f * fillBar.fillAmount, ForceMode.Impulse);
        bootRB.AddForce(Vector3.up * 4.75f * fillBar.fillAmount, ForceMode.Impulse);
        bootRB.AddTorque(Vector3.up * 300f * Time.deltaTime, ForceMode.Impulse);
        bootRB.AddTorque(Vector3.left * 300f * Time.deltaTime, ForceMode.Impulse);
        throwsLeft -= 1;
        // Scoring and reset follow on their own timer, wherever the boot comes to rest.
        StartCoroutine(BootResetDelay());
    }

    private IEnumerator BootResetDelay()
    {
        // Eight real seconds are allowed for the boot to land and settle before its position is
        // read.
        yield return new WaitForSecondsRealtime(8);

        // Only the z offset from the start marker counts: 7.3 units gives a score of floor(7.3 ×
        // 2) = 14.
        distance = Mathf.Abs(boot.transform.position.z - BootStartPosition.transform.position.z);
        score = Mathf.FloorToInt(distance * 2);
        // The flag marks the landing spot at a fixed ground height, turned 40 degrees about y. It
        // is kept under flagParent, so earlier flags stay in the scene.
        GameObject flagRef = Instantiate(flag, new Vector3(boot.transform.position.x, -1.6785f, boot.transform.position.z), Quaternion.Euler(0f, 40f, 0f));
        flagRef.transform.SetParent(flagParent.transform);
        // One more second passes before throws drops, which can trigger the game end on the next
        // Update.
        yield return new WaitForSecondsRealtime(1f);
        throws -= 1;
        AddPoints();
        ResetBoot();
    }

    public void ResetBoot()
    {
        bar.SetActive(true);
        zeroText.enabled = true;
        hundredText.enabled = true;
        bootRB.isKinematic = true;
        bootRB.angularVelocity = Vector3.zero;
        bootRB.velocity = new Vector3(0, 0, 0);
        // The start pose is a fixed world position and rotation, not read from BootStartPosition,
        // even though distances are measured against that marker.
        boot.transform.position = new Vector3(-35.145f, -1.704f, -8.13f);
        boot.transform.rotation = Quaternion.Euler(-89.980f, 0, 0);
        isBootThrown = false;
        cam2.SetActive(false);
        cam1.SetActive(true);
    }

    private IEnumerator CameraSwitchDelay()
    {
        // The wide view is held for a quarter second after launch before cutting to the follow
        // camera.
        yield return new WaitForSecondsRealtime(0.25f);
        cam2.SetActive(true);
        cam1.SetActive(false);
    }

    public void AddPoints()
    {
        // Integer division halves the score again, so 7.3 units gives 14 and then 7 points; each
        // throw adds floor(floor(2d)/2), which equals floor(d).
        points += score / 2;
    }

    public void ShowTutorial()
    {
        // Falls back to the shared canvas from UIController when none is assigned.
        if(minigameCanvas == null && UIController.instance != null)
        {
            minigameCanvas = UIController.instance.GetMinigameCanvas();
        }

        // Both coroutines run until StartGame stops all coroutines.
        StartCoroutine(Tutorial());
        StartCoroutine(TutorialCloseChecker());
    }

    /// <summary>
    /// Repeats every 12 real seconds through the throw instruction, the force explanation with its
    /// image and the raise-hand prompt, until stopped.
    /// </summary>
    private IEnumerator Tutorial()
    {
        tutorialShowing = true;
        minigameCanvas.EnableCanvas();
        minigameCanvas.OpenTutorial();
        while(true)
        {
            minigameCanvas.ShowTutorialExerciseInstruction();
            minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("LowThrow");
            minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_BOOTTHROW"));
            minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOOTTHROW_THROWTUTORIAL"));
            AudioController.instance.PlayLocalizedVoice("BootThrow_SwingArmUp");

            yield return new WaitForSecondsRealtime(4f);
                
            minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOOTTHROW_FORCE"));
            AudioController.instance.PlayLocalizedVoice("BootThrow_Force");
            minigameCanvas.ShowTutorialCustomImage(tutorialSprite);

            yield return new WaitForSecondsRealtime(4f);

            minigameCanvas.ShowRaiseHandPrompt();

            yield return new WaitForSecondsRealtime(4f);
        }
    }

    private IEnumerator TutorialCloseChecker()
    {
        // Polling starts on the frame after ShowTutorial.
        yield return null;
        while (tutorialShowing)
        {
            // StartGame's StopAllCoroutines ends both this loop and the Tutorial cycle.
            if(minigameCanvas.PlayerClosedTutorial())
            {
                StartGame();
                yield break;
            }
            yield return null;
        }
    }

    public void StartGame()
    {
        if(minigameCanvas == null && UIController.instance != null)
        {
            minigameCanvas = UIController.instance.GetMinigameCanvas();
        }
        StopAllCoroutines();
        minigameCanvas.HideHearts();
        StartCoroutine(StartGameDelayed());
    }

    private IEnumerator StartGameDelayed()
    {
        minigameCanvas.OpenGameScreen();
        minigameCanvas.HideTimer();
        minigameCanvas.GetCornerExerciseAnimator().SetTrigger("LowThrow");
        minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_BOOTTHROW_SWINGARM"));
        // Uses scaled time, unlike the realtime waits elsewhere, so this delay follows
        // Time.timeScale.
        yield return new WaitForSeconds(1.5f);
        startTime = Time.time;
        gameStarted = true;
        // Gestures and the bar become live only after the 1.5-second delay.
        tutorialShowing = false;
        bar.SetActive(true);
        zeroText.enabled = true;
        hundredText.enabled = true;
    }

    public void StopGame()
    {
        StopAllCoroutines();
    }

    public void OnGameEnd()
    {
        gameEnding = true;
        // Cancels any pending BootResetDelay, so a boot still in flight is not scored.
        StopAllCoroutines();
        StartCoroutine(GameEnding());
    }

    private IEnumerator GameEnding()
    {
        minigameCanvas.OpenEndScreen("");
        minigameCanvas.SetEndStars(points);

        yield return new WaitForSeconds(3f);

        minigameCanvas.DisableCanvas();
        // Points reach a manager only if a BootThrowManager is found in the scene.
        BootThrowManager manager = FindObjectOfType<BootThrowManager>();
        if (manager)
        {
            manager.MinigameEnd(points);
        }
    }
}
}
