/*
 * Runs the goalkeeper round, first showing a looping tutorial until the player closes it. A
 * countdown then runs while balls are fired at randomly chosen rotation points. StartGame stops
 * every coroutine, which ends the tutorial, then starts the screen setup and the SetSparkColor
 * shooting loop, which restarts itself after each pass. Update drives Timer once gamestarted is
 * set. When time runs out, OnGameEnd stops all coroutines, including the shooting loop, shows the
 * end screen and hands scoretextint to SoccerBallMinigameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;


namespace Mibelia
{
public class SoccerBallMinigame : MonoBehaviour, GestureListener
{

    [SerializeField]
    private float gametime;
    private bool gamestarted;

    private bool tutorialshowing;

    private float starttime;


    private PoseNetPoseDecoder posenet;
    public TextMeshProUGUI notification;
    public bool customerrighthandOK;
    public bool customerlefthandOK;
    public Transform[] rotationpoints;
    public Color sparkcolor;
    public int rotationpointvalue;
    public Renderer[] rotationpointsrenderer;
    public GameObject[] rotationpoint;
    public GameObject ball;
    public Transform defaultballposition;
    public int shootcounter;
    public int scoretextint;
    public ParticleSystem particle;
    public SoccerBallCollisionCheck collisioncheck;
    /// <summary>
    /// Lets Timer call OnGameEnd only once per round.
    /// </summary>
    public bool callgameend;

    UIMinigameCanvas minigamecanvas;
    private void Start()
    {
        if (EnvironmentController.instance != null)
        {
            EnvironmentController.instance.InstantTransitionToNight();
        }
        callgameend = true;
        notification.enabled = false;
        if (minigamecanvas == null && UIController.instance != null)
        {
            minigamecanvas = UIController.instance.GetMinigameCanvas();
        }
        customerlefthandOK = true;
        customerrighthandOK = true;
        
    }

    void Update()
    {
        if (gamestarted)
        {
            Timer();
        }
    }

    /// <summary>
    /// One shooting pass, which ends by starting itself again, so passes repeat until
    /// StopAllCoroutines. Every pass waits at least once, because a ball within 0.3 of its default
    /// position always meets one of the two shooting conditions and a farther ball hits the 1 s
    /// wait. The first five shots give a 2 s warning; later shots give 1.3 s and double force.
    /// </summary>
    public IEnumerator SetSparkColor()
    {
        // Shown on the pass where the sixth shot is due.
        if (shootcounter == 5)
        {
            notification.text = "FASTER!".ToString();
            notification.enabled = true;
            yield return new WaitForSeconds(1.7f);
            notification.enabled = false;
        }
        // A ball still out on the field gets 1 s to return before the range checks below.
        if (Vector3.Distance(ball.transform.position, defaultballposition.transform.position) >= 0.3f)
        { 
            yield return new WaitForSeconds(1f);
        }
        if (shootcounter <= 4 && Vector3.Distance(ball.transform.position, defaultballposition.transform.position) < 0.6f)
        {
            // Integer Random.Range excludes the upper bound. rotationpointsrenderer and
            // rotationpoint use the same index, so they must be at least as long as
            // rotationpoints.
            rotationpointvalue = UnityEngine.Random.Range(0, rotationpoints.Length);
            rotationpointsrenderer[rotationpointvalue].material.color = sparkcolor;
            rotationpoint[rotationpointvalue].SetActive(true);
            yield return new WaitForSeconds(2f);
            rotationpointsrenderer[rotationpointvalue].material.SetColor("_Color", Color.white);
            Vector3 target = rotationpoints[rotationpointvalue].position;
            // With gravity off, the ball keeps a straight line toward the point instead of
            // dropping.
            ball.GetComponent<Rigidbody>().useGravity = false;
            particle.Emit(100);
            yield return new WaitForSeconds(0.4f);
            // The impulse equals the offset to the target, so a point 3 units away gets an impulse
            // of magnitude 3, and farther points are shot harder.
            ball.GetComponent<Rigidbody>().AddForce(target - ball.transform.position, ForceMode.Impulse);
            shootcounter++;
            rotationpoint[rotationpointvalue].SetActive(false);
            yield return new WaitForSeconds(3f);
           
        }
        // Every pass in which the collision checker's flag is true removes a heart.
        if (collisioncheck.loseheart)
        {
            minigamecanvas.LoseHeart();
            yield return new WaitForSeconds(1.4f);
        }
        if (shootcounter > 4 && Vector3.Distance(ball.transform.position, defaultballposition.transform.position) < 0.6f)
        {
            // Doubles the impulse: the same 3-unit offset now gives magnitude 6.
            float velocity = 2f;
            rotationpointvalue = UnityEngine.Random.Range(0, rotationpoints.Length);
            rotationpointsrenderer[rotationpointvalue].material.color = sparkcolor;
            rotationpoint[rotationpointvalue].SetActive(true);
            yield return new WaitForSeconds(1.3f);
            rotationpointsrenderer[rotationpointvalue].material.SetColor("_Color", Color.white);
            Vector3 target = rotationpoints[rotationpointvalue].position;
            ball.GetComponent<Rigidbody>().useGravity = false;
            particle.Emit(100);
            yield return new WaitForSeconds(0.3f);
            ball.GetComponent<Rigidbody>().AddForce((target - ball.transform.position) *velocity, ForceMode.Impulse);
            shootcounter++;
            rotationpoint[rotationpointvalue].SetActive(false);
            yield return new WaitForSeconds(3f);

        }

        StartCoroutine(SetSparkColor());
        
    }

    public void ShowTutorial()
    {
        if (minigamecanvas == null && UIController.instance != null)
        {
            minigamecanvas = UIController.instance.GetMinigameCanvas();
        }
        StartCoroutine(Tutorial());
        StartCoroutine(TutorialCloseChecker());
    }

    /// <summary>
    /// Alternates the instruction and the raise-hand prompt every 4 s of real time, unaffected by
    /// Time.timeScale, until StartGame's StopAllCoroutines ends it.
    /// </summary>
    IEnumerator Tutorial()
    {
        tutorialshowing = true;
        minigamecanvas.EnableCanvas();
        minigamecanvas.OpenTutorial();
        while (true)
        {
            minigamecanvas.ShowTutorialExerciseInstruction();
            minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_GOALKEEPER"));
            minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_GOALKEEPER_TUTORIAL"));
            AudioController.instance.PlayLocalizedVoice("Goalkeeper_Tutorial");
            yield return new WaitForSecondsRealtime(4);
            minigamecanvas.ShowRaiseHandPrompt();
            yield return new WaitForSecondsRealtime(4);
        }
    }

    /// <summary>
    /// Polls once a frame; the StartGame call it makes also stops this coroutine and the tutorial
    /// loop.
    /// </summary>
    IEnumerator TutorialCloseChecker()
    {
        yield return null;
        while (tutorialshowing)
        {
            if (minigamecanvas.PlayerClosedTutorial())
            {
                StartGame();
                yield break;
            }
            yield return null;
        }

    }

    public void StartGame()
    {
        StopAllCoroutines();
        StartCoroutine(StartGameDelayed());
        StartCoroutine(SetSparkColor());
    }

    IEnumerator StartGameDelayed()
    {
        minigamecanvas.OpenGameScreen();
        minigamecanvas.EnableCanvas();
        minigamecanvas.OpenGameScreen();
        minigamecanvas.ShowTimer();
        minigamecanvas.ShowHearts();
        minigamecanvas.HidePoseView();
        minigamecanvas.HideCornerExercise();
        minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));
        minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
        minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_GOALKEEPER_BLOCK"));
        yield return new WaitForSeconds(1f);
        // starttime is taken after the 1 s delay, so the countdown begins only then; until that
        // point the timer text shows the full gametime.
        starttime = Time.time;
        gamestarted = true;
        tutorialshowing = false;
        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// With gametime 30 and 12.34 s elapsed, the text reads 17.7. After time is up it keeps writing
    /// 0.0 every frame because gamestarted stays true, while callgameend lets OnGameEnd run once.
    /// </summary>
    void Timer()
    {
        if (Time.time - starttime >= gametime)
        {
            minigamecanvas.SetTimerText("0.0");
            if (callgameend)
            {
                OnGameEnd();
                callgameend = false;
                return;
            }
        }
        else
        {
            minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
        }
    }

    IEnumerator GameEnding()
    {
        minigamecanvas.OpenEndScreen("");
        minigamecanvas.SetEndStars(scoretextint);
        yield return new WaitForSeconds(3f);
        // The null-conditional skips reporting when no manager is in the scene.
        FindObjectOfType<SoccerBallMinigameManager>()?.MinigameEnd(scoretextint);

    }

    private void OnDestroy()
    {
        if (GestureManager.instance)
        {
            GestureManager.instance.RemoveListener(this);
        }
    }

    public void StopGame()
    {

    }

    public void OnGameEnd()
    {
        // Clearing the flag here also stops Timer from ending the round again when OnGameEnd is
        // called directly.
        callgameend = false;
        StopAllCoroutines();
        StartCoroutine(GameEnding());
    }

    public void OnGestureCompleted(GenericGesture gesture)
    {

    }

    public void OnGestureEnded(GenericGesture gesture)
    {

    }

}
}
