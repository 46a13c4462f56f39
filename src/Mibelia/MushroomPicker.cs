/*
 * Runs an arm-stretch minigame: one mushroom grows on each side at a random spawn point, and
 * reaching a wrist far enough sideways from the shoulder joint picks that side's mushroom, scoring
 * a point for a good one and costing a heart for a bad one. Update reads the pose every frame,
 * advances each side's stay timer and the game clock, and hands all movement to coroutines.
 * NewMushroom grows a mushroom, PickMushroom flies a picked one away and ReplaceMushroom shrinks
 * one left too long, and the last two end by starting NewMushroom again. The per-side growing
 * flags act as the shared lock: while one is true, that side can be neither picked nor timed out.
 * tutorialShowing doubles as the pause flag that keeps Update idle during the tutorial and after
 * the game ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
	public class MushroomPicker : MonoBehaviour
	{
		/// <summary>
		/// Spawn points per side; each new mushroom is parented to one chosen at random, so both
		/// arrays need at least one entry before a mushroom spawns.
		/// </summary>
		public Transform[] leftMushroomLocations;
		public Transform[] rightMushroomLocations;
		/// <summary>
		/// NewMushroom draws from the good array about 65 percent of the time, else from the bad
		/// array, and instantiates one random prefab from the chosen array.
		/// </summary>
		public GameObject[] goodMushroomPrefabs;
		public GameObject[] badMushroomPrefabs;
		public TMPro.TextMeshProUGUI notification;
		public Sprite tutorialCustomImage;

		public AudioClip badMushroom;
		public AudioSource audioSource;
		/// <summary>
		/// While true, Update does nothing; it is set during the tutorial and again by OnGameEnd,
		/// so no picks, timeouts or clock ticks happen on the end screen.
		/// </summary>
		public bool tutorialShowing;

		public GameObject currentLeftMushroom;
		public GameObject currentRightMushroom;
		/// <summary>
		/// Seconds a fully grown mushroom stays before ReplaceMushroom removes it; Start lowers it
		/// to 2 in elder hard mode.
		/// </summary>
		public float mushroomStayDuration = 4f;
		/// <summary>
		/// Seconds the current mushroom on each side has stood fully grown; NewMushroom zeroes them
		/// when a mushroom finishes growing.
		/// </summary>
		public float leftGrownTimer;
		public float rightGrownTimer;
		/// <summary>
		/// True from the moment a pick, replacement or growth starts on that side until NewMushroom
		/// finishes; it blocks picking and the stay timer for that side.
		/// </summary>
		public bool leftGrowing;
		public bool rightGrowing;
		/// <summary>
		/// Whether the current mushroom on that side came from the good prefabs; set only when
		/// NewMushroom finishes growing.
		/// </summary>
		public bool leftGood;
		public bool rightGood;

		public float gameDuration = 30f;
		public float gameTimer;
		public int points = 0;
		public int hearts = 3;

		private PoseNetPoseDecoder poseNet;

		public bool gameStarting = true;
		public bool gameRunning = true;

		/// <summary>
		/// When true the object runs on its own: it launches pose tracking, hides the main UI
		/// canvas, shows its tutorial and restarts after each game instead of reporting to
		/// MushroomManager.
		/// </summary>
		public bool standalone;
		private UIMinigameCanvas minigameCanvas;

		private void Awake()
		{
			// In embedded use the canvas is fetched in Awake, so it is ready even if a public
			// method such as ShowTutorial is called before Start.
			if (!standalone)
			{
				minigameCanvas = UIController.instance.GetMinigameCanvas();
			}
		}

		private void Start()
		{
			if (standalone)
			{
				minigameCanvas = UIController.instance.GetMinigameCanvas();
				if (!poseNet)
					poseNet = FindObjectOfType<PoseNetPoseDecoder>();
				if (poseNet)
					poseNet.LaunchPoseNet(-1);

				if (UIController.instance != null)
				{
					UIController.instance.transform.GetComponent<Canvas>().enabled = false;
				}
				ShowTutorial();
			}
			else
			{
				// Turn off exercise camera audiolistener
				AudioListener a = this.transform.parent.GetComponentInChildren<AudioListener>(true);
				if (a != null)
				{
					a.enabled = false;
				}
			}
			// Elder hard mode / harder mode
			if (MibevikData.Instance.elderHardMode)
			{
				mushroomStayDuration = 2f;
			}
		}

		private void Update()
		{
			// Esc close standalone
			if (standalone && Input.GetKeyDown(KeyCode.Escape))
				Application.Quit();

			if (tutorialShowing)
				return;

			// Check body positions relative to the shoulders
			// Exit if no pose manager
			if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
				return;

			// leftWrist is read from the RightHand joint and rightWrist from LeftHand; only their
			// x positions are compared, relative to the SpineShoulder joint.
			Vector3 leftWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
			Vector3 rightWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
			Vector3 body = GestureManager.instance.poseManager.Pose.joints[(int)Joints.SpineShoulder].position.ToVector3();

			// A wrist more than 0.8 units to one side counts as a pick, e.g. rightWrist.x -1.0
			// with body.x 0.1 gives -1.1 and picks left. The check repeats every frame the arm
			// stays out, but PickMushroom sets the growing flag before its first yield, so later
			// frames return early until a new mushroom has grown.
			if (rightWrist.x - body.x < -0.8f)
			{
				PickLeft();
			}
			if (leftWrist.x - body.x > 0.8f)
			{
				PickRight();
			}

			// Does not grow back if picked
			if (!leftGrowing)
			{
				leftGrownTimer += Time.deltaTime;
				// With the default 4 s stay, an untouched mushroom is removed on the first frame
				// its timer passes 4. The reference is cleared here while ReplaceMushroom keeps
				// its own copy, and the growing flag it sets at once stops this branch from
				// repeating.
				if (leftGrownTimer > mushroomStayDuration)
				{
					StartCoroutine(ReplaceMushroom(currentLeftMushroom, true));
					currentLeftMushroom = null;
					leftGrownTimer = 0f;
				}
			}
			if (!rightGrowing)
			{
				rightGrownTimer += Time.deltaTime;
				if (rightGrownTimer > mushroomStayDuration)
				{
					StartCoroutine(ReplaceMushroom(currentRightMushroom, false));
					currentRightMushroom = null;
					rightGrownTimer = 0f;
				}
			}

			// The clock only advances while a user is detected and no tutorial or end screen is
			// up, so gaps in tracking lengthen the game.
			gameTimer += Time.deltaTime;

			// Remaining seconds rounded to a whole number, e.g. 30 - 12.6 = 17.4 shows "17".
			minigameCanvas.SetTimerText((gameDuration - gameTimer).ToString("0"));

			// OnGameEnd sets tutorialShowing, so this end branch runs once per game.
			if (gameTimer > gameDuration)
			{
				minigameCanvas.SetTimerText("0");
				OnGameEnd(true);
			}
		}

		private void PickLeft()
		{
			// Scores against the good flag set when the current left mushroom finished growing,
			// then starts its fly-away animation; PickRight mirrors this for the right side.
			if (leftGrowing)
				return;

			if (leftGood)
			{
				points += 1;
			}
			else
			{
				LoseHeart();
			}
			StartCoroutine(PickMushroom(currentLeftMushroom, true));
		}

		private void PickRight()
		{
			if (rightGrowing)
				return;

			if (rightGood)
			{
				points += 1;
			}
			else
			{
				LoseHeart();
			}
			StartCoroutine(PickMushroom(currentRightMushroom, false));
		}

		private void LoseHeart()
		{
			hearts--;
			minigameCanvas.LoseHeart(); // ui does this
			// Losing the last heart ends the game at once as a loss, skipping the bad-mushroom
			// sound, notification and voice line.
			if (hearts <= 0)
			{
				OnGameEnd(false);
			}
			else
			{
				audioSource.PlayOneShot(badMushroom, 0.5f);
				StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_BAD_MUSHROOM"), 2f));
				AudioController.instance.PlayLocalizedVoice("Mushroom_Bad");
			}
		}

		#region Game

		public void ShowTutorial()
		{
			// The guard prevents a second pair of tutorial coroutines; PlayerClosedTutorialCheck
			// polls the canvas each frame and starts the game once the player closes the tutorial.
			if (tutorialShowing)
				return;

			tutorialShowing = true;

			minigameCanvas.EnableCanvas(); // sets game canvas visible
			StartCoroutine(GameTutorial());
			StartCoroutine(PlayerClosedTutorialCheck());
		}

		/// <summary>
		/// GameEnding calls this for standalone restarts: both current mushrooms are destroyed,
		/// hearts return to 3, points to 0 and the clock to zero, then a new round starts.
		/// </summary>
		public void ResetGame()
		{
			if (currentLeftMushroom != null)
				Destroy(currentLeftMushroom);
			if (currentRightMushroom != null)
				Destroy(currentRightMushroom);
			hearts = 3;
			points = 0;
			gameTimer = 0f;
			tutorialShowing = false;
			OnGameStart();
		}

		/// <summary>
		/// The first mushroom on each side comes through NewMushroom, so neither side can be picked
		/// until its 2 to 4 s wait and 1 s growth are over.
		/// </summary>
		public void OnGameStart()
		{
			minigameCanvas.OpenGameScreen();
			minigameCanvas.ShowHearts();
			minigameCanvas.ShowTimer();

			// Initialize two mushrooms
			StartCoroutine(NewMushroom(leftMushroomLocations[Random.Range(0, leftMushroomLocations.Length)], true));
			StartCoroutine(NewMushroom(rightMushroomLocations[Random.Range(0, rightMushroomLocations.Length)], false));
			StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_PICK_MUSHROOMS_ARMS"), 3f));

			minigameCanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmExtend");
			minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_PICK_MUSHROOM_SIDE"));
		}

		private void OnGameEnd(bool win)
		{
			tutorialShowing = true; // block things
			if (win)
			{
				// The win bonus is added before GameEnding shows stars from the total, e.g. 12
				// good picks end with 22 points.
				points += 10;
				StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_MUSHROOM_WIN"), 5f));
				AudioController.instance.PlayLocalizedVoice("Mushroom_Game_Over_Good");
			}
			else
			{
				StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_MUSHROOM_LOSE"), 5f));
				AudioController.instance.PlayLocalizedVoice("Mushroom_Game_Over_Bad");
			}

			StartCoroutine(GameEnding());
		}

		/// <summary>
		/// Waits 4 s of scaled time on the end screen; standalone then shows a notice for 2 s and
		/// calls ResetGame, otherwise the canvas is hidden and EndGame reports the points.
		/// </summary>
		IEnumerator GameEnding()
		{
			minigameCanvas.OpenEndScreen("");
			minigameCanvas.SetEndStars(points);

			yield return new WaitForSeconds(4f);

			// Turn off the game if standalone, else quit
			if (standalone)
			{
				StartCoroutine(ShowNotification("Reseting...", 2f));
				yield return new WaitForSeconds(2f);
				ResetGame();
			}
			else
			{
				minigameCanvas.DisableCanvas();

				EndGame();
			}
		}

		private void EndGame()
		{
			// Halts any growth or flight animation still running before the mushrooms are
			// destroyed; the point total goes to the MushroomManager component on this same
			// object.
			StopAllCoroutines();
			if (currentLeftMushroom != null)
				Destroy(currentLeftMushroom);
			if (currentRightMushroom != null)
				Destroy(currentRightMushroom);
			minigameCanvas.DisableCanvas();
			GetComponent<MushroomManager>().MinigameEnd(points);
		}

		#endregion


		IEnumerator PlayerClosedTutorialCheck()
		{
			// Ends quietly if tutorialShowing is cleared some other way; otherwise it checks once
			// per frame.
			while (tutorialShowing)
			{
				if (minigameCanvas.PlayerClosedTutorial())
				{
					PlayerGameStart();
					yield break;
				}
				yield return null;
			}
		}

		private void PlayerGameStart()
		{
			// StopAllCoroutines ends GameTutorial and this polling coroutine, along with any
			// pending notification clear, so no further tutorial steps run.
			StopAllCoroutines();
			// Start game if closed prematurely
			tutorialShowing = false;
			OnGameStart();
		}


		IEnumerator GameTutorial()
		{
			tutorialShowing = true;

			minigameCanvas.OpenTutorial();
			minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_MUSHROOM_GAME"));

			// Each pass runs two 10-second cycles of arm animation and good-mushroom image, then a
			// 4 s raise-hand prompt, 24 s per pass. Realtime waits keep it moving even if the time
			// scale is zero.
			while (tutorialShowing)
			{
				for (int i = 0; i < 2; i++)
				{
					minigameCanvas.ShowTutorialExerciseInstruction();
					minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("MenuArmExtend");
					minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_PICK_MUSHROOMS_ARMS"));

					AudioController.instance.PlayLocalizedVoice("Mushroom_Pick");
					yield return new WaitForSecondsRealtime(5f);

					minigameCanvas.ShowTutorialCustomImage(tutorialCustomImage);
					minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_PICK_GOOD"));

					AudioController.instance.PlayLocalizedVoice("Mushroom_Take_Edible");
					yield return new WaitForSecondsRealtime(5f);
				}
				minigameCanvas.ShowRaiseHandPrompt();
				yield return new WaitForSecondsRealtime(4f);
			}

			tutorialShowing = false;
			OnGameStart();
		}


		#region Animations

		/// <summary>
		/// The text is cleared when this coroutine's own duration ends, whatever message is showing
		/// at that moment.
		/// </summary>
		IEnumerator ShowNotification(string notification, float duration)
		{
			this.notification.text = notification;
			yield return new WaitForSecondsRealtime(duration);
			this.notification.text = "";
		}

		IEnumerator PickMushroom(GameObject pickMushroom, bool left)
		{
			// With no mushroom on that side it only schedules a new one; otherwise the growing
			// flag is set before the first yield, the side's exercise event is logged and the
			// mushroom flies away.
			if (pickMushroom == null)
			{
				if (left)
				{
					StartCoroutine(NewMushroom(leftMushroomLocations[Random.Range(0, leftMushroomLocations.Length)], true));
				}
				else
				{
					StartCoroutine(NewMushroom(rightMushroomLocations[Random.Range(0, rightMushroomLocations.Length)], false));
				}
				yield break;
			}

			if (left)
				leftGrowing = true;
			else
				rightGrowing = true;

			// Log event
			if (left)
			{
				if (GameEventManager.instance != null)
					GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseArmExtendSideLeft);
			}
			else
			{
				if (GameEventManager.instance != null)
					GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseArmExtendSideRight);
			}

			// Over 0.5 s the mushroom moves 4 units along +z while rising by 0.3 * sin(t * 90°),
			// about 0.21 units at halfway, and turns toward -45° pitch with a random whole-number
			// roll from -20 to 19.
			Vector3 endPosition = pickMushroom.transform.position;
			endPosition.z += 4f;

			Vector3 startPosition = pickMushroom.transform.position;
			Quaternion startRotation = pickMushroom.transform.localRotation;
			Quaternion endRotation = Quaternion.Euler(-45f, 0, Random.Range(-20, 20));
			float flyTime = 0.5f;
			float timer = 0f;
			while (timer < flyTime)
			{
				float lerpVal = (timer / flyTime);
				pickMushroom.transform.position = Vector3.Lerp(startPosition, endPosition, lerpVal) + Vector3.up * Mathf.Sin(lerpVal * Mathf.PI * 0.5f) * 0.3f;
				pickMushroom.transform.rotation = Quaternion.Lerp(startRotation, endRotation, lerpVal);
				timer += Time.deltaTime;
				yield return null;
			}
			Destroy(pickMushroom);
			// Make new ones
			if (left)
			{
				currentLeftMushroom = null;
				StartCoroutine(NewMushroom(leftMushroomLocations[Random.Range(0, leftMushroomLocations.Length)], true));
			}
			else
			{
				currentRightMushroom = null;
				StartCoroutine(NewMushroom(rightMushroomLocations[Random.Range(0, rightMushroomLocations.Length)], false));
			}
		}

		IEnumerator ReplaceMushroom(GameObject replaceMushroom, bool left)
		{
			// Same empty-side shortcut as PickMushroom; otherwise the mushroom sinks 0.4 units
			// over 0.5 s while its scale falls from 1 toward 0.5 (1 - elapsed), then a new one is
			// grown. No event is logged and the score is unchanged.
			if (replaceMushroom == null)
			{
				if (left)
				{
					StartCoroutine(NewMushroom(leftMushroomLocations[Random.Range(0, leftMushroomLocations.Length)], true));
				}
				else
				{
					StartCoroutine(NewMushroom(rightMushroomLocations[Random.Range(0, rightMushroomLocations.Length)], false));
				}
				yield break;
			}

			if (left)
				leftGrowing = true;
			else
				rightGrowing = true;

			Vector3 startPosition = replaceMushroom.transform.position;
			Vector3 endPosition = replaceMushroom.transform.position - Vector3.up * 0.4f;
			float shrinkTime = 0.5f;
			float timer = 0f;
			while (timer < shrinkTime)
			{
				replaceMushroom.transform.position = Vector3.Lerp(startPosition, endPosition, timer / shrinkTime);
				float scale = 1f - timer;
				replaceMushroom.transform.localScale = new Vector3(scale, scale, scale);
				timer += Time.deltaTime;
				yield return null;
			}

			Destroy(replaceMushroom);
			// Make new ones
			if (left)
			{
				StartCoroutine(NewMushroom(leftMushroomLocations[Random.Range(0, leftMushroomLocations.Length)], true));
			}
			else
			{
				StartCoroutine(NewMushroom(rightMushroomLocations[Random.Range(0, rightMushroomLocations.Length)], false));
			}
		}

		/// <summary>
		/// Marks the side as growing, waits a random 2 to 4 s of scaled time, then instantiates a
		/// random good or bad prefab under the spawn point.
		/// </summary>
		IEnumerator NewMushroom(Transform newPosition, bool left)
		{
			// Wait a moment
			if (left)
				leftGrowing = true;
			else
				rightGrowing = true;
			yield return new WaitForSeconds(Random.Range(2f, 4f));

			// Make new one
			bool good = (Random.value > 0.35f);
			GameObject newMushroom;
			if (good)
			{
				newMushroom = Instantiate(goodMushroomPrefabs[Random.Range(0, goodMushroomPrefabs.Length)], newPosition);
			}
			else
			{
				newMushroom = Instantiate(badMushroomPrefabs[Random.Range(0, badMushroomPrefabs.Length)], newPosition);
			}

			// Over 1 s the mushroom rises 0.4 units from below the spawn point and scales from 0.5
			// toward 1 (0.5 + elapsed * 0.5), e.g. scale 0.8 at 0.6 s.
			Vector3 startPosition = newPosition.position - Vector3.up * 0.4f;
			float startScale = 0.5f;
			newMushroom.transform.position = startPosition;
			float growTime = 1f;
			float timer = 0f;
			while (timer < growTime)
			{
				newMushroom.transform.position = Vector3.Lerp(startPosition, newPosition.position, timer);
				float scale = startScale + timer * 0.5f;
				newMushroom.transform.localScale = new Vector3(scale, scale, scale);
				timer += Time.deltaTime;
				yield return null;
			}

			// Only after growth finishes does the side get its good flag and current reference and
			// reopen for picking, with the stay timer starting at zero.
			newMushroom.transform.parent = newPosition;
			if (left)
			{
				leftGood = good;
				currentLeftMushroom = newMushroom;
				leftGrownTimer = 0f;
				leftGrowing = false;
			}
			else
			{
				rightGood = good;
				currentRightMushroom = newMushroom;
				rightGrownTimer = 0f;
				rightGrowing = false;
			}
		}

		#endregion
	}
}
