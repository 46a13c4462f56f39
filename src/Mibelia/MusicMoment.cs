/*
 * Runs a short listening break: once the user has been detected for 3 s it loads and plays a music
 * clip, counts down 20 seconds and fades the music out when the clip stops or the time is up.
 * Update steps through three phases held in the starting and gameRunning flags, while coroutines
 * handle playback, the fade and a delayed voice prompt. In the closing phase OnGameEnd shows the
 * end screen, restores background music and reports a fixed 25 points to MusicMomentManager.
 */
using System.Collections;
using UnityEngine;

namespace Mibelia
{
	public class MusicMoment : MonoBehaviour
	{
		public AudioSource musicSource;
		public TMPro.TextMeshProUGUI timeText;

		/// <summary>
		/// starting marks the 3 s wait and gameRunning the playback; with both false, Update is in
		/// the closing phase that counts toward OnGameEnd.
		/// </summary>
		private bool starting = true;
		private bool gameRunning = false;
		private bool startingMusic = false;

		private readonly float maxDuration = 20f;
		private float startTimer = 0f;
		private float musicStartTime = 0f;

		private UIMinigameCanvas minigameCanvas;

		private void Start()
		{
			minigameCanvas = UIController.instance.GetMinigameCanvas();
			minigameCanvas.EnableCanvas();
			minigameCanvas.OpenGameScreen();
			minigameCanvas.HideHearts();
			minigameCanvas.ShowTimer();
			minigameCanvas.HideCornerExercise();

			StartCoroutine(PlayVoice());

			minigameCanvas.SetTimerText(maxDuration.ToString("0"));
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.F4))
				musicSource.Stop();

			// All phases wait while no user is detected, and startTimer only accumulates in frames
			// with a detected user.
			if (!GenericPoseManager.instance.UserDetected)
				return;

			if (starting)
			{
				startTimer += Time.deltaTime;
				if (startTimer > 3f)
				{
					startTimer = 0f;
					gameRunning = true;
					starting = false;
					musicStartTime = Time.time;
					startingMusic = true;
					StartCoroutine(StartMusic());
				}
			}
			else if (gameRunning)
			{
				minigameCanvas.SetTimerText((maxDuration - (Time.time - musicStartTime)).ToString("0"));

				// Wait to play music before listening
				if (startingMusic)
					return;
				// Music done
				if (!musicSource.isPlaying)
				{
					gameRunning = false;
					StartCoroutine(StopMusic());
				}
				// Too long time passed
				else if (Time.time - musicStartTime > maxDuration)
				{
					gameRunning = false;
					StartCoroutine(StopMusic());
				}
			}
			else
			{
				// startTimer was zeroed when the music began, so this fires after 2 detected
				// seconds in the closing phase; it is then zeroed and counts again.
				if (startTimer > 2f)
				{
					OnGameEnd();
					startTimer = 0f;
				}
				startTimer += Time.deltaTime;
			}
		}



		public void StartMusicMoment()
		{
			// Stop background audio
			AudioController.instance?.ChangeMusicTo(Music.None);
		}

		public void ShowGameInstructions()
		{
			// Start without instructions currently in scriptedpose assigning as ui take a while to load
		}

		IEnumerator StartMusic()
		{
			musicSource.clip = Resources.Load<AudioClip>("Audio/Music/Muistoja_Karpaateilta");
			musicSource.Play();
			yield return new WaitForSeconds(0.5f);
			startingMusic = false;
		}

		IEnumerator StopMusic()
		{
			if (musicSource.isPlaying)
			{
				float timer = 0f;
				float startVolume = musicSource.volume;
				// Volume falls linearly from its current level to 0 over 1 s of scaled time before
				// the source is stopped.
				while (timer < 1f)
				{
					musicSource.volume = Mathf.Lerp(startVolume, 0f, timer);
					timer += Time.deltaTime;
					yield return null;
				}
			}
			musicSource.Stop();
			minigameCanvas.SetTimerText(maxDuration.ToString("0"));
		}

		IEnumerator PlayVoice()
		{
			yield return new WaitForSeconds(1.5f);
			AudioController.instance.PlayLocalizedVoice("Music_Listen");
		}

		public void OnGameEnd()
		{
			minigameCanvas.OpenEndScreen(" "); // No victory info, keeps same window open
			minigameCanvas.HideEndStars();

			// Restore music
			AudioController.instance?.ChangeMusicTo(Music.Game);

			MusicMomentManager mmm = FindObjectOfType<MusicMomentManager>();
			if (mmm)
			{
				mmm.MinigameEnd(25);
			}
		}

	}
}
