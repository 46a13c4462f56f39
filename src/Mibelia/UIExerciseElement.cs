/*
 * Shows one exercise row with a name, an optional min–max range and an optional repetition count,
 * and keeps edited values within limits. SetExercise loads limits and current values and hides
 * inputs that do not apply. OnInputChanged is called with "1", "2" or "3" to name the edited
 * field; it parses and clamps the value, then reports the row's current min, max and reps to
 * either a UIOptionsSingapore from SetOptions or a delegate from SetUpdateAction. RemoveExercise
 * reports removal by exercise name and hides the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIExerciseElement : MonoBehaviour
    {
        public TextMeshProUGUI exerciseName;
        public TMP_InputField rangeMinInput; 
        public TMP_InputField rangeMaxInput;
        public TMP_InputField repsInput;
        public TextMeshProUGUI toText;
        public TextMeshProUGUI repsText;

        /// <summary>
        /// minRange and maxRange are fixed limits; currentMin and currentMax are the chosen range
        /// inside them.
        /// </summary>
        public int minRange;
        public int maxRange;
        public int reps;
        private int currentMin;
        private int currentMax;

        private int step = 5;

        UIOptionsSingapore options;
        System.Action<string, int, int, int> updateExercise;
        System.Action<string> removeExercise;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        public void SetExercise(string name, int minRange, int maxRange, int currentMin, int currentMax, int reps)
        {
            exerciseName.text = name;
            this.minRange = minRange;
            this.maxRange = maxRange;
            this.currentMin = currentMin;
            this.currentMax = currentMax;
            this.reps = reps;
            
            // When both limits are zero there is no range, so the range inputs and the "to" label
            // are hidden; reps of zero hides the reps input in the same way.
            if(minRange == 0 && maxRange == 0)
            {
                rangeMinInput.gameObject.SetActive(false);
                rangeMaxInput.gameObject.SetActive(false);
                toText.gameObject.SetActive(false);
            }
            else
            {
                rangeMinInput.gameObject.SetActive(true);
                rangeMaxInput.gameObject.SetActive(true);
                toText.gameObject.SetActive(true);
            }

            if(reps == 0)
            {
                repsInput.gameObject.SetActive(false);
                repsText.gameObject.SetActive(false);
            }
            else
            {
                repsInput.gameObject.SetActive(true);
                repsText.gameObject.SetActive(true);
            }

            // Fields are filled even when hidden.
            rangeMinInput.text = currentMin.ToString();
            rangeMaxInput.text = currentMax.ToString();
            repsInput.text = reps.ToString();
        }

        public void RemoveExercise()
        {
            if(removeExercise == null)
            {
                // With no removal delegate, the nearest UIOptionsSingapore among the parents
                // handles removal, keyed by the displayed name.
                GetComponentInParent<UIOptionsSingapore>().RemoveExerciseFromList(exerciseName.text);
                gameObject.SetActive(false);
            }
            else
            {
                removeExercise(exerciseName.text);
                gameObject.SetActive(false);
            }
        }

        public void OnSliderChanged()
        {
        }

        public void OnInputChanged(string input)
        {
            //input was changed - check the data

            TMP_InputField inputField = null;
            bool rangeMin = false;
            bool rangeMax = false;

            // The argument identifies which field changed, not its contents.
            if(input.Equals("1"))
            {
                inputField = rangeMinInput;
                rangeMin = true;
            }
            else if(input.Equals("2"))
            {
                inputField = rangeMaxInput;
                rangeMax = true;
            }
            else if(input.Equals("3"))
            {
                inputField = repsInput;
            }
            else
            {
                Debug.Log("Incorrect input value");
                return;
            }

            int val = 0;

            // Non-numeric text leaves the stored values unchanged and sends no update.
            if(int.TryParse(inputField.text, out val))
            {
                if(rangeMin)
                {
                    // Min is clamped to the range from minRange to currentMax; e.g. with minRange
                    // 0 and currentMax 90, typing 120 rewrites the field to 90.
                    if(val < minRange)
                    {
                        val = minRange;
                        inputField.text = val.ToString();
                    }
                    else if(val > currentMax)
                    {
                        val = currentMax;
                        inputField.text = val.ToString();
                    }
                    currentMin = val;
                }
                else if(rangeMax)
                {
                    // Max is clamped to the range from currentMin to maxRange, with the upper
                    // limit checked first.
                    if (val > maxRange)
                    {
                        val = maxRange;
                        inputField.text = val.ToString();
                    }
                    else if(val < currentMin)
                    {
                        val = currentMin;
                        inputField.text = val.ToString();
                    }
                    currentMax = val;
                }
                else
                {
                    // Reps has a floor of 0, and its text is always rewritten, which normalises
                    // input such as "007" to "7".
                    if(val < 0)
                    {
                        val = 0;
                    }
                    reps = val;
                    inputField.text = val.ToString();
                }

                // The options object takes precedence; the delegate is used only when no options
                // object was set.
                if(options != null)
                {
                    options.UpdateExercise(exerciseName.text, currentMin, currentMax, reps);
                }
                else if(updateExercise != null)
                {
                    updateExercise(exerciseName.text, currentMin, currentMax, reps);
                }
            }
        }

        public void SetOptions(UIOptionsSingapore options)
        {
            this.options = options;
        }

        public void SetUpdateAction(System.Action<string, int, int, int> updateExercise)
        {
            this.updateExercise = updateExercise;
        }

        public void SetRemoveAction(System.Action<string> removeExercise)
        {
            this.removeExercise = removeExercise;
        }

    }
}
