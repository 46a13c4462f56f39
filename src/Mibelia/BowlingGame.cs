/*
 * Runs a three-frame bowling game. An aim line swings back and forth, a low-throw gesture launches
 * the ball along it, and a cooldown coroutine waits for the pins to stop falling before it resets
 * the ball and scores the throw. Each frame keeps a list of pin counts and a total; the two
 * regular frames are settled one or two throws later, once strike or spare bonuses are known,
 * while the last frame adds to its own total and ends the game. Start opens the tutorial, and
 * closing it starts play after a short delay; the final sum of frame totals goes to
 * BowlingManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PriteFen;
using UnityEngine;

namespace Mibelia {
public class BowlingGame : MonoBehaviour, GestureListener
{
    [SerializeField] PoseNetPoseDecoder posenet;
    [SerializeField] public UIMinigameCanvas minigameCanvas;

    [Header("Physical")]
    [SerializeField] public GameObject ball;
    [SerializeField] public Rigidbody ballRB;
    [SerializeField] public Transform aimLine;
    [SerializeField] public float throwForce;
    /// <summary>
    /// The aim line swings between minus and plus maxAimLineRotationAngle degrees at aimLineSpeed
    /// degrees per second; the direction is 1 or -1.
    /// </summary>
    [SerializeField] private float maxAimLineRotationAngle = 10, aimLineRotationDirection = 1, aimLineSpeed = 13;
    private float currentAimLineRotationAngle;

    // gameplay

    private bool tutorialShowing;

    /// <summary>
    /// Filled only in OnGameEnd, from the frame totals.
    /// </summary>
    int points;
    float startTime;
    float gameTime = 30;
    bool gameStarted = false;
    bool gameEnding = false;
    Vector3 ballStartPos;
    /// <summary>
    /// Set after a throw and cleared when ThrowCoolDown finishes, so one ball is in play at a time.
    /// </summary>
    bool throwCoolDown = false;


    /// <summary>
    /// throws holds the pins knocked down by each throw in order. totalScore stays 0 until frames 0
    /// and 1 are settled; in the last frame it grows with each throw.
    /// </summary>
    [System.Serializable]
    struct Frame
    {
        public List<int> throws;
        public int totalScore;
    }

    /// <summary>
    /// Frames 0 and 1 take up to two throws, frame 2 up to three.
    /// </summary>
    Frame[] frames;
    
    int currentFrame;

    private void Start()
    {
        if(GestureManager.instance)
        {
            GestureManager.instance.RegisterListener(this);
            GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
            GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
        }

        if (!posenet)
        {
            posenet = FindObjectOfType<PoseNetPoseDecoder>();
        }
        
        // StartCoroutine runs Tutorial up to its first wait inside this call, so tutorialShowing
        // is already true and gestures are ignored from the start.
        ShowTutorial();
        posenet.LaunchPoseNet(-1);
        GenericPoseManager.instance?.Recalibrate();

        if(minigameCanvas == null && UIController.instance != null)
        {
            minigameCanvas = UIController.instance.GetMinigameCanvas();
        }

        // Captured once, so every reset returns the ball to its scene start position.
        ballStartPos = ball.transform.position;

        frames = new Frame[3];
        currentFrame = 0;
        // The scoreboard stays hidden until StartGameDelayed shows it.
        BowlingScoreboard.instance.gameObject.SetActive(false);
    }

    void OnDestroy() {
        if(GestureManager.instance)
        {
            GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
            GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
            GestureManager.instance.RemoveListener(this);
        }
    }

    private void Update()
    {
        if(gameEnding) { return; }

        // The angle is clamped before it is stepped, so it may pass a limit by one frame's step
        // before it is pulled back and reversed. With the defaults a 20-degree sweep takes about
        // 1.5 seconds.
        if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
        {
            aimLineRotationDirection = 1;
            currentAimLineRotationAngle = -maxAimLineRotationAngle;
        }
        else if (currentAimLineRotationAngle > maxAimLineRotationAngle)
        {
            aimLineRotationDirection = -1;
            currentAimLineRotationAngle = maxAimLineRotationAngle;
        }

        currentAimLineRotationAngle += (aimLineSpeed * Time.deltaTime) * aimLineRotationDirection;
        // Keeps the line's x tilt and sets only its yaw; the swing also runs during the tutorial.
        aimLine.localRotation = Quaternion.Euler(aimLine.localRotation.eulerAngles.x, currentAimLineRotationAngle, 0);

    }

    private void MoveBall()
    {
        BowlingPinManager.instance.ActivatePins();
        ballRB.isKinematic = false;
        // The impulse follows the aim line's forward direction at that moment, so the swing angle
        // at the gesture sets the throw direction.
        ballRB.AddForce(aimLine.forward * throwForce, ForceMode.Impulse);

        StartCoroutine(ThrowCoolDown());

        aimLine.gameObject.SetActive(false);
    }

    /// <summary>
    /// After four real seconds, checks every 0.2 seconds until no pin is falling and waits half a
    /// second more. It then resets the ball and aim line and scores the throw.
    /// </summary>
    IEnumerator ThrowCoolDown()
    {
        yield return new WaitForSecondsRealtime(4);

        var pinsStillFalling = true;

        while(pinsStillFalling){
            yield return new WaitForSecondsRealtime(0.2f);
            pinsStillFalling = BowlingPinManager.instance.AnyPinFalling();
        }

        yield return new WaitForSecondsRealtime(0.5f);

        throwCoolDown = false;
        ball.transform.position = ballStartPos;
        // Kinematic again, so the ball rests at its start position until the next impulse.
        ballRB.isKinematic = true;
        aimLine.gameObject.SetActive(true);
        BowlingHit.instance.HitReset();

        // update scores
        CalculatePoints();
    }

    /// <summary>
    /// Sums totalScore of frames 0 to count-1: CalculateTotalPoints(2) adds frames 0 and 1.
    /// Unsettled frames add 0.
    /// </summary>
    int CalculateTotalPoints(int currentFrame)
    {
        var points = 0;
        for (int i = 0; i < currentFrame; i++)
        {
            points += frames[i].totalScore;
        }
        return points;
    }

    void CalculatePoints()
    {
        // start calculating the current frame

        if( frames[currentFrame].throws == null)
        {
            frames[currentFrame].throws = new List<int>();
        }

        // Pins knocked down by this throw, stored as the frame's newest throw.
        int pinsDown = BowlingPinManager.instance.PinsDown();
        frames[currentFrame].throws.Add(pinsDown);
        
        // calculate the score of the previous frame

        if(currentFrame > 0
          && frames[currentFrame].throws != null
          && frames[currentFrame-1].totalScore == 0){

            // strike on the previous frame
            if(frames[currentFrame-1].throws.Count==1
            && frames[currentFrame].throws.Count!=1)
            {
                // A previous strike is settled once this frame has two throws, as 10 plus their
                // sum: [10] then [3,4] gives 17. A strike followed by another strike waits for the
                // double-strike branch below.
                frames[currentFrame-1].totalScore = 10 + frames[currentFrame].throws.Sum();
                BowlingScoreboard.instance.UpdateTotalScore(currentFrame-1, CalculateTotalPoints(currentFrame));

            }
            // spare on the previous frame
            else if(frames[currentFrame-1].throws.Sum()==10
            && frames[currentFrame-1].throws.Count>1)
            {
                // A previous spare adds only this frame's first throw: [3,7] then 5 gives 15.
                frames[currentFrame-1].totalScore = 10 + frames[currentFrame].throws[0];
                BowlingScoreboard.instance.UpdateTotalScore(currentFrame-1, CalculateTotalPoints(currentFrame));

            }
            else if(frames[currentFrame-1].throws.Count>1)
            {
                // An open previous frame is settled at its pin sum on this frame's first throw:
                // [4,3] gives 7.
                frames[currentFrame-1].totalScore = frames[currentFrame-1].throws.Sum();
                BowlingScoreboard.instance.UpdateTotalScore(currentFrame-1, CalculateTotalPoints(currentFrame));
            }

            // strike on the last frame of the previous frame

            if(currentFrame > 1
            && frames[currentFrame-2].throws.Count==1
            && frames[currentFrame-2].totalScore==0)
            {
                // Two strikes in a row: the older one becomes 20 plus the first throw after them,
                // so X, X, 7 gives 27. The second strike is settled by the first branch on the
                // next throw.
                frames[currentFrame-2].totalScore = 20 + frames[currentFrame].throws[0];
                BowlingScoreboard.instance.UpdateTotalScore(currentFrame-2, CalculateTotalPoints(currentFrame-1));

            }

        }

        // In the last frame each throw adds its own pins to totalScore and gets its own mark; no
        // separate bonus is computed for this frame.
        if (currentFrame >= 2) //last frame - special logic
        {
            // Any throw of 10 here counts as a strike, so each throw of [10,10,10] is marked X.
            if(frames[currentFrame].throws[frames[currentFrame].throws.Count-1]==10)
            {
                BowlingScoreboard.instance.UpdateThrowScore(currentFrame,
                  frames[currentFrame].throws.Count - 1,
                  "X"
                );

                PointManager.instance.ShowPoints("You got a Strike!!!", false);

                frames[currentFrame].totalScore += 10;

            }
            else {
                // a spare does not count when the previous pair was already a spare or a strike
                if(frames[currentFrame].throws.Count > 1
                   && frames[currentFrame].throws[frames[currentFrame].throws.Count-2]
                        + frames[currentFrame].throws[frames[currentFrame].throws.Count-1]==10
                   && (frames[currentFrame].throws.Count <= 2
                       || (frames[currentFrame].throws[frames[currentFrame].throws.Count-3]
                            + frames[currentFrame].throws[frames[currentFrame].throws.Count-2]!=10
                           && frames[currentFrame].throws[frames[currentFrame].throws.Count-2]!=10)))
                {

                    // [3,7] and [10,3,7] mark the last throw as a spare. [3,7,3] does not, because
                    // 3 and 7 already made the spare.
                    BowlingScoreboard.instance.UpdateThrowScore(currentFrame,
                      frames[currentFrame].throws.Count - 1,
                      "/"
                    );

                    // Show points here
                    PointManager.instance.ShowPoints("Nice Spare!", false);

                    // A spare adds only its own pins; no bonus is added within the last frame.
                    frames[currentFrame].totalScore += pinsDown;

                } else {

                    BowlingScoreboard.instance.UpdateThrowScore(currentFrame,
                        frames[currentFrame].throws.Count - 1,
                        pinsDown == 0 ? "-" : $"{pinsDown}"
                    );

                    // Show points here
                    PointManager.instance.ShowPoints($"{pinsDown}", true);

                    frames[currentFrame].totalScore += pinsDown;

                }

            }

            // && binds before ||. The game ends after two throws totalling under 10, such as
            // [4,3], or after any third throw; [10,2] and [3,7] go on.
            if (frames[currentFrame].throws.Sum() < 10 && frames[currentFrame].throws.Count == 2 || frames[currentFrame].throws.Count == 3)
            {
                // finish game by finalizing total score
                BowlingScoreboard.instance.UpdateTotalScore(currentFrame, CalculateTotalPoints(currentFrame+1));

                OnGameEnd();
                return;
            }

            // A full rack follows when the running total is a multiple of 10, such as [10] or
            // [3,7], and also at 0. Otherwise, as with [3], only the fallen pins are cleared.
            if(frames[currentFrame].totalScore%10==0){
                BowlingPinManager.instance.PlacePins();
            } else {
                BowlingPinManager.instance.RemoveFallenPins();
            }

            return;
        }

        // In frames 0 and 1 a strike on the first throw ends the frame at once with a fresh rack.
        if (frames[currentFrame].throws[0] == 10)
        {

            BowlingScoreboard.instance.UpdateThrowScore(currentFrame, frames[currentFrame].throws.Count - 1, 
              "X"
            );

            // Show points here
            PointManager.instance.ShowPoints("You got a Strike!!!", false);

            BowlingPinManager.instance.PlacePins();

            currentFrame++;

        }
        else if (frames[currentFrame].throws.Sum() == 10)
        {
            // Two throws reaching 10 are a spare; the frame ends and the pins are reset.
            BowlingScoreboard.instance.UpdateThrowScore(currentFrame, frames[currentFrame].throws.Count - 1, 
              "/"
            );

            // Show points here
            PointManager.instance.ShowPoints("Nice Spare!", false);

            BowlingPinManager.instance.PlacePins();

            currentFrame++;

        }
        else if (frames[currentFrame].throws.Count == (currentFrame == 2 ? 3 : 2))
        {

            // The second throw of an open frame ends it; a throw of 0 shows as "-".
            BowlingScoreboard.instance.UpdateThrowScore(currentFrame, 
              frames[currentFrame].throws.Count - 1, 
              pinsDown == 0 ? "-" : $"{pinsDown}"
            );

            // Show points here
            PointManager.instance.ShowPoints($"{pinsDown}", true);

            BowlingPinManager.instance.PlacePins();

            currentFrame++;

        }
        else
        {
            // Show points here
            PointManager.instance.ShowPoints($"{pinsDown}", true);

            // A first throw short of a strike removes only the fallen pins, so the second throw
            // faces the rest.
            BowlingScoreboard.instance.UpdateThrowScore(currentFrame, 
                frames[currentFrame].throws.Count - 1,
                pinsDown == 0 ? "-" : $"{pinsDown}"
            );
            BowlingPinManager.instance.RemoveFallenPins();
        }
    }

    public void OnGestureEnded(GenericGesture gestrue)
	{}

    public void OnGestureCompleted(GenericGesture gesture)
	{
		// Gestures are ignored after the end and during the tutorial; either throw gesture bowls.
		if(gameEnding) { return; }

        if(!tutorialShowing)
        {
            switch(gesture.Name)
            {
                case "lowthrowright":
                {
                    // throwCoolDown is set after MoveBall returns and blocks further throws until
                    // ThrowCoolDown clears it.
                    if(!throwCoolDown)
                    {
                        MoveBall();
						throwCoolDown = true;
                    }
                    break;
                }
                case "lowthrowleft":
                {
                    if(!throwCoolDown)
                    {
                        MoveBall();
						throwCoolDown = true;
                    }
                    break;
                }
            }
        }
    }

    public void ShowTutorial()
    {
        if(minigameCanvas == null && UIController.instance != null)
        {
            minigameCanvas = UIController.instance.GetMinigameCanvas();
        }

        StartCoroutine(Tutorial());
        StartCoroutine(TutorialCloseChecker());
    }

    /// <summary>
    /// Repeats the instruction and the raise-hand prompt every 8 real seconds until
    /// StopAllCoroutines ends it.
    /// </summary>
    private IEnumerator Tutorial()
    {
        tutorialShowing = true;
        minigameCanvas.EnableCanvas();
        minigameCanvas.OpenTutorial();
        while(true)
        {
            minigameCanvas.ShowTutorialExerciseInstruction();
            minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
            minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_BOWLING"));
            minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BOWLING_TUTORIAL"));
            AudioController.instance.PlayLocalizedVoice("Bowling_Tutorial");
            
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
            if(minigameCanvas.PlayerClosedTutorial())
            {
                // StartGame stops all coroutines, including this one and the Tutorial loop.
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
    }

    private IEnumerator StartGameDelayed()
    {
        BowlingScoreboard.instance.gameObject.SetActive(true);
        minigameCanvas.OpenGameScreen();
        minigameCanvas.HideTimer();
        minigameCanvas.HideHearts();
        minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Sauna");
        minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_BOWLING_BOWL"));
        // Scaled time; gestures count only after this 1-second delay clears tutorialShowing.
        yield return new WaitForSeconds(1f);
        startTime = Time.time;
        gameStarted = true;
        tutorialShowing = false;
    }

    public void StopGame()
    {
        StopAllCoroutines();
    }

    public void OnGameEnd()
    {
		gameEnding = true;
        // Stops any pending ThrowCoolDown, so no further throw is scored.
        StopAllCoroutines();
        aimLine.gameObject.SetActive(false);
        // Sums frames 0 through currentFrame; frames still unsettled add 0.
        points = CalculateTotalPoints(currentFrame+1);
        StartCoroutine(GameEnding());
    }

    private IEnumerator GameEnding()
    {
        // The end screen opens after two scaled seconds and stays three more before the canvas
        // closes and the manager is told.
        yield return new WaitForSeconds(2f);
        minigameCanvas.OpenEndScreen("");
        minigameCanvas.SetEndStars(points);

        yield return new WaitForSeconds(3f);

        minigameCanvas.DisableCanvas();
        // Points are reported only if a BowlingManager is in the scene.
        BowlingManager manager = FindObjectOfType<BowlingManager>();
        if (manager)
        {
            manager.MinigameEnd(points);
        }
    }
}
}
