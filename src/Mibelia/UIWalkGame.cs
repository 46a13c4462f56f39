/*
 * Shows the step count, bench points and a step slider for a walking game. Start caches a UIDialog
 * found among the parent's children. Both Start and OnEnable call ResetValues, which zeroes the
 * displays and then fills them from a ScoreController when one exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIWalkGame : MonoBehaviour
    {
        public Text benchText;
        public Slider stepSlider;
        public Text stepText;

        /// <summary>
        /// Last value passed to UpdateStepSlider; it is only read there.
        /// </summary>
        float sliderTarget;
        UIDialog uiDialog;

        void Start()
        {
            uiDialog = transform.parent.gameObject.GetComponentInChildren<UIDialog>(true);
            ResetValues();
        }

        void Update()
        {

        }

        void OnEnable()
        {
            ResetValues();
        }

        public void UpdateStepSlider(float value)
        {
            sliderTarget = value;
            if (stepSlider)
            {
                // Moves the slider 20% of the remaining distance per call, so repeated calls
                // approach the target. Going from 0 toward 1 gives 0.2, 0.36, 0.488. A single call
                // with 0 from 1 leaves 0.8.
                stepSlider.value = Mathf.Lerp(stepSlider.value, sliderTarget, 0.2f);
            }
        }

        public void UpdateStepText(int value)
        {
            if (stepText)
            {
                stepText.text = value.ToString();
            }
        }

        public void UpdateBenchText(int value)
        {
            if (benchText)
            {
                benchText.text = value.ToString();
            }
        }

        public void ResetValues()
        {
            // Zeroing comes first, so the texts read 0 when no ScoreController exists.
            UpdateStepSlider(0);
            UpdateStepText(0);
            UpdateBenchText(0);

            // Found by type on each reset; its stepCount and points replace the zeros.
            ScoreController scoreController = FindObjectOfType<ScoreController>();
            if (scoreController)
            {
                UpdateStepText(scoreController.stepCount);
                UpdateBenchText(scoreController.points);
            }
        }

        public UIDialog GetUIDialog()
        {
            return uiDialog;
        }
    }
}
