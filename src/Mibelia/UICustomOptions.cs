/*
 * Runs the exercise-program menu. At start it may launch a stored autorun program straight away.
 * Otherwise it loads every saved program from PlayerPrefs into savedExercises and adds two example
 * programs if they are missing. It then picks a working program, shows it in the UI rows and keeps
 * currentUnselected as the catalogue minus that program. Edits, saves, picks, deletes and autorun
 * marking all act on currentExercises and currentProgramName. The training side travels inside a
 * program as a "SelectedSide" entry whose repetitions are -1 for left and 1 for right.
 * LoadGameScene records the latest program name and fades into the game scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Mibelia{
    /// <summary>
    /// Menu controller for building, saving, picking and deleting exercise programs and for
    /// launching the game scene. Program state lives in currentExercises and currentProgramName;
    /// MibevikData.Instance carries the chosen program into the game scene.
    /// </summary>
    public class UICustomOptions : MonoBehaviour {
        /// <summary>
        /// When false, programs are neither read from nor written to PlayerPrefs, SaveExercises
        /// only returns to the main menu, and SelectSide does nothing.
        /// </summary>
        [Tooltip("Should exercises be saved to MibevikData and prefs")]
        public bool saveExercises = true;

        public string sceneToLoad;
        public GameObject playerLogin;
        public GameObject mainMenu;
        public GameObject options;
        public GameObject painScale;
        public Image fadeImage;
        /// <summary>
        /// The one panel currently shown; OpenMainMenu and OpenOptions hide it before showing
        /// another, so it must reference a panel before either is called.
        /// </summary>
        public GameObject currentOpen;
        public GameObject restartPopup;

        public TextMeshProUGUI cloudButtonText;
        public TextMeshProUGUI restartPromptText;

        public Button sideLeft;
        public Button sideRight;

        public GameObject exerciseList;
        public UIExerciseElement[] exerciseElements;

        public TextMeshProUGUI programNameText;
        public TMP_InputField programNameInput;

        public TextMeshProUGUI currentProgramText;
        public TextMeshProUGUI autorunText;
        private string currentProgramName = "Default";

        public GameObject programSelectionPopup;
        public TMP_Dropdown programSelectionDropdown;
        public TextMeshProUGUI currentProgramSelectionText;

        public TMP_Dropdown addExerDropdown;
        public GameObject addExercisePopup;
        public TMP_InputField minAdd;
        public TMP_InputField maxAdd;
        public TMP_InputField repsAdd;
        public TextMeshProUGUI toAddText;   // x-y
        public TextMeshProUGUI repsAddText;

        /// <summary>
        /// The program the rows are built from in Start. It can be the same array object as
        /// MibevikData.Instance.exercises or as an entry in savedExercises.
        /// </summary>
        public ExerciseCustom[] exercisesGame;
        /// <summary>
        /// Catalogue of every addable exercise. Programs are matched against it by name only.
        /// </summary>
        public List<ExerciseCustom> exercisesAll;

        /// <summary>
        /// The program being edited. Row callbacks, SelectSide, AddExercise and saving all work on
        /// this list.
        /// </summary>
        public List<ExerciseCustom> currentExercises;
        /// <summary>
        /// Catalogue entries whose names are not in currentExercises. Its order is the order of the
        /// add-exercise dropdown options, so dropdown indices index this list.
        /// </summary>
        public List<ExerciseCustom> currentUnselected;

        public GameObject customizePopup;
        public TextMeshProUGUI customizeSegmentsText;

        /// <summary>
        /// Every saved program keyed by its name. It is stored as Base64 of UTF-8 JSON under
        /// exerciseKey.
        /// </summary>
        public Dictionary<string, ExerciseCustom[]> savedExercises;

        private readonly string exerciseKey = "RehabooSavedExercises";
        private readonly string autorunProgramKey = "RehabooAutorunProgram";
        private readonly string latestProgramKey = "RehabooLatestProgram";

        /// <summary>
        /// Names that get a "MINIGAME: " prefix in the add-exercise dropdown.
        /// </summary>
        List<string> minigameNames;

        private void Start() {
            // Load and start autorun program if it exists
            if (JSONHandler.instance.currentConfig.ProSettings.loadProgramAtStartup) {
                // The autorun entry is plain JSON of a KeyValuePair, written by AutorunProgram,
                // without the Base64 step that saved programs use.
                string autorunProgramString = PlayerPrefs.GetString(autorunProgramKey, "");
                if (autorunProgramString != "") {
                    KeyValuePair<string, ExerciseCustom[]> autorunProgramKvp = 
                        (new Newtonsoft.Json.JsonSerializer()).Deserialize<KeyValuePair<string, ExerciseCustom[]>>(
                        new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(autorunProgramString)));

                    // currentProgramName is set before LoadGameScene because that method stores it
                    // as the latest program. programString comes from currentProgramText, which is
                    // filled just above.
                    MibevikData.Instance.exercises = autorunProgramKvp.Value;
                    MibevikData.Instance.programString = GetProgramText(autorunProgramKvp.Key, autorunProgramKvp.Value);
                    currentProgramText.text = MibevikData.Instance.programString;
                    currentProgramName = autorunProgramKvp.Key;
                    // This path returns before the minigame names, saved programs, rows and
                    // dropdowns are set up, because the scene is being left.
                    LoadGameScene();
                    return;
                } else {
                    Debug.LogError("No autorun program found in prefs");
                }
            }

            // else
            autorunText.enabled = false;

            minigameNames = new List<string>();
            minigameNames.Add("Memory game");
            minigameNames.Add("Music moment");
            minigameNames.Add("Quiz");
            minigameNames.Add("Mushroom pick");
            minigameNames.Add("Sauna");
            minigameNames.Add("Stand still");
            minigameNames.Add("Boxing");
            minigameNames.Add("Fly");
            minigameNames.Add("Lever");
            minigameNames.Add("Ice truck");
            minigameNames.Add("Abduction");
            minigameNames.Add("Internal rotation");
            minigameNames.Add("External rotation");
            minigameNames.Add("Rope Climb");

            // Must run before the example checks below, because it creates savedExercises. It also
            // sets currentProgramName from the latest-program key, and the branches further down
            // choose a program based on that name.
            LoadExercisesFromPrefs();

            // These examples exist only in memory until something calls SaveExercisesToPrefs.
            // Because the check runs on every start, an example that was deleted is added again
            // the next time this menu starts.
            if (!savedExercises.ContainsKey("Example1"))
            {
                ExerciseCustom[] temp = {
                                    new ExerciseCustom("Run and Walk", "E_WALK_RUN", 0),
                                    new ExerciseCustom("Jump", "E_JUMP", 15),
                                    new ExerciseCustom("Climb", "E_CLIMB", 3)
                                };
                savedExercises["Example1"] = temp;
            }

            if (!savedExercises.ContainsKey("Example2"))
            {
                ExerciseCustom[] temp = {
                                    new ExerciseCustom("Bend", "E_BEND", 18),
                                    new ExerciseCustom("Squat", "E_SQUAT", 18),
                                    new ExerciseCustom("Climb", "E_CLIMB", 3)
                                };
                savedExercises["Example2"] = temp;
            }

            // No includeInactive argument is passed, so only rows on active objects are collected.
            exerciseElements = exerciseList.GetComponentsInChildren<UIExerciseElement>();

            for (int i = 0; i < exerciseElements.Length; ++i) {
                // Rows report edits and removals by exercise name. That name is how UpdateExercise
                // and RemoveExerciseFromList find the entry in currentExercises.
                exerciseElements[i].SetUpdateAction(UpdateExercise);
                exerciseElements[i].SetRemoveAction(RemoveExerciseFromList);
            }

            // Read again, independent of loadProgramAtStartup. Whether it is empty later decides
            // if the autorun label is shown.
            string autorunProgramKvpString = PlayerPrefs.GetString(autorunProgramKey, "");

            // Only set up a program when none is carried in MibevikData, for example on first
            // launch; returning from the game keeps the program that was played.
            if (MibevikData.Instance.exercises == null) {
                if (autorunProgramKvpString != "") {
                    KeyValuePair<string, ExerciseCustom[]> autorunProgramKvp = 
                        (new Newtonsoft.Json.JsonSerializer()).Deserialize<KeyValuePair<string, ExerciseCustom[]>>(
                        new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(autorunProgramKvpString)));

                    MibevikData.Instance.exercises = autorunProgramKvp.Value;
                    MibevikData.Instance.programString = GetProgramText(autorunProgramKvp.Key, autorunProgramKvp.Value);
                    currentProgramText.text = MibevikData.Instance.programString;
                    autorunText.enabled = true;

                    exercisesGame = MibevikData.Instance.exercises;
                    programNameInput.text = autorunProgramKvp.Key;
                    currentProgramName = autorunProgramKvp.Key;
                } else if (currentProgramName == null || currentProgramName.Length == 0 || currentProgramName.Equals("Default")) {
                    exercisesGame = new ExerciseCustom[]
                    {
                        new ExerciseCustom("Run and Walk", "E_WALK_RUN", 0),
                    };
                    MibevikData.Instance.exercises = exercisesGame;
                    programNameInput.text = "Default";

                    // Makes the right side the default choice for this new program.
                    SelectSide(false);
                } else if (savedExercises.ContainsKey(currentProgramName)) {
                    exercisesGame = savedExercises[currentProgramName];
                    MibevikData.Instance.exercises = exercisesGame;
                    programNameInput.text = currentProgramName;
                } else {
                    // Neither a stored program nor a default applies, so exercisesGame may stay
                    // null and the rows are left unset by the null branch below.
                    Debug.LogError("Could not find latest program: " + currentProgramName);
                }
            } else {
                // Coming back from the game, the program that was played stays on screen.
                exercisesGame = MibevikData.Instance.exercises;
            }

            // Catalogue entries built with different constructor overloads. Their names must match
            // the names used in programs, because currentUnselected and the minigame prefix
            // compare by name.
            exercisesAll = new List<ExerciseCustom>(){
                new ExerciseCustom("Bend", "E_BEND", 6),
                new ExerciseCustom("Climb", "E_CLIMB", 3),
                new ExerciseCustom("Squat", "E_SQUAT", 6),
                new ExerciseCustom("Run and Walk", "E_WALK_RUN", 0),
                new ExerciseCustom("Jump", "E_JUMP", 5),
                new ExerciseCustom("Abduction", 45, 170, 45, 170, 10),
                new ExerciseCustom("Flexion", 50, 170, 50, 170, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 0, 70, 10),
                new ExerciseCustom("External rotation", 0, 80, 0, 70, 10),
                new ExerciseCustom("Boxing", "E_BOXING", 0),
                new ExerciseCustom("Ice truck", "E_ICETRUCK", 0),
                new ExerciseCustom("Rope Climb", 10)
            };

            Cursor.visible = true;

            // Rows are filled in order, skipping the side marker, so they stay packed together.
            // Example with 3 rows and a program [Bend, SelectedSide, Squat]: row 0 shows Bend, row
            // 1 shows Squat and row 2 is hidden. Exercises beyond the row count stay in the
            // program but get no row.
            if (exercisesGame != null) {
                int exerciseCount = 0;

                for (int i = 0; i < exercisesGame.Length; ++i) {
                    if (exercisesGame[i].name == "SelectedSide") continue;

                    if (exerciseCount < exerciseElements.Length) {
                        exerciseElements[exerciseCount].gameObject.SetActive(true);
                        exerciseElements[exerciseCount].SetExercise(
                            exercisesGame[i].name,
                            exercisesGame[i].lowLimit, exercisesGame[i].highLimit,
                            exercisesGame[i].levelLow, exercisesGame[i].levelHigh,
                            exercisesGame[i].repetitions
                        );
                        ++exerciseCount;
                    }
                }

                for (int i = exerciseCount; i < exerciseElements.Length; ++i) {
                    exerciseElements[i].gameObject.SetActive(false);
                }
                // ToList copies references. Row edits through UpdateExercise therefore also change
                // the same objects held in exercisesGame, which can be MibevikData's array or a
                // savedExercises entry.
                currentExercises = exercisesGame.ToList();
                // Example: a program holding Jump and Climb leaves 10 of the 12 catalogue entries
                // addable.
                currentUnselected = exercisesAll.Where(p => currentExercises.All(p2 => p2.name != p.name)).ToList();

                // Only the first marker counts. Any repetitions value other than -1 is read as the
                // right side.
                if (MibevikData.Instance.managePickupSide) {
                    for (int i = 0; i < exercisesGame.Length; ++i) {
                        if (exercisesGame[i].name != null && exercisesGame[i].name.Equals("SelectedSide")) {
                            if (exercisesGame[i].repetitions == -1) {
                                sideLeft.image.color = Color.white;
                                sideRight.image.color = Color.gray;
                                MibevikData.Instance.trainLeftSide = true;
                                // Also rewrites the marker in currentExercises with -1 or 1, which
                                // normalises any other stored value.
                                SelectSide(true);
                            } else {
                                sideLeft.image.color = Color.gray;
                                sideRight.image.color = Color.white;
                                MibevikData.Instance.trainLeftSide = false;
                                SelectSide(false);
                            }
                            break;
                        }
                    }
                }
            } else {
                SelectSide(false);
            }

            Cursor.visible = true;

            UpdateSelectableProgramsDropdown();
            // The autorun label is shown whenever an autorun program is stored, even if a
            // different program is currently loaded.
            if (autorunProgramKvpString == "") {
                UpdateCurrentProgramText();
            } else {
                UpdateCurrentProgramText(true);
            }

            // The button and prompt name the mode that a restart would switch to.
            if (PoseNetPoseDecoder.InCloudMode()) {
                cloudButtonText.text = "SWITCH TO LOCAL MODE";
                restartPromptText.text = "Do you want to restart the game in LOCAL mode?";
            } else {
               cloudButtonText.text = "SWITCH TO ONLINE MODE";
               restartPromptText.text = "Do you want to restart the game in ONLINE mode?";
            }

            // Show log in if no user has logged in
            if (playerLogin != null) {
                // The main menu is shown in both cases; the login panel is laid over it only when
                // no player id is set.
                if (MibevikData.playerId == null || MibevikData.playerId.Length == 0) {
                    playerLogin.SetActive(true);
                    mainMenu.SetActive(true);
                } else {
                    playerLogin.SetActive(false);
                    mainMenu.SetActive(true);
                }
            }
            AudioController.instance?.ChangeMusicTo(Music.None);
        }

        /// <summary>
        /// Fills savedExercises and, from the latest-program key, sets currentProgramName and the
        /// side buttons. When saving is off, the latest program is not read and the name stays
        /// "Default".
        /// </summary>
        private void LoadExercisesFromPrefs() {
            if (!saveExercises) {
                savedExercises = new Dictionary<string, ExerciseCustom[]>();
                return;
            }

            // Convert.FromBase64String throws on a stored value that is not valid Base64, and that
            // exception ends Start at this point.
            string encodedString = PlayerPrefs.GetString(exerciseKey, "");
            if (encodedString == null || encodedString.Equals("")) {
                savedExercises = new Dictionary<string, ExerciseCustom[]>();
            } else {
                // Decode
                byte[] data = System.Convert.FromBase64String(encodedString);
                var decodedString = Encoding.UTF8.GetString(data);

                // Deserialize
                savedExercises = 
                    (new Newtonsoft.Json.JsonSerializer()).Deserialize<
                        Dictionary<string, ExerciseCustom[]>>(
                    new Newtonsoft.Json.JsonTextReader(
                        new System.IO.StringReader(decodedString)));
            }

            // Get latest program
            var latestProgramName = PlayerPrefs.GetString(latestProgramKey, "");
            // With no latest program, the side buttons and managePickupSide keep whatever values
            // they had.
            if (latestProgramName == null || latestProgramName.Length == 0) {
                return;
            } else {
                // The name is taken even if no saved program has it; Start then logs an error when
                // it cannot find the program.
                currentProgramName = latestProgramName;
                if (savedExercises.ContainsKey(currentProgramName)) {
                    for (int i = 0; i < savedExercises[currentProgramName].Length; ++i) {	
                        if (savedExercises[currentProgramName][i].name != null && savedExercises[currentProgramName][i].name.Equals("SelectedSide")) {
                            if (savedExercises[currentProgramName][i].repetitions == -1) {
                                sideLeft.image.color = Color.white;
                                sideRight.image.color = Color.gray;
                                MibevikData.Instance.trainLeftSide = true;
                            } else {
                                sideLeft.image.color = Color.gray;
                                sideRight.image.color = Color.white;
                                MibevikData.Instance.trainLeftSide = false;
                            }
                            // Set only when the latest program carries a side marker, and only the
                            // first marker is read.
                            MibevikData.Instance.managePickupSide = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole dictionary again, so deletions are stored too. PlayerPrefs.Save is not
        /// called here; LoadGameScene calls it later.
        /// </summary>
        private void SaveExercisesToPrefs() {
            if (!saveExercises) return;
            // Serialize
            var serializedString = Newtonsoft.Json.JsonConvert.SerializeObject(savedExercises);
            
            // Encode
            var encodedString = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedString));

            PlayerPrefs.SetString(exerciseKey, encodedString);
        }

        /// <summary>
        /// Marks the training side in the UI and in MibevikData and stores it in the program as the
        /// SelectedSide marker. With saving off it returns before doing anything, so the button
        /// colours do not change either.
        /// </summary>
        public void SelectSide(bool left){
            if (!saveExercises) return;
            int val = 0;
            if(left){
                sideLeft.image.color = Color.white;
                sideRight.image.color = Color.gray;
                MibevikData.Instance.trainLeftSide = true;
                val = -1;
            } else {
                sideLeft.image.color = Color.gray;
                sideRight.image.color = Color.white;
                MibevikData.Instance.trainLeftSide = false;
                val = 1;
            }
            // Updates every marker that is present, or otherwise appends a single new one at the
            // end. GetProgramText reads these values as -1 for left and 1 for right.
            if (currentExercises.Any(ex => ex.name == "SelectedSide")) {
                for (int i = 0; i < currentExercises.Count; ++i) {
                    if (currentExercises[i].name == "SelectedSide") {
                        currentExercises[i].repetitions = val;
                    }
                }
            } else {
                currentExercises.Add(new ExerciseCustom("SelectedSide", "E_SELECTED_SIDE", val));
            }
            MibevikData.Instance.managePickupSide = true;
        }

        /* Load the game scene */
        public void LoadGameScene() {
            // Resets the per-run data in MibevikData before the new run starts.
            MibevikData.Instance.ClearResults();

            MibevikData.Instance.painBefore = -1;
            MibevikData.Instance.painAfter = -1;
            // Taken from the on-screen text, so currentProgramText must already describe the
            // program being launched.
            MibevikData.Instance.programString = currentProgramText.text;

            var currentPoseNetPoseDecoder = FindObjectOfType<PoseNetPoseDecoder>();
            // The pose client is launched only once; a client that is already running is left
            // alone.
            if (currentPoseNetPoseDecoder != null && !currentPoseNetPoseDecoder.clientLaunched) {
                currentPoseNetPoseDecoder.LaunchPoseNet(-1);
            }

            MibevikData.Instance.askPainBefore = JSONHandler.instance.currentConfig.ProSettings.askPainBefore;
            MibevikData.Instance.askPainAfter = JSONHandler.instance.currentConfig.ProSettings.askPainAfter;

            // Read by LoadExercisesFromPrefs the next time this menu starts. Save also writes any
            // program changes made earlier with SetString.
            PlayerPrefs.SetString(latestProgramKey, currentProgramName);
            PlayerPrefs.Save();

            // This overrides the configured value, so the pain-scale branch below is taken on
            // every call.
            MibevikData.Instance.askPainBefore = true;

            if (MibevikData.Instance.askPainBefore) {
                if (painScale == null) {
                    LoadGameFadeAnimation();
                } else {
                    // The fade starts only after a value is picked on the pain scale. If that
                    // object has no UIMousePainScale, the scale is shown but no action is attached
                    // to it.
                    painScale.GetComponent<UIMousePainScale>()?.SetSelectAction(LoadGameFadeAnimation);
                    painScale.SetActive(true);
                }
            } else {
                LoadGameFadeAnimation();
            }
        }

        /// <summary>
        /// The overlay starts fully transparent. Hiding the cursor here undoes the Cursor.visible
        /// calls made in Start.
        /// </summary>
        public void LoadGameFadeAnimation() {
            fadeImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            fadeImage.gameObject.SetActive(true);
            StartCoroutine(LoadGameFade());

            Cursor.visible = false;
        }

        private IEnumerator LoadGameFade() {
            float alpha = 0;
            
            while (alpha < 1.0f) {
                // Alpha climbs by four per second, so the fade lasts about 0.25 s at any frame
                // rate. At 60 fps each step adds about 0.067, which takes roughly 15 frames.
                alpha += Time.deltaTime * 4;
                fadeImage.color = new Color(1.0f, 1.0f, 1.0f, alpha);
                yield return null;
            }
            // The scene loads only once the loop has reached full opacity.
            SceneManager.LoadScene(sceneToLoad);
        }

        public void OpenMainMenu() {
            currentOpen.SetActive(false);
            mainMenu.SetActive(true);
            currentOpen = mainMenu;
        }
        public void OpenOptions() {
            currentOpen.SetActive(false);
            options.SetActive(true);
            currentOpen = options;
        }


        /// <summary>
        /// Stores currentExercises under the typed name, mirrors it into MibevikData, writes it to
        /// prefs and refreshes the dropdown and summary text.
        /// </summary>
        public void SaveExercises() {
            if (!saveExercises) { OpenMainMenu(); return; }
            // With nothing to save, the method returns and the menu stays open.
            if (currentExercises == null || currentExercises.Count == 0) {
                return;
            }

            currentProgramName = programNameInput.text;
             if (currentProgramName == "") {
                 currentProgramName = "Default";
             }

            int number = -1;
            // "Default" is never stored as typed. It becomes the first free name from Default0001
            // to Default0999. Example: if Default0001 exists, the program is saved as Default0002.
            // If all 999 names are taken, number stays -1 and the entry named "Default" is
            // overwritten.
            if (currentProgramName == "Default") {
                // Change to unique format
                for (int i = 1; i < 1000; ++i) {
                    if (!savedExercises.ContainsKey("Default" + i.ToString("D4"))) {
                        number = i;
                        break;
                    }
                }
            }
            if (number > -1) {
                // "D4" pads to four digits: 7 becomes "0007".
                currentProgramName = "Default" + number.ToString("D4");
            }
            MibevikData.Instance.exercises = currentExercises.ToArray();
            MibevikData.Instance.exercisesKvp = new KeyValuePair<string, ExerciseCustom[]>(currentProgramName, MibevikData.Instance.exercises);

            // A second ToArray, so MibevikData and the dictionary hold separate arrays that share
            // the same exercise objects.
            savedExercises[currentProgramName] = currentExercises.ToArray();

            SaveExercisesToPrefs();

            UpdateSelectableProgramsDropdown();

            UpdateCurrentProgramText();

            OpenMainMenu();
        }

        /// <summary>
        /// Removes the first entry with that name. It goes back to the end of currentUnselected, so
        /// it is listed last in the next add popup. An unknown name changes nothing.
        /// </summary>
        public void RemoveExerciseFromList(string name) {
            int toRemove = -1;

            for (int i = 0; i < currentExercises.Count; ++i) {
                if (currentExercises[i].name.Equals(name)) {
                    toRemove = i;
                    break;
                }
            }

            if (toRemove >= 0) {            
                currentUnselected.Add(currentExercises[toRemove]);
                currentExercises.RemoveAt(toRemove);
            }
        }

        /// <summary>
        /// Only the level range and repetitions change; lowLimit and highLimit stay as they were.
        /// Only the first entry with the name is updated, and an unknown name is ignored.
        /// </summary>
        public void UpdateExercise(string name, int low, int high, int reps) {
            for (int i = 0; i < currentExercises.Count; ++i) {
                if (currentExercises[i].name.Equals(name)) {
                    currentExercises[i].levelLow = low;
                    currentExercises[i].levelHigh = high;
                    currentExercises[i].repetitions = reps;
                    return;
                }
            }
        }

        /// <summary>
        /// Options are rebuilt in currentUnselected order, so a dropdown index maps straight to a
        /// list index. AddExercise and OnAddableExerciseChange rely on this.
        /// </summary>
        public void AddExercisePopup() {
            addExerDropdown.ClearOptions();
            List<string> adding = new List<string>();
            for (int i = 0; i < currentUnselected.Count; ++i) {
                if (minigameNames.Contains(currentUnselected[i].name)) {
                    if (currentUnselected[i].localizationKey != null && currentUnselected[i].localizationKey.Length > 0) {
                        adding.Add("MINIGAME: " + LocalizationManager.instance.GetText(currentUnselected[i].localizationKey));
                    } else {
                        adding.Add("MINIGAME: " + currentUnselected[i].name);
                    }
                } else {
                    if (currentUnselected[i].localizationKey != null && currentUnselected[i].localizationKey.Length > 0) {
                        adding.Add(LocalizationManager.instance.GetText(currentUnselected[i].localizationKey));
                    } else {
                        adding.Add(currentUnselected[i].name);
                    }
                }
            }
            addExerDropdown.AddOptions(adding);

            // Update values
            if (currentUnselected.Count > 0) {
                // The inputs are prefilled from the first entry's limits and repetitions, which
                // match option 0 selected below.
                minAdd.text = currentUnselected[0].lowLimit.ToString();
                maxAdd.text = currentUnselected[0].highLimit.ToString();
                repsAdd.text = currentUnselected[0].repetitions.ToString();

                // Check if should be displayed
                if(currentUnselected[0].lowLimit == 0 && currentUnselected[0].highLimit == 0){
                    minAdd.gameObject.SetActive(false);
                    maxAdd.gameObject.SetActive(false);
                    toAddText.gameObject.SetActive(false);
                } else {
                    maxAdd.gameObject.SetActive(true);
                    minAdd.gameObject.SetActive(true);
                    toAddText.gameObject.SetActive(true);
                }

                // Repetitions of 0 hide the reps field in the same way.
                if(currentUnselected[0].repetitions == 0){
                    repsAdd.gameObject.SetActive(false);
                    repsAddText.gameObject.SetActive(false);
                } else {
                    repsAdd.gameObject.SetActive(true);
                    repsAddText.gameObject.SetActive(true);
                }
            }

            addExerDropdown.value = 0;
            addExercisePopup.SetActive(true);
        }

        /// <summary>
        /// Refreshes the name field, the side buttons and the rows from currentExercises, then
        /// rebuilds currentUnselected.
        /// </summary>
        public void UpdateOptionsExercises() {
            programNameInput.text = currentProgramName;

            if (currentExercises != null) {
                for (int i = 0; i < currentExercises.Count; ++i) {
                    if(currentExercises[i].name == "SelectedSide"){
                        // This only ever turns managePickupSide on. A program with no marker
                        // leaves the previous value in place.
                        MibevikData.Instance.managePickupSide = true;
                        if (currentExercises[i].repetitions == -1) {
                            sideLeft.image.color = Color.white;
                            sideRight.image.color = Color.gray;
                            MibevikData.Instance.trainLeftSide = true;
                        } else {
                            sideLeft.image.color = Color.gray;
                            sideRight.image.color = Color.white;
                            MibevikData.Instance.trainLeftSide = false;
                        }
                    }
                    else if (i < exerciseElements.Length) {
                        exerciseElements[i].gameObject.SetActive(true);
                        if (currentExercises[i].localizationKey != null && currentExercises[i].localizationKey.Length > 0) {
                            exerciseElements[i].SetExercise(
                            LocalizationManager.instance.GetText(currentExercises[i].localizationKey),
                            currentExercises[i].lowLimit, currentExercises[i].highLimit,
                            currentExercises[i].levelLow, currentExercises[i].levelHigh,
                            currentExercises[i].repetitions
                        );
                        } else {
                            exerciseElements[i].SetExercise(
                                currentExercises[i].name,
                                currentExercises[i].lowLimit, currentExercises[i].highLimit,
                                currentExercises[i].levelLow, currentExercises[i].levelHigh,
                                currentExercises[i].repetitions
                            );
                        }
                        
                    }
                }

                // Rows from the list length onward are hidden.
                for (int i = currentExercises.Count; i < exerciseElements.Length; ++i) {
                    exerciseElements[i].gameObject.SetActive(false);
                }
                currentUnselected = exercisesAll.Where(p => currentExercises.All(p2 => p2.name != p.name)).ToList();
            }
        }

        /// <summary>
        /// Fills the first hidden row with the chosen catalogue entry and appends a copy of it to
        /// the program. If every row is active, nothing is added but the popup still closes.
        /// </summary>
        public void AddExercise() {
            if (currentUnselected == null || currentUnselected.Count == 0) {
                return;
            }

            for (int i = 0; i < exerciseElements.Length; ++i) {
                if (!exerciseElements[i].isActiveAndEnabled) {
                    exerciseElements[i].gameObject.SetActive(true);
                    // int.Parse throws on empty or non-numeric text. The min and max inputs become
                    // the level range, while the catalogue limits become the row's bounds.
                    exerciseElements[i].SetExercise(
                        currentUnselected[addExerDropdown.value].name, 
                        currentUnselected[addExerDropdown.value].lowLimit, currentUnselected[addExerDropdown.value].highLimit,
                        int.Parse(minAdd.text), int.Parse(maxAdd.text), int.Parse(repsAdd.text)
                    );
                    // A copy of the chosen object goes into the current list, so the catalogue
                    // entry keeps its own values.
                    var picked = currentUnselected[addExerDropdown.value];
                    currentExercises.Add(new ExerciseCustom(picked.name, picked.localizationKey, picked.lowLimit, picked.highLimit,
                        picked.levelLow, picked.levelHigh, picked.repetitions));
                    currentExercises[currentExercises.Count - 1].levelLow = int.Parse(minAdd.text);
                    currentExercises[currentExercises.Count - 1].levelHigh = int.Parse(maxAdd.text);
                    currentExercises[currentExercises.Count - 1].repetitions = int.Parse(repsAdd.text);
                    // Removes the catalogue object, not the copy, so the entry drops out of the
                    // addable list.
                    currentUnselected.Remove(currentUnselected[addExerDropdown.value]);
                    break;
                }
            }
            addExercisePopup.SetActive(false);
            UpdateCurrentProgramText();
        }

        /// <summary>
        /// Reads addExerDropdown.value rather than the value argument. It applies the same prefill
        /// and show/hide rules as AddExercisePopup.
        /// </summary>
        public void OnAddableExerciseChange(int value) {
            if (currentUnselected.Count > 0) {
                // Update values
                minAdd.text = currentUnselected[addExerDropdown.value].lowLimit.ToString();
                maxAdd.text = currentUnselected[addExerDropdown.value].highLimit.ToString();
                repsAdd.text = currentUnselected[addExerDropdown.value].repetitions.ToString();

                // Check if should be displayed
                if (currentUnselected[addExerDropdown.value].lowLimit == 0
                        && currentUnselected[addExerDropdown.value].highLimit == 0) {
                    minAdd.gameObject.SetActive(false);
                    maxAdd.gameObject.SetActive(false);
                    toAddText.gameObject.SetActive(false);
                } else {
                    maxAdd.gameObject.SetActive(true);
                    minAdd.gameObject.SetActive(true);
                    toAddText.gameObject.SetActive(true);
                }

                if (currentUnselected[addExerDropdown.value].repetitions == 0) {
                    repsAdd.gameObject.SetActive(false);
                    repsAddText.gameObject.SetActive(false);
                } else {
                    repsAdd.gameObject.SetActive(true);
                    repsAddText.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Writes the same summary to the main text and the selection popup. Leaving the flag at
        /// its default hides the autorun label.
        /// </summary>
        public void UpdateCurrentProgramText(bool autorun = false) {
            currentProgramText.text = GetProgramText(currentProgramName, currentExercises.ToArray());
            currentProgramSelectionText.text = currentProgramText.text;
            autorunText.enabled = autorun;
        }

        /// <summary>
        /// Only the preview text changes; the current program does not change until SelectProgram
        /// is called.
        /// </summary>
        public void OnSelectableProgramChange(int value) {
            if (programSelectionDropdown.options.Count == 0) {
                return;
            }
            
            // The option text is used as the dictionary key, so options must be exact program
            // names.
            var programName = programSelectionDropdown.options[programSelectionDropdown.value].text;

            if (savedExercises.ContainsKey(programName))
            {
                UpdateSelectableProgramsText(programName, savedExercises[programName]);
            }
        }

        /// <summary>
        /// Removes the chosen program and switches to the first remaining one. The program name in
        /// MibevikData is left unchanged.
        /// </summary>
        public void DeleteSelectedProgram() {
            if (savedExercises.ContainsKey(programSelectionDropdown.options[programSelectionDropdown.value].text)) {
                savedExercises.Remove(programSelectionDropdown.options[programSelectionDropdown.value].text);

                // When the last program is removed, the method returns early. The removal is then
                // not written to prefs, and the dropdown and current program stay as they were.
                if (savedExercises.Count == 0) {
                    return;
                }

                // The rebuilt dropdown selects currentProgramName if it is still listed, otherwise
                // option 0.
                UpdateSelectableProgramsDropdown();

                // The first option is the last key in the dictionary's enumeration order, because
                // the dropdown lists keys in reverse.
                currentExercises = savedExercises[programSelectionDropdown.options[0].text].ToList();
                currentProgramName = programSelectionDropdown.options[0].text;
                OnSelectableProgramChange(0);

                SaveExercisesToPrefs();

                UpdateCurrentProgramText();
                UpdateOptionsExercises();
            }
        }

        /// <summary>
        /// Loads the program named by the dropdown into currentExercises and MibevikData and closes
        /// the popup. A name that is not found leaves everything as it was, including the open
        /// popup.
        /// </summary>
        public void SelectProgram() {
            if (savedExercises.ContainsKey(programSelectionDropdown.options[programSelectionDropdown.value].text))
            {
                // ToList copies the references, so later row edits also change the saved arrays.
                currentExercises = 
                    savedExercises[programSelectionDropdown.options[programSelectionDropdown.value].text].ToList();
                currentProgramName = programSelectionDropdown.options[programSelectionDropdown.value].text;
                UpdateCurrentProgramText();
                UpdateOptionsExercises();

                MibevikData.Instance.exercises = currentExercises.ToArray();
                MibevikData.Instance.exercisesKvp = new KeyValuePair<string, ExerciseCustom[]>(currentProgramName, MibevikData.Instance.exercises);
                programSelectionPopup.SetActive(false);
            }
        }

        /// <summary>
        /// Stores currentExercises, including unsaved edits and the side marker, as plain JSON
        /// under the current name. Start launches it directly when loadProgramAtStartup is set, and
        /// otherwise uses it as the initial program when MibevikData has none.
        /// </summary>
        public void AutorunProgram() {
            var exKvpSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(
                new KeyValuePair<string, ExerciseCustom[]>(currentProgramName, currentExercises.ToArray()));

            autorunText.enabled = true;
            PlayerPrefs.SetString(autorunProgramKey, exKvpSerialized);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Only opens the confirmation popup; the mode changes in OnCloudRestart.
        /// </summary>
        public void OnCloudToggle() {
            restartPopup.gameObject.SetActive(true);
        }

        public void OnCloudRestart() {
            PoseNetPoseDecoder.ToggleCloudMode();
        }
        
        /// <summary>
        /// An empty or missing dictionary returns early and leaves the old options in place.
        /// </summary>
        private void UpdateSelectableProgramsDropdown() {
            if (savedExercises == null || savedExercises.Count == 0) {
                return;
            }
            programSelectionDropdown.ClearOptions();
            var programNameKeys = new List<string>();
            foreach (var exPair in savedExercises) {
                programNameKeys.Add(exPair.Key);
            }
            // Reverses the dictionary's enumeration order. Example: keys enumerated as Example1,
            // Example2, Default0001 are listed as Default0001, Example2, Example1.
            programNameKeys.Reverse();
            programSelectionDropdown.AddOptions(programNameKeys);

            int selectedIndex = 0;
            // Selects the current program if it is listed; otherwise option 0 is selected.
            for (int i = 0; i < programNameKeys.Count; ++i) {
                if (programNameKeys[i] == currentProgramName) {
                    selectedIndex = i;
                    break;
                }
            }
            programSelectionDropdown.value = selectedIndex;
        }

        private void UpdateSelectableProgramsText(string name, ExerciseCustom[] exercises) {
            currentProgramSelectionText.text = GetProgramText(name, exercises);
        }

        /// <summary>
        /// Builds the rich-text summary: the program name in bold, then a side line, then one line
        /// per exercise.
        /// </summary>
        private string GetProgramText(string name, ExerciseCustom[] exercises) {
            // A null or empty program yields "No program" instead of a name line.
            if (exercises == null || exercises.Length == 0)
                return "No program";
            
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("<b>{0}</b>\n", name);
            // The side line appears only for repetitions of exactly -1 or 1; any other marker
            // value prints nothing.
            if (exercises.Any(ex => ex.name == "SelectedSide")) {
                for (int i = 0; i < exercises.Length; ++i) {
                    if (exercises[i].name == "SelectedSide") {
                        if (exercises[i].repetitions == -1) {
                            sb.AppendFormat("<b>{0}: {1}</b>\n", LocalizationManager.instance.GetText("UI_SIDE"), LocalizationManager.instance.GetText("UI_LEFT"));
                        } else if (exercises[i].repetitions == 1) {
                            sb.AppendFormat("<b>{0}: {1}</b>\n", LocalizationManager.instance.GetText("UI_SIDE"), LocalizationManager.instance.GetText("UI_RIGHT"));
                        }
                        break;
                    }
                }
            }
            // The marker is skipped here because the side line above already covers it.
            for (int i = 0; i < exercises.Length; ++i) {
                if (exercises[i].name != "SelectedSide") {
                    string exerciseName;

                    if (exercises[i].localizationKey != null && exercises[i].localizationKey.Length > 0) {
                        exerciseName = LocalizationManager.instance.GetText(exercises[i].localizationKey);
                    } else {
                        exerciseName = exercises[i].name;
                    }

                    // Example: Jump with 15 reps and highLimit 0 prints "Jump: 15". A range
                    // exercise with levels 45 and 170 and 10 reps prints "Abduction: 45-170 10".
                    // Repetitions of 0 print the name alone.
                    if (exercises[i].repetitions > 0) {  // Some reps
	                    if (exercises[i].highLimit == 0) {  // No limitations
                            sb.AppendFormat("{0}: {1}\n", exerciseName, exercises[i].repetitions);
                        } else {
                            sb.AppendFormat("{0}: {1}-{2} {3}\n", exerciseName, 
                                exercises[i].levelLow, exercises[i].levelHigh, exercises[i].repetitions);
                        }
                    } else {  // No reps, so probably a minigame without limits
                        sb.AppendFormat("{0}\n", exerciseName);
                    }
                }
            }

            return sb.ToString();
        }
    }
}
