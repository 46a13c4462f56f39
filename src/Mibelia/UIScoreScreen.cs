/*
 * Runs the end-of-game score sequence. Enabling the object resets the panels and starts a single
 * ShowOtherInformation coroutine. After delayTime that coroutine shows the meters and score
 * counter with particle effects, and can open the QR reader. It then either shows a per-exercise
 * program summary, writes it to a file and loads a scene, or goes through the leaderboard,
 * competition and identification stages before returning to the game or starting over. Network
 * callbacks such as SaveScoreLink set latestScoreClaimed, which the identification stages poll.
 * The otherInfoCoroutineRunning flag keeps a second sequence from starting while one is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Mibelia;

namespace Mibelia
{
	public class UIScoreScreen : MonoBehaviour
	{
		public GameObject otherInformationMeters;
		public GameObject otherInformationWalk;
		public GameObject informationScoreCounter;
		/// <summary>
		/// Unscaled seconds the sequence waits before it shows anything.
		/// </summary>
		public float delayTime = 3f;
		public GameObject achievements;
		public GameObject competitionResult;
		/// <summary>
		/// Gates the user identification stage; this class only reads it.
		/// </summary>
		private bool showIdentificationScreen = true;
		public GameObject proResult;
		public TextMeshProUGUI proResultText;
		public GameObject userIdentification;
		public GameObject glowCounter;
		public GameObject confetti;
		public GameObject[] sparkleIcons;
		/// <summary>
		/// Reset to 0 on enable; adding points here only re-requests the sequence and is not
		/// displayed by this class.
		/// </summary>
		public int points;
		public SaveController saveController;
		/// <summary>
		/// Guard against a second ShowOtherInformation coroutine; it is set before the coroutine
		/// starts and cleared on enable and before the coroutine ends or leads to a scene change.
		/// </summary>
		private bool otherInfoCoroutineRunning;

		private GestureAction gestureAction;

		private string recentScoreUserId = "";
		private readonly string guestId = "000000000000";

		/// <summary>
		/// Set by SaveScoreLink when the server reports the latest score as claimed; it ends the
		/// identification wait and the polling coroutine, and is reset before the competition-free
		/// score stages begin.
		/// </summary>
		private bool latestScoreClaimed = false;

		private void OnEnable()
		{
			// Not sure why this is needed *sometimes*, but it seems like it is null when:
			// Open Programmer -> Client -> Competitions -> Go to program -> come back to Client -> Begin Session
			if (glowCounter == null || confetti == null) {
				// Restores the particle references from the shared canvas particles when the
				// serialized ones are missing, including those on the meters panel's
				// UIScoreOtherInfo.
				if (UIController.instance.canvasParticles) {
					glowCounter = UIController.instance.canvasParticles.scoreGlow;
					confetti = UIController.instance.canvasParticles.scoreConfetti;
					sparkleIcons = UIController.instance.canvasParticles.scoreSparkles;
					UIScoreOtherInfo otherInfo = otherInformationMeters.GetComponent<UIScoreOtherInfo>();
					// Fill in the other properties too, as they may also be null
					otherInfo.fireworksParticles = UIController.instance.canvasParticles.scoreFireworks;
					otherInfo.plusParticles = UIController.instance.canvasParticles.scorePluses;
				}
			}

			// Gesture input stays off until the final score list of a category 3 program turns it
			// back on.
			gestureAction = GetComponent<GestureAction>();
			if (gestureAction) {
				gestureAction.enabled = false;
			}

			achievements.SetActive(false);
			competitionResult.SetActive(false);
			proResult.SetActive(false);
			points = 0;
			otherInfoCoroutineRunning = false;

			// Stopping leftover coroutines and clearing the guard flag just above both matter:
			// without the reset, StartToShowOtherInformation would return early and no new
			// sequence would run.
			StopAllCoroutines();
			StartToShowOtherInformation();

			//Update the music
			AudioController.instance?.ChangeMusicTo(Music.Score);

			UIController.instance?.SetBackgroundActive(true);

			// The prize pool is refreshed only for a running competition with non-generic prizes
			// while connected; the answer arrives later through UpdatePrizePoolWithQuery.
			if (CompetitionManager.instance && CompetitionManager.instance.competitionRunning &&
				!CompetitionManager.instance.GenericPrizes() && Network.instance != null && Network.IsConnected)
			{
				Network.instance.GetWinsForLocation(MibevikData.locationId, CompetitionManager.instance.UpdatePrizePoolWithQuery);
			}
		}

		private void Start()
		{
			if (saveController == null)
			{
				// Falls back to a scene search when no SaveController was assigned.
				saveController = (SaveController)FindObjectOfType(typeof(SaveController));
			}
		}

		public void EnablePointsImage(bool enable)
		{
		}

		public void AddPoint()
		{
			// While a sequence is already running, the call below returns without doing anything,
			// so extra points do not restart it.
			points++;
			CheckPointsCountinEnd();
		}

		public void AddPoints(int amount)
		{
			points += amount;
			CheckPointsCountinEnd();
		}

		public void CheckPointsCountinEnd()
		{
			StartToShowOtherInformation();
		}

		/// <summary>
		/// Callback for CheckIfScoreClaimedByUser. A response without data is ignored, and a
		/// claimed score counts only when its score is non-zero. Because the flag stays true until
		/// it is reset, every later callback clears the guest score id again.
		/// </summary>
		public void SaveScoreLink(PriteFen.QueryResponse query)
		{
			if (query.data == null)
			{
				return;
			}
			if (query.data.claimedScore != null && query.data.claimedScore.score != 0)
			{
				latestScoreClaimed = true;
				var player = query.data.claimedScore.user;
				MibevikData.Instance.latestPlayerName = player.displayName;
			}

			if (latestScoreClaimed)
			{
				Network.instance.ClearLatestGuestScoreId();
			}
		}

		public void RefreshPrizeList(PriteFen.QueryResponse query)
		{
			_ = query.data;
		}
		public void StartToShowOtherInformation()
		{
			// At most one sequence runs; later requests are dropped until the coroutine clears the
			// flag.
			if (otherInfoCoroutineRunning)
			{
				return;
			}
			otherInfoCoroutineRunning = true;
			StartCoroutine(ShowOtherInformation(delayTime));
		}

		public void SkipOtherInformation(){
			// Hiding the meters panel ends the 5.5 s display loop early, because that loop checks
			// activeSelf.
			otherInformationMeters.SetActive(false);
			otherInformationWalk.SetActive(false);
			informationScoreCounter.SetActive(false);
		}

		public void SkipScoreList(){
		}

		private IEnumerator ShowOtherInformation(float seconds) {
			UIScoreCanvas scoreGeneric = UIController.instance.GetScoreCanvas();
			// One WaitForEndOfFrame instance is reused for every frame wait in the sequence.
			WaitForEndOfFrame wait = new WaitForEndOfFrame();
			// Realtime waits keep the sequence moving even when the time scale is paused.
			yield return new WaitForSecondsRealtime(seconds);
			UIScoreAchievement aim = achievements.GetComponent<UIScoreAchievement>();

			EnablePointsImage(false);
			float aspectRatio = (float)Screen.width / (float)Screen.height;
			PlayerController playerController = FindObjectOfType<PlayerController>();
			float otherInfoWaitTime = 5.5f;

			//When previous game is walk we dont have otherinformation and exercises are slower
			if (saveController && saveController.previousGame == Game.Walk)
			{
				// After a walk game the sequence only waits 8 s and then goes straight to the
				// common ending.
				yield return new WaitForSecondsRealtime(8f);
			}
			else
			{
				//Show combined UI elements
				if (glowCounter)
				{
					glowCounter.SetActive(true);
				}
				if (confetti)
				{
					confetti.SetActive(true);
				}
				foreach (var icon in sparkleIcons)
				{
					icon.SetActive(true);
				}

				float otherInfoStartTime = Time.unscaledTime;
				otherInformationMeters.SetActive(true);
				informationScoreCounter.SetActive(true);

				// Ends after 5.5 s or as soon as the meters panel is hidden, for example by
				// SkipOtherInformation.
				while (Time.unscaledTime < otherInfoStartTime + otherInfoWaitTime && otherInformationMeters.activeSelf)
				{
					yield return wait;
				}
				otherInformationMeters.SetActive(false);
				informationScoreCounter.SetActive(false);

				//Turn of combined UI elements
				if (glowCounter)
				{
					glowCounter.SetActive(false);
				}
				if (confetti)
				{
					confetti.SetActive(false);
				}
				foreach (var icon in sparkleIcons)
				{
					icon.SetActive(false);
				}

				// The player name and id are cleared before the reader opens, so the late save
				// uses only what the reader sets, or an empty id if it sets nothing; the coroutine
				// waits 1 s, then until the reader deactivates itself.
				if (MibevikData.Instance.showQrReader && MibevikData.Instance.qrReaderAfterGame)
				{
					Debug.Log("Showing QR reader after game");
					MibevikData.Instance.latestPlayerName = "";
					MibevikData.playerId = "";

					UIWebcamQrReader uiWebcamQrReader = UIController.instance.transform.parent.gameObject.GetComponentInChildren<UIWebcamQrReader>(true);


					if (uiWebcamQrReader)
					{
						uiWebcamQrReader.gameObject.SetActive(true);
						yield return new WaitForSecondsRealtime(1f);

						while (uiWebcamQrReader.gameObject.activeSelf) {
							yield return null;
						}

						ScoreController scoreController = FindObjectOfType<ScoreController>();
						if (scoreController != null)
						{
							scoreController.SaveScoreLate(MibevikData.playerId);
							yield return new WaitForSecondsRealtime(1f);
						}
					}
				}

				// The list is cleared every time but refilled only outside exercise programs,
				// either from the server through a coroutine callback or from local scores.
				scoreGeneric.scoreList.ClearScoreList();

				if (MibevikData.Instance.exercises == null)
				{
					if (RestNetwork.instance != null)
					{
						StartCoroutine(RestNetwork.instance.GetScores(MibevikData.leaderboardId, scoreGeneric.scoreList.PopulateScoreListWithQuery));
					}
					else
					{
						scoreGeneric.scoreList.PopulateScoreListWithLocalScores();
					}
				}

				float resultStartTime;

				// Program branch: builds one summary line per exercise, skipping SelectedSide
				// entries.
				if (MibevikData.Instance.exercises != null)
				{
					proResult.SetActive(true);
					ScoreController scoreController = FindObjectOfType<ScoreController>();
					StringBuilder proInformation = new StringBuilder();
					for (int i = 0; i < MibevikData.Instance.exercises.Length; i++)
					{
						if (scoreController != null)
						{
							string result = "?";
							// Squat, Bend and Abduction count the recorded results with that name;
							// Jump uses obstaclesPassedWalk; Climb and Rope Climb report the
							// target repetitions. The rotations count results whose absolute value
							// reaches the absolute levelHigh, so levelHigh -30 with results 25,
							// -31 and 40 gives 2. Unknown names keep "?".
							switch (MibevikData.Instance.exercises[i].name)
							{
								case "SelectedSide":
									continue;
								case "Squat":
									result = System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(MibevikData.Instance.exerciseResults, result => result.exercise == "Squat")).ToString();
									break;
								case "Jump":
									result = scoreController.obstaclesPassedWalk.ToString();
									break;
								case "Bend":
									result = System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(MibevikData.Instance.exerciseResults, result => result.exercise == "Bend")).ToString();
									break;
								case "Abduction":
									result = System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(MibevikData.Instance.exerciseResults, result => result.exercise == "Abduction")).ToString();
									break;
								case "Climb":
									result = MibevikData.Instance.exercises[i].repetitions.ToString();
									break;
								case "Internal rotation":
									result = System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(MibevikData.Instance.exerciseResults, result => result.exercise == "Internal rotation")), result => Mathf.Abs(result.result) >= Mathf.Abs(MibevikData.Instance.exercises[i].levelHigh))).ToString();
									break;
								case "External rotation":
									result = System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(MibevikData.Instance.exerciseResults, result => result.exercise == "External rotation")), result => Mathf.Abs(result.result) >= Mathf.Abs(MibevikData.Instance.exercises[i].levelHigh))).ToString();
									break;
								case "Rope Climb":
									result = MibevikData.Instance.exercises[i].repetitions.ToString();
									break;
								default:
									break;
							}
							// A target of 0 repetitions prints only the name; otherwise, for
							// example, 7 squats out of 10 print "Squat: 7/10".
							if (MibevikData.Instance.exercises[i].repetitions == 0) {
								proInformation.AppendFormat("{0}\n", MibevikData.Instance.exercises[i].name);
							} else {
								proInformation.AppendFormat("{0}: {1}/{2}\n", MibevikData.Instance.exercises[i].name, result, MibevikData.Instance.exercises[i].repetitions);
							}
						}
						else
						{
							// Without a ScoreController the summary has only names, with no
							// counts, play time or pain values.
							proInformation.AppendLine(MibevikData.Instance.exercises[i].name);
						}
					}
					proInformation.AppendFormat("Stars: {0}\n", MibevikData.Instance.latestStars);
					proInformation.AppendFormat("Meters: {0}\n", MibevikData.Instance.latestMeters);

					if (scoreController != null) {
						proInformation.AppendLine();
						proInformation.AppendFormat("Total time: {0} seconds", scoreController.GetPlayTime().ToString("0.0"));

						// Pain values of -1 or below count as not recorded and are left out.
						if (MibevikData.Instance.painBefore > -1)
						{
							proInformation.AppendFormat("\nPain before: {0}", MibevikData.Instance.painBefore.ToString());
						}
						if (MibevikData.Instance.painAfter > -1)
						{
							proInformation.AppendFormat("\nPain after: {0}", MibevikData.Instance.painAfter.ToString());
						}
					}

					proResultText.text = proInformation.ToString();

					LogToFile(proResultText.text);

					resultStartTime = Time.unscaledTime;
					// The summary stays up for at most 30 s, or until something hides proResult.
					while (Time.unscaledTime < resultStartTime + 30.0f && proResult.activeSelf)
					{
						yield return null;
					}
					proResult.SetActive(false);
					GC.Collect();

					// Unpauses the game, then loads scene index 3 when the config loads the
					// program at startup, and otherwise scene 0 with canLoadGame set to false;
					// deactivating this object afterwards also stops its coroutines.
					SceneController.instance.paused = false;
					//Return to program otherwise start screen
					if (JSONHandler.instance.currentConfig.ProSettings.loadProgramAtStartup)
					{
						SceneManager.LoadSceneAsync(3, LoadSceneMode.Single);
					}
					else
					{
						UIStartMenu.canLoadGame = false;
						SceneManager.LoadSceneAsync(0);
					}
					otherInfoCoroutineRunning = false;
					UIController.instance.GetComponent<Canvas>().enabled = true;
					gameObject.SetActive(false);
					AudioController.instance.MuteMusic();
					yield break;
				}

				// A player identified by the QR reader sees the list for up to 10 s and then
				// leaves, skipping the competition and identification stages.
				if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
				{
					resultStartTime = Time.unscaledTime;
					scoreGeneric.EnableCanvas();
					scoreGeneric.AlignScoreListToCenter();
					scoreGeneric.ShowAnimatedBackground();
					scoreGeneric.ShowCloseButton();
					while (Time.unscaledTime < resultStartTime + 10.0f && scoreGeneric.scoreCanvas.enabled)
					{
						yield return wait;
					}
					scoreGeneric.DisableCanvas();
					GC.Collect();
					otherInfoCoroutineRunning = false;
					// With a PlayerController in the scene the screen fades back to the game;
					// otherwise the scene controller starts over. Every ending uses this choice.
					if (playerController) {
						UIController.instance.FadeToGameScreen(true);
					} else {
						SceneController.instance.StartOver();
					}
					yield break;
				}

				if (saveController && CompetitionManager.instance)
				{
					UIScoreCompetitionResult competitionResultComp = competitionResult.GetComponent<UIScoreCompetitionResult>();
					// The win check uses the latest stars, meters and seconds.
					bool win = CompetitionManager.instance.DidScoreWin(MibevikData.Instance.latestStars,
						MibevikData.Instance.latestMeters,
						MibevikData.Instance.latestSeconds);

					if (win) {
						string prize = CompetitionManager.instance.GetPrize();
						if (prize != null && prize.Length > 0)
						{
							// The win is reported asynchronously, and RefreshPrizeList receives
							// the reply.
							Network.instance.SendNewPrizeWin(new PrizeData() {
								location = MibevikData.locationId,
								prize = prize,
								competitionName = CompetitionManager.instance.competitionName
							}, RefreshPrizeList);
							Debug.Log("WIN (" + prize + ") at "+System.DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));
							int prizeId = -1;
							string prizeString = prize;
							// A prize such as "Cap#12" splits into "Cap" and id 12; a '#' at index
							// 0 is not split, and an unparsable id leaves prizeId at 0 because
							// TryParse writes 0 on failure.
							if (prize.IndexOf("#") > 0)
							{
								int.TryParse(prize.Substring(prize.IndexOf("#") + 1), out prizeId);
								prizeString = prize.Substring(0, prize.IndexOf("#"));
							}
							competitionResultComp.EnableWithResult(win, prizeString, prizeId);
						}
						else
						{
							competitionResult.SetActive(false);
							Debug.Log("No prize at " + System.DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));
						}
					}
					else
					{
						competitionResult.SetActive(false);
						Debug.Log("No win at " + System.DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));
					}

					// Waits without a time limit until the result panel is deactivated.
					while (competitionResult.activeSelf)
					{
						yield return null;
					}
				}

				// Cleared here so a claim reported by earlier callbacks cannot end the
				// identification wait at once.
				latestScoreClaimed = false;

				float scoreListStartTime = Time.unscaledTime;
				// Leaderboard shown for at most 6 s, or until its canvas is closed.
				if (MibevikData.Instance.showScores)
				{
					scoreGeneric.EnableCanvas();
					scoreGeneric.AlignScoreListToCenter();
					scoreGeneric.ShowAnimatedBackground();
					scoreGeneric.ShowCloseButton();
					while (Time.unscaledTime < scoreListStartTime + 6.0f && scoreGeneric.scoreCanvas.enabled)
					{
						yield return wait;
					}
					scoreGeneric.DisableCanvas();
				}

				// Without a QR code there is no identification stage, so the sequence ends here.
				if (!MibevikData.Instance.showQrCode) {
					GC.Collect();
					otherInfoCoroutineRunning = false;
					Network.instance?.ClearLatestGuestScoreId();
					if (playerController) {
						UIController.instance.FadeToGameScreen(true);
					} else {
						SceneController.instance.StartOver();
					}
					yield break;
				}

				if (!MibevikData.Instance.showQrReader || !MibevikData.Instance.qrReaderAfterGame)
				{
					if (MibevikData.Instance.showQrCode)
					{
						// Reused as the limit of 30 s without a detected user, not as a start
						// time.
						resultStartTime = 30.0f;
						if (MibevikData.Instance.showScores && showIdentificationScreen && Network.instance != null && Network.IsConnected)
						{
							float noUserTimer = 0;
							UIInteraction uiInteraction = UIController.instance.uiInteraction.GetComponent<UIInteraction>();
							if (uiInteraction) {
								uiInteraction.QrMaskImage.enabled = true;
							}
							float timer = 0;
							userIdentification.SetActive(true);
							var userIdCheck = StartCoroutine(CheckForUserIdentification(58));
							// Runs for up to 60 s. It ends early when no user has been detected
							// for more than 30 s in a row (seeing a user resets the count), when
							// the panel is closed, or 0.1 s after a claim arrives.
							while (userIdentification.activeSelf && timer < 60.0f)
							{
								if (!GenericPoseManager.instance.UserDetected)
								{
									noUserTimer += Time.unscaledDeltaTime;
									if (noUserTimer > resultStartTime)
									{
										userIdentification.SetActive(false);
									}
								}
								else
								{
									noUserTimer = 0;
								}
								if (latestScoreClaimed)
								{
									Debug.Log("Score claimed at " + Time.unscaledTime);
									yield return new WaitForSecondsRealtime(0.1f);
									break;
								}
								timer += Time.unscaledDeltaTime;
								yield return wait;
							}
							// The polling coroutine runs for 58 s, so it is stopped only when the
							// loop ended before 54 s; otherwise it is left to finish its own
							// window.
							if (timer < 54f && userIdCheck != null)
							{
								StopCoroutine(userIdCheck);
							}
							userIdentification.SetActive(false);
							if (uiInteraction) {
								uiInteraction.QrMaskImage.enabled = false;
							}
						}
					}
				}

				// Only a claimed score with a live connection continues to the final score list;
				// every other case ends the sequence here.
				if (latestScoreClaimed && Network.instance != null && Network.IsConnected)
				{
					Debug.LogError("UIScoreScreen QR score refresh not implemented.");
					yield return new WaitForSecondsRealtime(0.1f);
				}
				else
				{
					otherInfoCoroutineRunning = false;
					Network.instance?.ClearLatestGuestScoreId();
					if (playerController) {
						UIController.instance.FadeToGameScreen(true);
					} else {
						SceneController.instance.StartOver();
					}
					yield break;
				}

				if (MibevikData.Instance.showScores)
				{
					scoreListStartTime = Time.unscaledTime;
					scoreGeneric.EnableCanvas();
					scoreGeneric.AlignScoreListToCenter();
					scoreGeneric.ShowAnimatedBackground();
					scoreGeneric.ShowCloseButton();
					// Only category 3 programs get gesture input on this final 4 s list.
					if (ProgramMethods.GetCategory(MibevikData.Instance.program) == 3 && gestureAction) {
						gestureAction.enabled = true;
					}
					while (Time.unscaledTime < scoreListStartTime + 4.0f && scoreGeneric.scoreCanvas.enabled)
					{
						yield return wait;
					}
					scoreGeneric.DisableCanvas();
				}

				// For other categories, with a user still present, the screen fades without the
				// true flag and waits 5 s before the common ending below.
				if (ProgramMethods.GetCategory(MibevikData.Instance.program) != 3 && GenericPoseManager.instance.UserDetected)
				{
					UIController.instance.FadeToGameScreen(false);
					yield return new WaitForSecondsRealtime(5.0f);
				}
			}
			// Common ending: clears the guard and the guest score id, then returns to the game or
			// starts over.
			GC.Collect();
			otherInfoCoroutineRunning = false;
			Network.instance?.ClearLatestGuestScoreId();
			if (playerController) {
				UIController.instance.FadeToGameScreen(true);
			} else {
				SceneController.instance.StartOver();
			}
		}

		/// <summary>
		/// Asks the server every 2 s, for duration seconds, whether the latest guest score was
		/// claimed; answers arrive in SaveScoreLink. Without a guest score id it logs and stops at
		/// once.
		/// </summary>
		private IEnumerator CheckForUserIdentification(float duration) {
			Debug.Log("Starting user ID check loop");
			WaitForSecondsRealtime wait = new(2f);
			float startTime = Time.unscaledTime;
			string latestScoreId = Network.instance.GetLatestGuestScoreId();
			if (latestScoreId == null || latestScoreId.Length == 0) {
				Debug.LogError("No scoreId for latest score");
				yield break;
			}
			while (startTime + duration > Time.unscaledTime) {
				if (latestScoreClaimed) {
					yield break;
				}
				Network.instance.CheckIfScoreClaimedByUser(latestScoreId, SaveScoreLink);
				yield return wait;
			}
		}

		/// <summary>
		/// Writes the program string, a header and the results to Results/yyyy-MM-dd_HH-mm-ss.txt,
		/// relative to the working directory. Appending means two writes in the same second share
		/// one file, and any IO failure is only logged.
		/// </summary>
		private void LogToFile(string programResults)
		{
			string directory = "Results";
			StringBuilder res = new StringBuilder();
			res.Append(MibevikData.Instance.programString);
			res.AppendLine("");
			res.AppendLine("Results:\n---------");
			res.AppendLine("");
			res.Append(programResults);

			Debug.Log(res.ToString());

			DateTime now = DateTime.Now;
			string filename = String.Format("{0}-{1:00}-{2:00}_{3:00}-{4:00}-{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
			try {
				System.IO.Directory.CreateDirectory(directory);
				System.IO.File.AppendAllText(String.Format("{0}/{1}.txt", directory, filename), res.ToString() + Environment.NewLine);
			} catch {
				Debug.LogError("Failed to write exercise result");
			}
		}
	}

}
