/*
 * Runs a Frogger-style crossing played with body gestures. Leaning, read every frame, moves the
 * frog sideways, while a squat or either raised hand jumps it forward. The river is a 5 by 4 grid
 * of lilypads and water colliders laid along one random path. FroggerFrog reports water or goal
 * contacts, each of which uses up a frog; a goal also scores 25 points and, if frogs remain,
 * builds a new grid. The game ends when the frogs run out or 75 seconds pass, then shows the end
 * screen and reports to FroggerManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class FroggerMinigame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Frogs left. FrogInWater and FrogInGoal each take one, and the count also indexes the
        /// last still-visible icon.
        /// </summary>
        public int frogsAmount = 2;
        public Camera mainCam;
        public Camera goalCam;

        public GameObject frogIconsLayout;
        public List<Transform> frogIcons;

        public Transform frogTransform;
        public FroggerFrog frog;
        public Transform riverGridCorner;
        public Transform riverObjectsParent;
        public GameObject lilypadPrefab;
        public GameObject waterColliderPrefab;
        public ParticleSystem splashParticles;
        public AudioSource audioSource;
        public AudioClip thudClip;
        public AudioClip splashClip;
        private PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Blockers for the goal columns. Entries 0, 2 and 4 start disabled, and FrogInGoal enables
        /// the one for the column a frog reached.
        /// </summary>
        public Collider[] endColliders;

        private bool tutorialShowing;
        /// <summary>
        /// True while a jump is running and after the time limit; it blocks all movement.
        /// </summary>
        private bool moveCooldown;
        /// <summary>
        /// Set once the lean returns near zero and required before each sideways jump, so holding a
        /// lean gives only one hop.
        /// </summary>
        private bool leanCentered;
        private readonly float gameMaxTime = 75f;

        public List<GameObject> riverObjects;
        private int points;
        private UIMinigameCanvas minigameCanvas;
        private float gameStartTime;
        /// <summary>
        /// Zero until the first jump, so the idle reminder starts only after the player has moved
        /// once.
        /// </summary>
        private float lastMoveTime;

        private void Start()
        {
            // register gestures...
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new SquatGesture());
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
            }

            GenerateRiverGrid();

            frogIcons = new List<Transform>();
            foreach (Transform transform in frogIconsLayout.transform)
            {
                frogIcons.Add(transform);
            }

            // Keeps only the first frogsAmount icons. For example, with five icons and two frogs,
            // icons 2 to 4 are hidden and dropped.
            while (frogIcons.Count > frogsAmount)
            {
                frogIcons[frogsAmount].gameObject.SetActive(false);
                frogIcons.RemoveAt(frogsAmount);
            }

            frog.RandomFrogColor();

            this.endColliders[0].enabled = false;
            this.endColliders[2].enabled = false;
            this.endColliders[4].enabled = false;
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        private void Update()
        {
            // game max time
            if (!tutorialShowing && this.gameStartTime != 0 && Time.time - this.gameStartTime > this.gameMaxTime)
            {
                // Once input is live, 75 seconds ends the game. The start time is then moved to
                // now so this check does not fire again on the next frame.
                this.moveCooldown = true; // Prevent any movement
                this.OnGameEnd();

                this.gameStartTime = Time.time; // restart

                return;
            }

            if (moveCooldown || tutorialShowing)
            {
                return;
            }

            // After six seconds without a jump the move reminder plays and its clock restarts, so
            // it repeats every six idle seconds.
            if (this.lastMoveTime > 0 && Time.time - this.lastMoveTime > 6)
            {
                AudioController.instance.PlayLocalizedVoice("Frogger_MoveFrog");
                this.lastMoveTime = Time.time;
            }

            float threshold = 0.5f; // Adjust this value to change sensitivity

            // Lean progress is treated as signed. Above 0.5 hops right, below -0.5 hops left, and
            // within ±0.2 re-arms leanCentered.
            float leanProgress = GestureManager.instance.GetGestureProgress("leanright");
            
            // Check if we are centered, not too far to the left or to the right
            if (leanProgress < 0.2f && leanProgress > -0.2f)
            {
                this.leanCentered = true;
            }
            
            if (leanProgress > threshold)
            {
                // Right
                this.MoveRight();
            }
            else if (leanProgress < -threshold)
            {
                // Left
                this.MoveLeft();
            }
        }

        private void MoveLeft()
        {
            if (this.moveCooldown)
            {
                return;
            }

            if (!this.leanCentered)
            {
                return;
            }

            // With 0.25 steps this stops at -0.5: a frog at -0.25 still passes the check, but one
            // at -0.5 does not.
            if (frogTransform.localPosition.x > -0.49f)
            {
                this.leanCentered = false;
                this.StartCoroutine(JumpSideways(true));
            }
        }

        private void MoveRight()
        {
            if (this.moveCooldown)
            {
                return;
            }
            
            if (!this.leanCentered)
            {
                return;
            }

            // Stops at 0.5, mirroring MoveLeft.
            if (frogTransform.localPosition.x < 0.49f)
            {
                this.leanCentered = false;
                this.StartCoroutine(JumpSideways(false));
            }
        }

        private void MoveForward()
        {
            if (this.moveCooldown)
            {
                return;
            }

            // End the game if getting really close the end
            if (frogTransform.localPosition.z < -3.74f)
            {
                // Past this depth the raycast check is skipped, so the jump always happens.
                this.StartCoroutine(JumpForward());
                return;
            }

            // Otherwise a collider tagged End directly ahead blocks the jump.
            if (this.frog.CanMoveForward())
            {
                this.StartCoroutine(JumpForward());
            }
        }

        IEnumerator JumpSideways(bool left)
        {
            // Waits 0.4 s for the turn animation, moves 0.25 in x over 0.5 s, then holds
            // moveCooldown for another 0.6 s, so a sideways hop locks input for about 1.5 s.
            this.lastMoveTime = Time.time;

            Vector3 startPosition = frogTransform.localPosition;
            moveCooldown = true;
            Vector3 endPosition;

            if (left)
            {
                frog.AnimateLeftJump();
                endPosition = new Vector3(frogTransform.localPosition.x - 0.25f, frogTransform.localPosition.y,
                    frogTransform.localPosition.z);
            }
            else
            {
                frog.AnimateRightJump();
                endPosition = new Vector3(frogTransform.localPosition.x + 0.25f, frogTransform.localPosition.y,
                    frogTransform.localPosition.z);
            }

            yield return new WaitForSeconds(0.4f);

            float moveDuration = 0.5f;
            float timer = 0f;

            while (timer < moveDuration)
            {
                // The value timer*2 reaches 1 at the 0.5-second duration. Height replaces y with a
                // sine arc that peaks at 0.15 after 0.25 s and falls back to zero, and the final
                // assignment restores the starting y.
                Vector3 nextPosition = Vector3.Lerp(startPosition, endPosition, timer * 2);
                nextPosition.y = Mathf.Sin(timer * 2 * Mathf.PI) * 0.15f; // Sinus movement
                frogTransform.localPosition = nextPosition;

                timer += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, because the loop's last frame usually stops short of the
            // full distance.
            frogTransform.localPosition = endPosition;

            audioSource.PlayOneShot(thudClip);

            yield return new WaitForSeconds(0.6f);
            moveCooldown = false;
        }

        IEnumerator JumpForward()
        {
            // Moves 0.25 in local z after a 0.3-second wind-up, with the thud between two
            // 0.15-second waits; input stays locked for about 1.1 s.
            this.lastMoveTime = Time.time;

            moveCooldown = true;
            frog.AnimateJump();
            Vector3 startPosition = frogTransform.localPosition;
            Vector3 endPosition = new Vector3(frogTransform.localPosition.x, frogTransform.localPosition.y,
                frogTransform.localPosition.z + 0.25f);

            yield return new WaitForSeconds(0.3f);

            float moveDuration = 0.5f;
            float timer = 0f;

            while (timer < moveDuration)
            {
                Vector3 nextPosition = Vector3.Lerp(startPosition, endPosition, timer * 2);
                frogTransform.localPosition = nextPosition;
                timer += Time.deltaTime;
                yield return null;
            }

            frogTransform.localPosition = endPosition;

            yield return new WaitForSeconds(0.15f);
            audioSource.PlayOneShot(thudClip);
            yield return new WaitForSeconds(0.15f);
            moveCooldown = false;
        }

        void ClearRiverGrid()
        {
            // Destroys every spawned tile and empties the list, creating the list first if it is
            // null.
            if (this.riverObjects == null)
            {
                this.riverObjects = new List<GameObject>();
            }
            else if (this.riverObjects.Count > 0)
            {
                for (int i = 0; i < this.riverObjects.Count; i++)
                {
                    Destroy(this.riverObjects[i]);
                }
            }

            this.riverObjects.Clear();
        }

        void GenerateRiverGrid()
        {
            this.ClearRiverGrid();
            
            int columns = 5;
            int rows = 4;
            bool[,] transformations = new bool[columns, rows];

            // xIndex (1 to 3) is the entry column in row 0, and yIndex (0 to 4) is the exit column
            // in row 3. On a tie the exit shifts one column, right when the entry is 1 and left
            // otherwise, so the path always has a sideways run.
            int xIndex = Random.Range(1, 4);
            int yIndex = Random.Range(0, columns);
            // xIndex and yIndex should not be equal
            if (yIndex == xIndex)
            {
                if (xIndex < 2)
                {
                    yIndex++;
                }
                else
                {
                    yIndex--;
                }
            }

            // A value of 1 or 2 chooses whether the sideways run of lilypads lies in row 1 or row
            // 2.
            int downwards = Random.Range(1, 3);

            int minIndex = xIndex < yIndex ? xIndex : yIndex;
            int maxIndex = xIndex < yIndex ? yIndex : xIndex;

            transformations[xIndex, 0] = true;

            // Example: entry 3, exit 1 and downwards 1 give lilypads at (3,0), (1..3,1), (1,2) and
            // (1,3), a connected path across all four rows.
            if (downwards == 1)
            {
                for (int i = minIndex; i < maxIndex + 1; i++)
                {
                    transformations[i, 1] = true;
                }

                transformations[yIndex, 2] = true;
            }
            else
            {
                transformations[xIndex, 1] = true;
                for (int i = minIndex; i < maxIndex + 1; i++)
                {
                    transformations[i, 2] = true;
                }
            }

            transformations[yIndex, 3] = true;

            // Cells are 0.25 units apart in x and z from the grid corner, matching the frog's jump
            // step; cells off the path get a water collider instead of a lilypad.
            for (int x = 0; x < columns; x++)
            {
                for (int z = 0; z < rows; z++)
                {
                    Vector3 position = riverGridCorner.position;
                    position.x += x * 0.25f;
                    position.z += z * 0.25f;

                    if (transformations[x, z])
                    {
                        var lilypadObject = Instantiate(lilypadPrefab, this.riverObjectsParent);
                        lilypadObject.transform.position = position;
                        this.riverObjects.Add(lilypadObject);
                    }
                    else
                    {
                        var waterCollider = Instantiate(waterColliderPrefab, this.riverObjectsParent);
                        waterCollider.transform.position = position;
                        this.riverObjects.Add(waterCollider);
                    }
                }
            }
        }

        public void FrogInWater()
        {
            // The count is decremented before indexing, so the icon at the new count is hidden.
            // With two frogs, the first loss hides icon 1, and the second hides icon 0 and ends
            // the game.
            frogsAmount--;
            frogIcons[frogsAmount].gameObject.SetActive(false);

            audioSource.PlayOneShot(splashClip);
            splashParticles.transform.position = frog.transform.position;
            splashParticles.Play();

            if (frogsAmount <= 0)
            {
                StopAllCoroutines();
                frog.ResetFrog();
                this.OnGameEnd();
            }
            else
            {
                // Stopping the coroutines cancels the current jump before it can clear
                // moveCooldown, so the flag is reset here to let the next frog move.
                StopAllCoroutines();
                frog.ResetFrog();
                this.moveCooldown = false;
            }
        }

        public void FrogInGoal()
        {
            // Each frog that reaches the goal scores 25.
            this.points += 25;

            frogsAmount--;
            frogIcons[frogsAmount].gameObject.SetActive(false);

            // spawn portrait of successful frog
            var frogCopy = frog.InstantiateGoalFrog();
            // Leaves a copy of the frog model under this object, turned to face back and lifted
            // 0.02, as a marker of the finished frog.
            frogCopy.transform.Rotate(new Vector3(0, 180, 0));
            frogCopy.transform.position = frog.transform.position;
            frogCopy.transform.Translate(new Vector3(0, 0.02f, 0));
            frogCopy.transform.SetParent(transform);

            // Picks the goal column from the frog's x position (below -0.25 is the left column,
            // above 0.20 the right, otherwise the middle) and enables that column's blocker.
            if (frog.transform.localPosition.x < -0.25f)
            {
                endColliders[0].enabled = true;
            }
            else if (frog.transform.localPosition.x > 0.20f)
            {
                endColliders[4].enabled = true;
            }
            else
            {
                endColliders[2].enabled = true;
            }

            // Check if there are frogs left
            if (frogsAmount <= 0)
            {
                StopAllCoroutines();
                frog.ResetFrog();
                this.OnGameEnd();
            }
            else
            {
                // A fresh grid is built for each remaining frog; after the last frog the grid is
                // left as it is.
                GenerateRiverGrid();
                StopAllCoroutines();
                frog.ResetFrog();
                this.moveCooldown = false;
            }
        }

        private void OnGameEnd()
        {
            this.StopAllCoroutines();
            this.StartCoroutine(this.GameEnding());
        }

        IEnumerator GameEnding()
        {
            // Switches to the goal camera, shows the end screen and stars for 3 seconds, then
            // reports the points to the FroggerManager in the scene.
            this.mainCam.enabled = false;
            this.goalCam.enabled = true;
            this.minigameCanvas.EnableCanvas();

            // The end-screen argument differs between a game that scored points and one that did
            // not.
            if (this.points > 0)
            {
                this.minigameCanvas.OpenEndScreen("");
            }
            else
            {
                this.minigameCanvas.OpenEndScreen(" ");
            }
            
            this.minigameCanvas.SetEndStars(this.points);
            
            yield return new WaitForSeconds(3);
            this.minigameCanvas.DisableCanvas();
            FindObjectOfType<FroggerManager>().MinigameEnd(this.points);
        }

        public void ShowTutorial()
        {
            if (this.minigameCanvas == null && UIController.instance != null)
            {
                this.minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            
            // A second call while the tutorial is already showing is ignored.
            if (this.tutorialShowing)
            {
                return;
            }

            this.StartCoroutine(this.Tutorial());
            this.StartCoroutine(this.TutorialCloseChecker());
        }
        
        IEnumerator TutorialCloseChecker()
        {
            // Polls each frame starting from the next one. StartGame stops every coroutine,
            // including this one and the endless Tutorial loop.
            yield return null;
            while (this.tutorialShowing)
            {
                if (this.minigameCanvas.PlayerClosedTutorial())
                {
                    this.StartGame();
                    yield break;
                }
                yield return null;
            }
        }
        
        IEnumerator Tutorial()
        {
            // Cycles the sideways, forward and raise-hand screens every 12 real-time seconds and
            // never ends on its own.
            this.tutorialShowing = true;
            
            this.minigameCanvas.EnableCanvas();
            this.minigameCanvas.OpenTutorial();
            
            while (true)
            {
                this.minigameCanvas.ShowTutorialExerciseInstruction();
                this.minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_FROGGER"));
                this.minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Surf");
                this.minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_FROGGER_SIDEWAYS"));
                AudioController.instance.PlayLocalizedVoice("Frogger_MoveSides");
                yield return new WaitForSecondsRealtime(4f);
                
                this.minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("MenuArmRaise");
                this.minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_FROGGER_FORWARD"));
                AudioController.instance.PlayLocalizedVoice("Frogger_MoveForward");
                yield return new WaitForSecondsRealtime(4f);   
                
                this.minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        public void StartGame()
        {
            if (this.minigameCanvas == null && UIController.instance != null)
            {
                this.minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            this.StopAllCoroutines();
            // The 75-second clock starts now, but tutorialShowing is only cleared 0.5 s later by
            // StartGameDelayed, so after a tutorial, input stays blocked for that half second.
            this.gameStartTime = Time.time;
            this.minigameCanvas.OpenGameScreen();
            this.minigameCanvas.HideHearts();
            this.minigameCanvas.HideTimer();

            this.StartCoroutine(this.StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            this.StartCoroutine(this.GameCornerInstructions());

            yield return new WaitForSeconds(0.5f);
            this.tutorialShowing = false;
        }

        IEnumerator GameCornerInstructions()
        {
            // Shows the lean cue for 3 s, then alternates squat and lean cues every 3 s until the
            // coroutines are stopped, reusing one WaitForSeconds.
            this.minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Surf");
            this.minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_FROGGER_GUIDE"));
           
            WaitForSeconds wait = new WaitForSeconds(3);
            
            yield return wait;
            while (true)
            {
                this.minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Squat");
                yield return wait;
                this.minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Surf");
                yield return wait;
            }
        }

        public void StopGame()
        {
            this.StopAllCoroutines();
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (this.tutorialShowing)
            {
                return;
            }
            
            // Forward jumps come from any of these three gestures, while leaning is read in Update
            // instead.
            switch (gesture.Name)
            {
                case "squat":
                    this.MoveForward();
                    break;
                case "raiseLeftHand":
                    this.MoveForward();
                    break;
                case "raiseRightHand":
                    this.MoveForward();
                    break;
            }
        }
    }
}
