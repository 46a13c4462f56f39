/*
 * Runs the portal that takes the player from the main track into a minigame scene, loaded
 * additively, and back again. Start builds the playlist. With prescribed exercises it maps each
 * exercise name to a scene and keeps the matching catalogue entries. Otherwise it filters the
 * catalogue by the current difficulty and shuffles it. LoadMinigame is triggered by the player
 * touching the portal or by a delay. It starts LoadAsyncScene, which picks the next loadable
 * entry, waits for the scene, finds its MinigameManager and starts it with EndMinigame as the
 * callback. EndMinigame scores the run and unloads the scene, while UnloadMinigame aborts a
 * running game; loadedManager and loadingGame keep loads from overlapping.
 */
using PriteFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    public class MinigameLoader : MonoBehaviour
    {
        /// <summary>
        /// Full catalogue from the inspector; difficulty filtering and the exercise mapping both
        /// look entries up here by sceneName.
        /// </summary>
        public List<SelectableMinigameScriptableObject> minigames;
        /// <summary>
        /// The playlist actually played; minigameIndex walks through it and minigamePlayCount is
        /// sized to match it.
        /// </summary>
        public List<SelectableMinigameScriptableObject> filteredMinigames;
        public List<string> minigameScenes;
        [Tooltip("Non casual mode exercise info for minigames")]
        public List<ExerciseCustom> minigameExercises;
        /// <summary>
        /// Number of loads per playlist position, not per minigame; it decides when the tutorial
        /// shows and feeds AllMinigamesPlayedTimes.
        /// </summary>
        int[] minigamePlayCount;
        public GameObject particleObject;
        public GameObject directionalLight;
        public GameObject world;
        public bool showTutorial = true;

        /// <summary>
        /// Non-null while a minigame scene is loaded; LoadMinigame refuses to start another until
        /// an unload coroutine clears it after the scene is gone.
        /// </summary>
        MinigameManager loadedManager;
        /// <summary>
        /// True from the start of LoadAsyncScene until the manager is started or the load fails, so
        /// repeated triggers during a load are ignored.
        /// </summary>
        bool loadingGame = false;
        PlayerController player;
        /// <summary>
        /// Playlist position of the next entry to load; it wraps to 0 after the last entry.
        /// </summary>
        int minigameIndex = 0;

        /// <summary>
        /// Maps an exercise name to a scene path; several names can share one scene, as both
        /// rotation exercises do.
        /// </summary>
        Dictionary<string, string> exerciseMinigameScenes;

        void Awake()
        {
            // Keys are matched exactly against ExerciseCustom.name by the default string comparer,
            // so spelling and case must agree.
            exerciseMinigameScenes = new Dictionary<string, string>
            {
                {"Internal rotation" , "Assets/Scenes/Lanledex/Minigames/MinigameLever.unity"},
                {"External rotation" , "Assets/Scenes/Lanledex/Minigames/MinigameLever.unity"},
                {"Abduction" , "Assets/Scenes/Lanledex/Protos/FlySwim2DTest.unity" },
                {"Shoulder extension" , "Assets/Scenes/Calvato/Minigames/Boxing.unity"},
                {"Lever", "Assets/Scenes/Lanledex/Minigames/MinigameLever.unity" },
                {"Boxing", "Assets/Scenes/Calvato/Minigames/Boxing.unity" },
                {"Ice truck", "Assets/Scenes/Lanledex/Minigames/IceTruck.unity" },
                {"Fly", "Assets/Scenes/Calvato/Minigames/Fly.unity" },
                {"Rope Climb", "Assets/Scenes/Lanledex/Minigames/RopeClimb.unity" }
            };

            // Replaces any inspector value; this is null when no MainTrackLight exists in the
            // loaded scenes.
            directionalLight = FindObjectOfType<MainTrackLight>()?.gameObject;
        }

        void Start()
        {
            // With prescribed exercises, only exercises that have a scene in the map are kept, and
            // minigameScenes, minigameExercises and the minigames loaded (the inspector's entry for
            // each scene) stay index-aligned one entry per kept exercise.
            if(MibevikData.Instance.exercises != null && MibevikData.Instance.exercises.Length > 0)
            {
                minigameScenes = new List<string>();
                minigameExercises = new List<ExerciseCustom>();
                filteredMinigames = new List<SelectableMinigameScriptableObject>();
                for(int i = 0; i < MibevikData.Instance.exercises.Length; i++)
                {
                    // Exercises whose names are not in the map are dropped without notice; for
                    // example, exercises "Abduction" and "Stretch" yield a single scene.
                    if(exerciseMinigameScenes.ContainsKey(MibevikData.Instance.exercises[i].name))
                    {
                        minigameScenes.Add(exerciseMinigameScenes[MibevikData.Instance.exercises[i].name]);
                        minigameExercises.Add(MibevikData.Instance.exercises[i]);
                        // Find returns the first catalogue entry whose sceneName equals the mapped
                        // path, so this list stays aligned with minigameScenes.
                        filteredMinigames.Add(minigames.Find(m => m.sceneName == exerciseMinigameScenes[MibevikData.Instance.exercises[i].name]));
                    }
                }

                if(minigameScenes.Count == 0)
                {
                    Debug.Log("No scenes for minigame exercises found. Disabling minigame portal");
                    // Deactivating the portal's own object stops its collisions, so no minigame
                    // can be started from it.
                    gameObject.SetActive(false);
                }
                else
                {
                    minigamePlayCount = new int[minigameScenes.Count];
                }
            }

            // This covers the non-prescribed case, where the counts are sized to whatever playlist
            // the inspector supplied.
            if(minigamePlayCount == null || minigamePlayCount.Length == 0)
            {
                minigamePlayCount = new int[filteredMinigames.Count];
            }

            // Only a null exercises array leads to filtering; an empty array skips both branches
            // and leaves the inspector's filteredMinigames untouched.
            if(MibevikData.Instance.exercises == null)
            {
                if(filteredMinigames != null)
                {
                    // With one entry or none, the inspector playlist is kept as is; otherwise it
                    // is rebuilt from the full catalogue, not from its current contents.
                    if(filteredMinigames.Count > 1)
                    {
                        FilterMinigamesByDifficulty();
                        RandomizeMinigameOrder();
                    }
                }
            }
        }

        void Update()
        {

        }

        /// <summary>
        /// Keeps a catalogue entry when the current cognitive difficulty lies within the entry's
        /// [cognitiveDifficulty, cognitiveDifficultyMax] range and every motor ability the entry
        /// needs is allowed. For example, an entry with the range 0.2–0.6 passes at difficulty 0.4,
        /// but it is still dropped if it needs jumping and diff.canJump is false.
        /// </summary>
        public void FilterMinigamesByDifficulty()
        {
            DifficultyData diff = MibevikData.Instance.DifficultyLevels[MibevikData.Instance.currentDifficultyLevel];

            filteredMinigames = new List<SelectableMinigameScriptableObject>();

            foreach(SelectableMinigameScriptableObject mg in minigames)
            {
                if(mg.cognitiveDifficulty <= diff.cognitiveDifficulty
                   && mg.cognitiveDifficultyMax >= diff.cognitiveDifficulty)
                {
                    //Motor difficulty from motor exercises
                    if(!mg.canRaiseHand || diff.canRaiseRightHand || diff.canRaiseLeftHand)
                    {
                        if(!mg.canExtendHand || diff.canExtendRightHand || diff.canExtendLeftHand)
                        {
                            if(!mg.canRun || diff.canRun)
                            {
                                if(!mg.canJump || diff.canJump)
                                {
                                    // Squatting and bending count as allowed only when their
                                    // difficulty value is above zero.
                                    if(!mg.canSquat || diff.squatDifficulty > 0f)
                                    {
                                        if(!mg.canBend || diff.bendDifficulty > 0f)
                                        {
                                            filteredMinigames.Add(mg);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Counts restart at zero because the positions now hold different minigames.
            minigamePlayCount = new int[filteredMinigames.Count];
            Debug.Log($"Selected {filteredMinigames.Count} minigames for difficulty {diff.cognitiveDifficulty}");
            foreach(SelectableMinigameScriptableObject mg in filteredMinigames)
            {
                Debug.Log(mg.minigameName);
            }
        }

        /// <summary>
        /// Performs a Fisher–Yates shuffle in place. n runs down from Count-1 to 1 and each
        /// position swaps with a random index from 0 to n, since the integer Random.Range excludes
        /// its upper bound. For 3 entries, position 2 draws from 0–2 and then position 1 draws from
        /// 0–1.
        /// </summary>
        public void RandomizeMinigameOrder()
        {
            int n = filteredMinigames.Count;
            while(n > 1)
            {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                SelectableMinigameScriptableObject temp = filteredMinigames[k];
                filteredMinigames[k] = filteredMinigames[n];
                filteredMinigames[n] = temp;
            }

            //Ensure that the first minigame is not Stay STill
            if(filteredMinigames.Count > 0 && filteredMinigames[0].sceneName.Contains("StayStill"))
            {
                // The StayStill entry is swapped to the end; with a single entry, this swaps it
                // with itself.
                SelectableMinigameScriptableObject temp = filteredMinigames[filteredMinigames.Count - 1];
                filteredMinigames[filteredMinigames.Count - 1] = filteredMinigames[0];
                filteredMinigames[0] = temp;
            }
        }

        public IEnumerator LoadMinigameDelayed(float delay)
        {
            // The wait uses real time, so it still elapses while Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(delay);
            LoadMinigame();
        }

        /// <summary>
        /// The checks run in order: a loaded game, an empty playlist, then a load in progress. Only
        /// when all pass are the main scene paused and the load coroutine started.
        /// </summary>
        public void LoadMinigame()
        {
            if(loadedManager != null)
            {
                Debug.Log("Error: Cant load minigame, one already exists");
                return;
            }


            if(filteredMinigames.Count == 0)
            {
                Debug.LogError("No minigames specified. Add them to the MinigameLoader object.");
                return;
            }
            if(loadingGame) // If the minigame is already loaded or in progress of load just return
            {
                return;
            }
            // At low cognitive difficulty the tutorial is always shown; LoadAsyncScene repeats
            // this rule when it sets the flag per entry.
            if(MibevikData.Difficulty.cognitiveDifficulty <= 0.3f)
            {
                showTutorial = true;
            }
            if(player == null)
            {
                // This cached player is the one EndMinigame later credits with the score.
                player = FindObjectOfType<PlayerController>();
            }

            if(SceneController.instance != null)
            {
                SceneController.instance.paused = true;
            }

            StartCoroutine(LoadAsyncScene());
        }

        /// <summary>
        /// This is the callback handed to the loaded manager's StartMinigame. Fog is switched back
        /// on before the null check, so it is restored even when nothing is loaded.
        /// </summary>
        public void EndMinigame(int points)
        {
            RenderSettings.fog = true;
            if(loadedManager == null)
            {
                Debug.Log("Error: No minigame manager to unload");
                return;
            }
            if(UIController.instance && UIController.instance.uiMinigameScoreText)
            {
                UIController.instance.uiMinigameScoreText.text = points.ToString();
            }
            player.MinigameAddScore(points);

            // This undoes the light being hidden at the end of LoadAsyncScene.
            directionalLight.SetActive(true);

            StartCoroutine(UnloadAsyncScene());
        }

        /// <summary>
        /// Stops the minigame mid playthrough
        /// </summary>
        public void UnloadMinigame()
        {
            // This also stops any load or unload coroutine running on this component. No score is
            // awarded, because EndMinigame is bypassed.
            StopAllCoroutines();
            if(loadedManager)
            {
                loadedManager.MinigameUnload();
                directionalLight.SetActive(true);
                StartCoroutine(UnloadAsyncSceneReset());
            }
        }

        /// <summary>
        /// Returns true when every playlist position has been loaded at least the given number of
        /// times, and also when times is 0 or less or no counts exist. For example, counts {2,1}
        /// with times 2 give false.
        /// </summary>
        public bool AllMinigamesPlayedTimes(int times)
        {
            if(times <= 0)
            {
                return true;
            }

            if(minigamePlayCount == null || minigamePlayCount.Length == 0)
            {
                return true;
            }

            bool result = true;
            for(int i = 0; i < minigamePlayCount.Length; i++)
            {
                if(minigamePlayCount[i] < times)
                {
                    result = false;
                }
            }

            return result;
        }

        public void ShowUserLostScreen( bool visible )
        {
        }

        public bool IsPortalActive()
        {
            if(particleObject)
            {
                // When the portal has particles, their visibility stands for the portal being
                // active; otherwise the collider's state is used.
                return particleObject.activeSelf;
            }
            else
            {
                return GetComponent<Collider>().enabled;
            }
        }

        public void ResetPortal()
        {
            if(particleObject)
            {
                particleObject.SetActive(true);
            }
            GetComponent<Collider>().enabled = true;
        }

        public void HideParticles()
        {
            if(particleObject)
            {
                particleObject.SetActive(false);
            }
        }

        public void ShowParticles()
        {
            if(particleObject)
            {
                particleObject.SetActive(true);
            }
        }

        public string GetNextMinigame()
        {
            // This reports the entry at minigameIndex without the quiz, missing-scene or StayStill
            // skips, so LoadAsyncScene may load a different scene.
            return filteredMinigames[minigameIndex].sceneName;
        }

        IEnumerator LoadAsyncScene()
        {
            // This local shadows the player field, so the field is only set by LoadMinigame.
            PlayerController player = FindObjectOfType<PlayerController>();
            loadingGame = true;
            player?.MinigameLoad();

            // One real-time second passes between the player's MinigameLoad and the start of the
            // scene load.
            yield return new WaitForSecondsRealtime(1f);

            if(LocalizationManager.instance != null)
            {
                // Quiz scenes are skipped when the language ID is anything but 1. The skip is one
                // step only; the next entry is not checked again for being a quiz.
                if(LocalizationManager.instance.currentLanguageID != 1 && filteredMinigames[minigameIndex].sceneName.Contains("Quiz"))
                {
                    Debug.Log("Skipping Quiz");
                    minigameIndex = (minigameIndex + 1) % filteredMinigames.Count;
                }
            }

            // GetBuildIndexByScenePath gives -1 for scenes missing from the build settings. The
            // loop advances with wraparound until a scene is found or it returns to its start. For
            // example, with 3 entries starting at 1 and scenes 1 and 2 missing, it checks 2 and
            // then 0.
            int minigameSceneIndex = SceneUtility.GetBuildIndexByScenePath(filteredMinigames[minigameIndex].sceneName);
            int started = minigameIndex;
            while(minigameSceneIndex == -1)
            {
                Debug.Log("No minigame scene in build: " + filteredMinigames[minigameIndex].sceneName);
                minigameIndex++;

                if(minigameIndex >= filteredMinigames.Count)
                {
                    minigameIndex = 0;
                }
                //All of the minigames are missing
                if(minigameIndex == started)
                {
                    Debug.LogError("Cannot find loadable minigame scene");
                    break;
                }
                minigameSceneIndex = SceneUtility.GetBuildIndexByScenePath(filteredMinigames[minigameIndex].sceneName);
            }

            // A player that cannot stand skips a StayStill scene by one position.
            if(player && !player.canStand && filteredMinigames[minigameIndex].sceneName.Contains("StayStill"))
            {
                Debug.Log("Skipping Stand Still");
                minigameIndex = (minigameIndex + 1) % filteredMinigames.Count;
            }

            // Additive mode keeps the main track scene loaded underneath the minigame.
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(filteredMinigames[minigameIndex].sceneName, LoadSceneMode.Additive);
            // Saved because minigameIndex moves on (and a new round reorders the list) below, while
            // the rest of this coroutine refers to the scene just loaded.
            int currentMinigameIndex = minigameIndex;
            SelectableMinigameScriptableObject currentMinigame = filteredMinigames[minigameIndex];

			if(minigamePlayCount != null)
			{
				if(MibevikData.Difficulty.cognitiveDifficulty <= 0.3f)
				{
					showTutorial = true;
				}
				else
				{
					// Outside low difficulty, the tutorial shows only the first time this playlist
					// position is played.
					showTutorial = minigamePlayCount[minigameIndex] == 0;
				}
				minigamePlayCount[minigameIndex]++;
			}
            minigameIndex++;
            
            if(minigameIndex >= filteredMinigames.Count)
            {
                minigameIndex = 0;
                // Reshuffling happens only in non-prescribed mode, because a prescribed playlist
                // must stay index-aligned with minigameExercises.
                if(MibevikData.Instance.exercises == null || MibevikData.Instance.exercises.Length == 0)
                {
                    RandomizeMinigameOrder();
                }
            }

            //Wait until the asynchronous scene fully loads
            if(asyncLoad != null)
            {
                while(!asyncLoad.isDone)
                {
                    yield return null;
                }
            }
            else
            {
                Debug.Log("No AsyncOperation for minigame load. Scene: " + currentMinigame.minigameName);
            }

            // This takes the first MinigameManager found across all loaded scenes, which is
            // expected to come from the scene just loaded.
            loadedManager = FindObjectOfType<MinigameManager>();
            if(loadedManager == null)
            {
                Debug.LogError("Failed to load Minigame Manager for " + currentMinigame.minigameName);
                // On failure the scene is unloaded, the player is returned to the track, the load
                // flag is cleared and the particles are hidden, leaving loadedManager null.
                SceneManager.UnloadSceneAsync(currentMinigame.sceneName);
                player.MinigameUnload();
                player.MinigameEnd();
                loadingGame = false;
                if(particleObject)
                {
                    particleObject.SetActive(false);
                }
                yield break;
            }

            if(minigameExercises != null && minigameExercises.Count > 0)
            {
                // currentMinigameIndex indexes minigameExercises too: in prescribed mode the two
                // lists share indexes.
                loadedManager.StartMinigame(EndMinigame, minigameExercises[currentMinigameIndex]);
            }
            else
            {
                loadedManager.StartMinigame(EndMinigame);
            }

            // Clearing the flag only after StartMinigame means any trigger before the game is
            // running is still ignored.
            loadingGame = false;
            player?.MinigameStart();

            if(GameEventManager.instance != null)
            {
                GameEventManager.instance.AddEvent(MibevikEvent.MinigameStart, currentMinigame.minigameName);
            }

            if(particleObject)
            {
                particleObject.SetActive(false);
            }

            // The main track's light and world objects are hidden while the minigame runs;
            // EndMinigame and UnloadAsyncScene restore them.
            directionalLight.SetActive(false);
            if(world)
            {
                world.SetActive(false);
            }
        }

        IEnumerator UnloadAsyncSceneReset()
        {
            // This unloads whichever scene contains the manager; loadedManager stays set until the
            // unload completes, so LoadMinigame remains blocked until then.
            AsyncOperation asyncLoad = SceneManager.UnloadSceneAsync(loadedManager.gameObject.scene);

            while(!asyncLoad.isDone)
            {
                yield return null;
            }

            loadedManager = null;
        }


        IEnumerator UnloadAsyncScene()
        {
            // The world and the player are re-enabled before the unload starts, so they are
            // present when the minigame scene disappears.
            if(world)
            {
                world.SetActive(true);
            }
            player.gameObject.SetActive(true);
            FindObjectOfType<PlayerController>()?.MinigameUnload();
            AsyncOperation asyncLoad = SceneManager.UnloadSceneAsync(loadedManager.gameObject.scene);

            if(asyncLoad != null)
            {
                while(!asyncLoad.isDone)
                {
                    yield return null;
                }
            }
            else
            {
                Debug.Log("No AsyncOperation for minigame unload. Scene: " + loadedManager.gameObject.scene.path);
            }

            loadedManager = null;
            // Once the scene is gone, assets that are no longer referenced are released and a
            // garbage collection is forced.
            Resources.UnloadUnusedAssets();
            GC.Collect();
            // Unlike the real-time waits in loading, this wait uses scaled time before the player
            // is told the minigame has ended.
            yield return new WaitForSeconds(2f);
            FindObjectOfType<PlayerController>()?.MinigameEnd();
        }

        void OnCollisionEnter(Collision collision)
        {
            if(collision.gameObject.CompareTag("Player"))
            {
                LoadMinigame();
                // Disabling the collider makes the portal fire once; ResetPortal re-enables it.
                GetComponent<Collider>().enabled = false;
            }
        }
    }
}
