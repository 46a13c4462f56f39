/*
 * Singleton that sets difficulty on ObstacleDifficulty components, either across the whole scene
 * or within one spline's children. The array each call finds is kept in the shared obstacles
 * field. Start applies the saved difficulty level after 0.1 s if a SaveController exists.
 * SplineChanged either counts splines, in adjustDifficulty mode, or applies the program's fixed or
 * no-hit setting to the new spline. CustomDifficultyForSpline raises difficulty with the splines
 * passed after the tutorial, lets exercise segments override it and may place bombs between jump
 * platforms on long walks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

namespace Mibelia
{
	public class TrackDifficulty : MonoBehaviour
	{
		public static TrackDifficulty instance;
		public int splinesPassed;
		/// <summary>
		/// Splines passed after the tutorial, floored at 0; e.g. with 5 tutorial splines, 3 passed
		/// gives 0 and 8 gives 3.
		/// </summary>
		public int SplinesPassedDifficulty
		{
			get
			{
				int i = splinesPassed - tutorialSplines;
				if (i < 0)
				{
					i = 0;
				}
				return i;
			}
		}
		public int tutorialSplines = 5;
		public bool adjustDifficulty = false;
		public bool randomObstacles = true;
		private SaveController saveController;
		/// <summary>
		/// Shared by every method: after a per-spline call it holds only that spline's obstacles,
		/// which SetDifficultyLevel and SetNoHitDifficulty then reuse.
		/// </summary>
		private ObstacleDifficulty[] obstacles;

		private void Awake()
		{
			instance = this;
		}

		private void Start()
		{
			if (!saveController)
			{
				saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
			}
			obstacles = FindObjectsOfType<ObstacleDifficulty>();
			Debug.Log("Obstacle amount: " + obstacles.Length.ToString());
			// ResetDifficulty and the delayed apply both read saveController.gameSave.
			if (saveController)
			{
				StartCoroutine(SetDifficultyDelay(0.1f));
			}
		}

		private void Update()
		{

		}

		public void SetDifficultyLevel(int level)
		{
			if (obstacles == null)
			{
				obstacles = FindObjectsOfType<ObstacleDifficulty>();
			}
			foreach (ObstacleDifficulty o in obstacles)
			{
				// Entries are null-checked because cached obstacles may have been destroyed since
				// they were found.
				if (o != null)
				{
					o.SetDifficulty(level);
				}
			}
		}

		public void SetNoHitDifficulty()
		{
			if (obstacles == null)
			{
				obstacles = FindObjectsOfType<ObstacleDifficulty>();
			}
			foreach (ObstacleDifficulty o in obstacles)
			{
				if (o != null)
				{
					o.SetNoHitDifficulty();
				}
			}
		}

		public void CustomDifficultyForTrack(float difficulty)
		{
			Debug.Log("Custom difficulty set to: " + difficulty.ToString());
			// Rescans the whole scene on each call, replacing the cached array.
			obstacles = FindObjectsOfType<ObstacleDifficulty>();
			if (obstacles == null)
			{
				return;
			}
			foreach (ObstacleDifficulty o in obstacles)
			{
				o.SetDifficulty(difficulty);
			}
		}

		public void CustomDifficultyForSpline(GameObject spline, Game gamemode = Game.Walk)
		{
			if (spline == null)
			{
				return;
			}
			// includeInactive is true, so obstacles on disabled children are set as well.
			obstacles = spline.GetComponentsInChildren<ObstacleDifficulty>(true);
			if (obstacles == null)
			{
				return;
			}
			// While any exercise list is loaded, every obstacle on the spline gets a flat 0.2 and
			// no bombs are placed.
			if (MibevikData.Instance.exercises != null)
			{
				float difficulty = 0.2f;
				foreach (ObstacleDifficulty o in obstacles)
				{
					o.SetDifficulty(difficulty);
				}
				return;
			}

			TrackSegment ts = spline.transform.GetComponent<TrackSegment>();

			//Apply custom difficulty
			float difficultyValue = GetCustomDifficultyValue(splinesPassed - tutorialSplines);
			// Unless the track is infinite, Physio segments use squatDifficulty and Paddle
			// segments use bendDifficulty instead of the curve.
			if (ts != null && !MibevikData.Difficulty.infiniteTrack)
			{
				if (ts.exercise == Game.Physio)
				{
					difficultyValue = MibevikData.Difficulty.squatDifficulty;
				}
				else if (ts.exercise == Game.Paddle)
				{
					difficultyValue = MibevikData.Difficulty.bendDifficulty;
				}
			}

			foreach (ObstacleDifficulty o in obstacles)
			{
				o.SetDifficulty(difficultyValue);
			}

			//Add bombs
			if (difficultyValue > 0.0006f && MibevikData.Difficulty.enableBombs)
			{
				HarmfulPickup[] harmfulPickups = spline.GetComponentsInChildren<HarmfulPickup>(true);
				// Existing HarmfulPickup children mean bombs were placed on an earlier call, so
				// returning here keeps them from doubling.
				if (harmfulPickups != null && harmfulPickups.Length > 0)
				{
					Debug.Log("Long walk, bombs already placed");
					return;
				}

				if (ts != null && ts.exercise == Game.Walk && ts.longWalk)
				{
					Debug.Log("Long walk bombs");
					JumpPlatformObstacle[] platformObstacles = spline.GetComponentsInChildren<JumpPlatformObstacle>(true);
					SplineComputer computer = spline.GetComponent<SplineComputer>();

					// Needs at least two platforms: one bomb goes on the spline point nearest to
					// the midpoint of each adjacent pair, e.g. 4 platforms give 3 bombs.
					if (platformObstacles != null && platformObstacles.Length > 1 && computer != null)
					{
						Vector3[] targets = new Vector3[platformObstacles.Length - 1];
						for (int i = 1; i < platformObstacles.Length; i++)
						{
							targets[i - 1] = ((platformObstacles[i - 1].transform.position + platformObstacles[i].transform.position) * 0.5f);
							double normalised = computer.Project(targets[i - 1]);
							targets[i - 1] = computer.EvaluatePosition(normalised);
						}

						for (int i = 0; i < targets.Length; i++)
						{
							GameObject bombClone = Instantiate(Resources.Load("Prefabs/Objects/BombHarmfulPickupKillArea")) as GameObject;
							bombClone.transform.position = targets[i];
							bombClone.transform.position = bombClone.transform.position + Vector3.up * 1.9f;
							// After rising 1.9, bombs shift 0.6 along world Z, alternating sides:
							// index 0 goes to +Z, index 1 to -Z.
							bombClone.transform.position = bombClone.transform.position + Vector3.forward * 0.6f * (i % 2 == 0 ? 1 : -1);
							// Parenting keeps the bombs with the spline and lets the HarmfulPickup
							// check above find them.
							bombClone.transform.parent = spline.transform;
						}

						Debug.Log("Long walk bombs placed: " + targets.Length);
					}
					else
					{
						Debug.Log("Could not place bombs: " + spline.transform.name);
					}
				}
			}
		}

		public void DifficultyForSpline(GameObject spline, int difficulty)
		{
			if (spline == null)
			{
				return;
			}
			obstacles = spline.GetComponentsInChildren<ObstacleDifficulty>(true);
			if (obstacles == null)
			{
				return;
			}
			foreach (ObstacleDifficulty o in obstacles)
			{
				o.SetDifficulty(difficulty);
			}
		}

		public void NoHitForSpline(GameObject spline)
		{
			if (spline == null)
			{
				return;
			}
			obstacles = spline.GetComponentsInChildren<ObstacleDifficulty>(true);
			if (obstacles == null)
			{
				return;
			}
			foreach (ObstacleDifficulty o in obstacles)
			{
				o.SetNoHitDifficulty();
			}
		}

		/// <summary>
		/// Resets the spline count and reapplies the saved level to the cached obstacles.
		/// </summary>
		public void ResetDifficulty()
		{
			splinesPassed = 0;
			SetDifficultyLevel(saveController.gameSave.difficultyLevel);
		}

		/// <summary>
		/// In adjustDifficulty mode this only counts splines. Otherwise program category 1 makes
		/// the new spline no-hit, and any other category applies the program's fixed difficulty to
		/// the parent of the SplineChange object.
		/// </summary>
		public void SplineChanged(SplineChange splineChange)
		{
			if (adjustDifficulty)
			{
				splinesPassed++;
				return;
			}

			if (ProgramMethods.GetCategory(MibevikData.Instance.program) == 1)
			{
				NoHitForSpline(splineChange.transform.parent.gameObject);
				return;
			}

			DifficultyForSpline(splineChange.transform.parent.gameObject, ProgramMethods.GetDifficulty(MibevikData.Instance.program));
		}

		private IEnumerator SetDifficultyDelay(float delay)
		{
			// Scaled time, so the delay does not elapse while the time scale is 0.
			yield return new WaitForSeconds(delay);
			SetDifficultyLevel(saveController.gameSave.difficultyLevel);
		}

		private float GetCustomDifficultyValue(int splinesPassed)
		{
			if (splinesPassed < 0)
			{
				splinesPassed = 0;
			}
			// The value starts at 0 and approaches 1; e.g. 1 spline gives 0.12 and 5 give about
			// 0.47.
			return 1.0f - Mathf.Pow(0.88f, splinesPassed);
		}
	}
}
