/*
 * Drives the options menu where a training level is picked from a dropdown and its exercise list
 * is edited before the game scene loads. Each level has a built-in default list, which is replaced
 * by any list saved for that level in PlayerPrefs as base64-encoded JSON of a Dictionary<int,
 * ExerciseCustom[]>. currentExercises holds the list being edited, and currentUnselected holds the
 * exercisesAll entries whose names it lacks; removing and adding move entries between the two.
 * SaveExercises hands the list to MibevikData and stores it under the current dropdown index.
 * ExerciseCustom, ExerciseResult and ExerciseData are the serializable records involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIOptionsSingapore : MonoBehaviour
    {
        public string sceneToLoad;
        public GameObject mainMenu;
        public GameObject options;
        public GameObject currentOpen;
        public TMP_Dropdown dropdown;
        public TextMeshProUGUI levelName;
        public GameObject exerciseList;
        public UIExerciseElement[] exerciseElements;
        public Button sideLeft;
        public Button sideRight;
        public TMP_Dropdown addExerDropdown;
        public GameObject addExercisePopup;
        public TMP_InputField minAdd;
        public TMP_InputField maxAdd;
        public TMP_InputField repsAdd;
        public TextMeshProUGUI toAddText;
        public TextMeshProUGUI repsAddText;

        /// <summary>
        /// When false, nothing is loaded from or written to PlayerPrefs, SaveExercises only returns
        /// to the main menu and SelectSide does nothing.
        /// </summary>
        [Tooltip("Should exercises be saved to MibevikData and prefs")] public bool saveExercises = true;
        /// <summary>
        /// PlayerPrefs key that holds the saved per-level lists.
        /// </summary>
        readonly string exerciseKey = "RehabooSavedExercises";

        public ExerciseCustom[] exercisesWarmUp;
        public ExerciseCustom[] exercisesLevel1;
        public ExerciseCustom[] exercisesLevel2;
        public ExerciseCustom[] exercisesLevel3;
        public ExerciseCustom[] exercisesLevel4;
        public ExerciseCustom[] exercisesLevel5;
        public List<ExerciseCustom> exercisesAll;

        /// <summary>
        /// Dropdown index of the level being edited, which SaveExercises uses as the dictionary
        /// key.
        /// </summary>
        private int currentExercise;

        // Exercises that user chose or created
        public List<ExerciseCustom> currentExercises;

        // Exercises that can still be added to exercise list
        public List<ExerciseCustom> currentUnselected;

        PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Maps a level index to its saved list; a level with an entry here shows that list instead
        /// of its default array.
        /// </summary>
        public Dictionary<int, ExerciseCustom[]> savedExercises;

        private void Start()
        {
            // Saved lists must be loaded before OnExerciseChange(0) below reads them.
            LoadExercisesFromPrefs();
            // GetComponentsInChildren skips inactive children by default, so only rows that are
            // active at this point become editable slots.
            exerciseElements = exerciseList.GetComponentsInChildren<UIExerciseElement>();
            for (var i = 0; i < exerciseElements.Length; i++)
            {
                exerciseElements[i].SetOptions(this);
            }

            exercisesWarmUp = new[] { new ExerciseCustom("Walking", 0) };
            // The arguments are name, hard low and high limits, the level's low and high target,
            // and repetitions. Abduction's target rises through 45–60, 60–80, 80–100, 100–130 and
            // 130–170 across the five levels, always inside its 45–170 limits. Entries with only a
            // name and 0 have every range and the repetitions at zero.
            exercisesLevel1 = new[]
            {
                new ExerciseCustom("Abduction", 45, 170, 45, 60, 10),
                new ExerciseCustom("Flexion", 50, 170, 50, 60, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 0, 10, 10),
                new ExerciseCustom("External rotation", 0, 80, 0, 10, 10),
                new ExerciseCustom("Walking", 0)
            };
            exercisesLevel2 = new[]
            {
                new ExerciseCustom("Abduction", 45, 170, 60, 80, 10),
                new ExerciseCustom("Flexion", 50, 170, 60, 80, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 10, 20, 10),
                new ExerciseCustom("External rotation", 0, 80, 10, 20, 10),
                new ExerciseCustom("Walking", 0),
                new ExerciseCustom("Squatting", 0),
            };
            exercisesLevel3 = new[]
            {
                new ExerciseCustom("Abduction", 45, 170, 80, 100, 10),
                new ExerciseCustom("Flexion", 50, 170, 80, 110, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 20, 30, 10),
                new ExerciseCustom("External rotation", 0, 80, 20, 30, 10),
                new ExerciseCustom("Walking", 0),
                new ExerciseCustom("Squatting", 0),
                new ExerciseCustom("Climbing", 0),
                new ExerciseCustom("Bend", 0),
            };
            exercisesLevel4 = new[]
            {
                new ExerciseCustom("Abduction", 45, 170, 100, 130, 10),
                new ExerciseCustom("Flexion", 50, 170, 110, 140, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 30, 50, 10),
                new ExerciseCustom("External rotation", 0, 80, 30, 50, 10),
                new ExerciseCustom("Walking", 0),
                new ExerciseCustom("Squatting", 0),
                new ExerciseCustom("Climbing", 0),
                new ExerciseCustom("Bend", 0),
            };
            exercisesLevel5 = new[]
            {
                new ExerciseCustom("Abduction", 45, 170, 130, 170, 10),
                new ExerciseCustom("Flexion", 50, 170, 140, 170, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 50, 70, 10),
                new ExerciseCustom("External rotation", 0, 80, 50, 70, 10),
                new ExerciseCustom("Walking", 0),
                new ExerciseCustom("Squatting", 0),
                new ExerciseCustom("Climbing", 0),
                new ExerciseCustom("Bend", 0),
            };

            // Catalogue of every exercise that can be added; its target ranges span the full
            // limits, such as 45–170 for Abduction.
            exercisesAll = new List<ExerciseCustom>()
            {
                new ExerciseCustom("Abduction", 45, 170, 45, 170, 10),
                new ExerciseCustom("Flexion", 50, 170, 50, 170, 10),
                new ExerciseCustom("Internal rotation", 0, 80, 0, 70, 10),
                new ExerciseCustom("External rotation", 0, 80, 0, 70, 10),
                new ExerciseCustom("Walking", 0),
                new ExerciseCustom("Squatting", 0),
                new ExerciseCustom("Climbing", 0),
                new ExerciseCustom("Bend", 0),
                new ExerciseCustom("Shoulder extension", 0),
            };

            // Shows the first dropdown level and sets training to the right side by default.
            OnExerciseChange(0);
            SelectSide(false);
            
            // Shown here and hidden again by LoadGameScene.
            Cursor.visible = true;
        }

        void LoadExercisesFromPrefs()
        {
            if (!saveExercises)
            {
                savedExercises = new Dictionary<int, ExerciseCustom[]>();
                return;
            }
            
            // An empty value means nothing has been saved yet; text in the key that is not valid
            // base64 makes Convert.FromBase64String throw.
            var data = PlayerPrefs.GetString(exerciseKey, "");

            if (data == null || data.Equals(""))
            {
                savedExercises = new Dictionary<int, ExerciseCustom[]>();
                return;
            }

            byte[] json = Convert.FromBase64String(data);
            string jsonString = Encoding.UTF8.GetString(json);
            savedExercises = JsonConvert.DeserializeObject<Dictionary<int, ExerciseCustom[]>>(jsonString);

            UnityEngine.Debug.Log(jsonString);
        }

        void SaveExercisesToPrefs()
        {
            if (!saveExercises)
            {
                return;
            }
            
            // The reverse of LoadExercisesFromPrefs: JSON, then UTF-8 bytes, then base64, stored
            // under the same key.
            var json = JsonConvert.SerializeObject(savedExercises);

            UnityEngine.Debug.Log(json);

            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
            string base64 = Convert.ToBase64String(jsonBytes);

            PlayerPrefs.SetString(exerciseKey, base64);

        }

        public void LoadGameScene()
        {
            // The decoder is found once and cached, and pose detection is launched before the
            // scene switch.
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            poseNet.LaunchPoseNet(-1);

            MibevikData.Instance.askPainBefore = true;
            MibevikData.Instance.forceWalk = true;

            Cursor.visible = false;
            SceneManager.LoadScene(sceneToLoad);
        }

        /// <summary>
        /// currentOpen must refer to the panel now showing; it is hidden and replaced by the main
        /// menu.
        /// </summary>
        public void OpenMainMenu()
        {
            currentOpen.SetActive(false);
            mainMenu.SetActive(true);
            currentOpen = mainMenu;
        }

        public void OpenOptions()
        {
            currentOpen.SetActive(false);
            options.SetActive(true);
            currentOpen = options;
        }

        public void SaveExercises()
        {
            if (!saveExercises)
            {
                OpenMainMenu();
                return;
            }
            
            // The in-memory list goes to MibevikData for play, and a copy keyed by the current
            // level is persisted.
            MibevikData.Instance.exercises = currentExercises.ToArray();
            savedExercises[currentExercise] = currentExercises.ToArray();
            SaveExercisesToPrefs();

            OpenMainMenu();
        }

        public void SelectSide(bool left)
        {
            if (!saveExercises)
            {
                return;
            }
            
            // The selected side's button turns white and the other turns gray; managePickupSide is
            // set to true for either choice.
            if (left)
            {
                sideLeft.image.color = Color.white;
                sideRight.image.color = Color.gray;
                MibevikData.Instance.trainLeftSide = true;
            }
            else
            {
                sideLeft.image.color = Color.gray;
                sideRight.image.color = Color.white;
                MibevikData.Instance.trainLeftSide = false;
            }

            MibevikData.Instance.managePickupSide = true;
        }

        public void OnExerciseChange(int value)
        {
            List<ExerciseCustom> exList = null;
            // The value argument is not read. The level comes from dropdown.value, matched against
            // the Levels enum; a value that matches no case leaves exList null, so nothing on
            // screen changes.
            currentExercise = dropdown.value;
            switch (dropdown.value)
            {
                case (int)Levels.WarmUp:

                    if (savedExercises.ContainsKey((int)Levels.WarmUp))
                    {
                        // ToList copies the array but not its elements, so edits made through
                        // UpdateExercise change the same ExerciseCustom objects that
                        // savedExercises or the default arrays hold.
                        exList = savedExercises[(int)Levels.WarmUp].ToList();
                    }
                    else
                    {
                        exList = exercisesWarmUp.ToList();
                    }

                    levelName.text = "Warm up";

                    break;
                case (int)Levels.Level1:

                    if (savedExercises.ContainsKey((int)Levels.Level1))
                    {
                        exList = savedExercises[(int)Levels.Level1].ToList();
                    }
                    else
                    {
                        exList = exercisesLevel1.ToList();
                    }

                    levelName.text = "Level 1";

                    break;
                case (int)Levels.Level2:

                    if (savedExercises.ContainsKey((int)Levels.Level2))
                    {
                        exList = savedExercises[(int)Levels.Level2].ToList();
                    }
                    else
                    {
                        exList = exercisesLevel2.ToList();
                    }

                    levelName.text = "Level 2";

                    break;
                case (int)Levels.Level3:

                    if (savedExercises.ContainsKey((int)Levels.Level3))
                    {
                        exList = savedExercises[(int)Levels.Level3].ToList();
                    }
                    else
                    {
                        exList = exercisesLevel3.ToList();
                    }

                    levelName.text = "Level 3";

                    break;
                case (int)Levels.Level4:

                    if (savedExercises.ContainsKey((int)Levels.Level4))
                    {
                        exList = savedExercises[(int)Levels.Level4].ToList();
                    }
                    else
                    {
                        exList = exercisesLevel4.ToList();
                    }

                    levelName.text = "Level 4";

                    break;
                case (int)Levels.Level5:

                    if (savedExercises.ContainsKey((int)Levels.Level5))
                    {
                        exList = savedExercises[(int)Levels.Level5].ToList();
                    }
                    else
                    {
                        exList = exercisesLevel5.ToList();
                    }

                    levelName.text = "Level 5";

                    break;
            }

            if (exList != null)
            {
                // Entries beyond the number of rows stay in currentExercises without a row; with 8
                // exercises and 6 rows, entries 6 and 7 are kept but not shown.
                for (var i = 0; i < exList.Count; i++)
                {
                    if (i < exerciseElements.Length)
                    {
                        exerciseElements[i].gameObject.SetActive(true);
                        exerciseElements[i].SetExercise(exList[i].name, exList[i].lowLimit, exList[i].highLimit, exList[i].levelLow,
                            exList[i].levelHigh, exList[i].repetitions);
                    }
                }

                // Rows past the list length are hidden, which also marks them as free slots for
                // AddExercise.
                for (var i = exList.Count; i < exerciseElements.Length; i++)
                {
                    exerciseElements[i].gameObject.SetActive(false);
                }

                currentExercises = exList;

                // Names are compared, not objects; for the Level 1 default, the addable list is
                // Squatting, Climbing, Bend and Shoulder extension.
                currentUnselected = exercisesAll.Where(p => currentExercises.All(p2 => p2.name != p.name)).ToList();
            }
        }

        public void RemoveExerciseFromList(string name)
        {
            // The first exercise with that name moves to the addable list as the same object,
            // keeping its edited values; an unknown name does nothing.
            var idx = -1;

            for (var i = 0; i < currentExercises.Count; i++)
            {
                if (currentExercises[i].name.Equals(name))
                {
                    idx = i;
                    break;
                }
            }

            if (idx >= 0)
            {
                currentUnselected.Add(currentExercises[idx]);
                currentExercises.RemoveAt(idx);
            }
        }

        /// <summary>
        /// Fills the add dropdown with addable names in list order. Because the dropdown is reset
        /// to index 0, the inputs are prefilled from the first entry's hard limits, for example 45,
        /// 170 and 10 for Abduction.
        /// </summary>
        public void AddExercisePopup()
        {
            addExerDropdown.ClearOptions();
            List<string> options = new List<string>();

            for (var i = 0; i < currentUnselected.Count; i++)
            {
                options.Add(currentUnselected[i].name);
            }

            addExerDropdown.AddOptions(options);

            if (currentUnselected.Count > 0)
            {
                minAdd.text = currentUnselected[0].lowLimit.ToString();
                maxAdd.text = currentUnselected[0].highLimit.ToString();
                repsAdd.text = currentUnselected[0].repetitions.ToString();

                // Both limits at zero mark an exercise without a range, such as Walking, so the
                // range inputs and the "to" text are hidden; zero repetitions hide the repetition
                // input the same way.
                if (currentUnselected[0].lowLimit == 0 && currentUnselected[0].highLimit == 0)
                {
                    minAdd.gameObject.SetActive(false);
                    maxAdd.gameObject.SetActive(false);
                    toAddText.gameObject.SetActive(false);
                }
                else
                {
                    maxAdd.gameObject.SetActive(true);
                    minAdd.gameObject.SetActive(true);
                    toAddText.gameObject.SetActive(true);
                }

                if (currentUnselected[0].repetitions == 0)
                {
                    repsAdd.gameObject.SetActive(false);
                    repsAddText.gameObject.SetActive(false);
                }
                else
                {
                    repsAdd.gameObject.SetActive(true);
                    repsAddText.gameObject.SetActive(true);
                }
            }

            addExerDropdown.value = 0;

            addExercisePopup.SetActive(true);
        }

        public void AddExercise()
        {
            // Puts the dropdown's choice into the first inactive row; if every row is active,
            // nothing is added but the popup still closes.
            if (currentUnselected == null || currentUnselected.Count == 0)
                return;

            for (var i = 0; i < exerciseElements.Length; i++)
            {
                if (!exerciseElements[i].isActiveAndEnabled)
                {
                    exerciseElements[i].gameObject.SetActive(true);
                    // int.Parse throws on empty or non-numeric input; hidden inputs keep their
                    // prefilled text, such as "0", so parsing them succeeds.
                    exerciseElements[i].SetExercise(currentUnselected[addExerDropdown.value].name,
                        currentUnselected[addExerDropdown.value].lowLimit, currentUnselected[addExerDropdown.value].highLimit, int.Parse(minAdd.text),
                        int.Parse(maxAdd.text), int.Parse(repsAdd.text));
                    // A copy of the chosen object goes into the current list, so the catalogue
                    // entry keeps its own values.
                    var picked = currentUnselected[addExerDropdown.value];
                    currentExercises.Add(new ExerciseCustom(picked.name, picked.localizationKey, picked.lowLimit, picked.highLimit,
                        picked.levelLow, picked.levelHigh, picked.repetitions));
                    // The typed values replace the level range and repetitions while the hard
                    // limits stay. Typing 60, 90 and 12 for Abduction gives levelLow 60, levelHigh
                    // 90 and 12 repetitions within 45–170.
                    currentExercises[currentExercises.Count - 1].levelLow = int.Parse(minAdd.text);
                    currentExercises[currentExercises.Count - 1].levelHigh = int.Parse(maxAdd.text);
                    currentExercises[currentExercises.Count - 1].repetitions = int.Parse(repsAdd.text);
                    // List.Remove uses the overridden Equals, so it removes the first entry with
                    // the same name, level range and repetitions, which is the picked one at the
                    // latest.
                    currentUnselected.Remove(currentUnselected[addExerDropdown.value]);
                    break;
                }
            }

            addExercisePopup.SetActive(false);
        }

        public void OnAddableExerciseChange(int value)
        {
            // Runs when the add dropdown's choice changes. Like AddExercisePopup, it prefills the
            // inputs from the hard limits and hides fields whose values are zero, but it reads the
            // index from the dropdown rather than from the argument.
            if (currentUnselected.Count > 0)
            {
                minAdd.text = currentUnselected[addExerDropdown.value].lowLimit.ToString();
                maxAdd.text = currentUnselected[addExerDropdown.value].highLimit.ToString();
                repsAdd.text = currentUnselected[addExerDropdown.value].repetitions.ToString();

                if (currentUnselected[addExerDropdown.value].lowLimit == 0 && currentUnselected[addExerDropdown.value].highLimit == 0)
                {
                    minAdd.gameObject.SetActive(false);
                    maxAdd.gameObject.SetActive(false);
                    toAddText.gameObject.SetActive(false);
                }
                else
                {
                    maxAdd.gameObject.SetActive(true);
                    minAdd.gameObject.SetActive(true);
                    toAddText.gameObject.SetActive(true);
                }

                if (currentUnselected[addExerDropdown.value].repetitions == 0)
                {
                    repsAdd.gameObject.SetActive(false);
                    repsAddText.gameObject.SetActive(false);
                }
                else
                {
                    repsAdd.gameObject.SetActive(true);
                    repsAddText.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Updates the first exercise with that name in place; an unknown name is ignored.
        /// </summary>
        public void UpdateExercise(string name, int low, int high, int reps)
        {
            for (var i = 0; i < currentExercises.Count; i++)
            {
                if (currentExercises[i].name.Equals(name))
                {
                    currentExercises[i].levelLow = low;
                    currentExercises[i].levelHigh = high;
                    currentExercises[i].repetitions = reps;
                    return;
                }
            }
        }
    }
    
    [Serializable]
    public class ExerciseCustom
    {
        public string name;
        public string localizationKey;
        public int lowLimit;
        public int highLimit;
        public int levelLow;
        public int levelHigh;
        public int repetitions;

        /// <summary>
        /// Lets JSON deserialization create an instance before it fills the fields.
        /// </summary>
        public ExerciseCustom()
        {
            
        }
        
        public ExerciseCustom(string name, int lowLimit, int highLimit, int levelLow, int levelHigh, int reps)
        {
            this.name = name;
            this.localizationKey = "";
            this.lowLimit = lowLimit;
            this.highLimit = highLimit;
            this.levelLow = levelLow;
            this.levelHigh = levelHigh;
            this.repetitions = reps;
        }

        public ExerciseCustom(string name, string key, int lowLimit, int highLimit, int levelLow, int levelHigh, int reps)
        {
            this.name = name;
            this.localizationKey = key;
            this.lowLimit = lowLimit;
            this.highLimit = highLimit;
            this.levelLow = levelLow;
            this.levelHigh = levelHigh;
            this.repetitions = reps;
        }

        /// <summary>
        /// Used for exercises without an angle range: the limits and level range are zero and only
        /// the repetitions are set.
        /// </summary>
        public ExerciseCustom(string name, int reps)
        {
            this.name = name;
            this.localizationKey = "";
            this.lowLimit = 0;
            this.highLimit = 0;
            this.levelLow = 0;
            this.levelHigh = 0;
            this.repetitions = reps;
        }
        
        public ExerciseCustom(string name, string key, int reps)
        {
            this.name = name;
            this.localizationKey = key;
            this.lowLimit = 0;
            this.highLimit = 0;
            this.levelLow = 0;
            this.levelHigh = 0;
            this.repetitions = reps;
        }

        /// <summary>
        /// Two exercises are equal when their name, level range and repetitions match; the
        /// localization key and hard limits are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }

            ExerciseCustom item = (ExerciseCustom)obj;

            return name == item.name && levelLow == item.levelLow && levelHigh == item.levelHigh && repetitions == item.repetitions;
        }

        public override int GetHashCode()
        {
            // Hashes only the name and repetitions, both of which Equals compares, so equal
            // objects hash alike. Abduction 45–60 and Abduction 60–80, each with 10 repetitions,
            // share a hash but are not equal.
            return Tuple.Create(name, repetitions).GetHashCode();
        }
    }

    /// <summary>
    /// One recorded exercise result together with the time it was created.
    /// </summary>
    [Serializable]
    public class ExerciseResult
    {
        public string exercise;
        public float result;
        public long datetimeTicks;

        public ExerciseResult(string exercise, float result)
        {
            this.exercise = exercise;
            this.result = result;
            // Stamps the result with the current UTC time in ticks.
            this.datetimeTicks = DateTime.UtcNow.Ticks;
        }
        
        // Reads a stored result back (the score save reads the earlier ones) with its timestamp.
        [JsonConstructor]
        public ExerciseResult(string exercise, float result, long ticks)
        {
            this.exercise = exercise;
            this.result = result;
            this.datetimeTicks = ticks;
        }
    }

    /// <summary>
    /// Groups custom exercises with their recorded results in one serializable record.
    /// </summary>
    [Serializable]
    public class ExerciseData
    {
        public ExerciseCustom[] customExercises;
        public ExerciseResult[] results;
    }
}
