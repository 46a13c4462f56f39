/*
 * Holds two parallel sets of minigame UI references, one for landscape and one for portrait. Awake
 * picks a set by screen aspect, copies it into the matching "Current" fields and activates only
 * that UI root. Every later method works only through the Current fields, so callers never need to
 * know the orientation. A minigame moves through the tutorial, game and end panels: OpenTutorial,
 * OpenGameScreen and OpenEndScreen each choose which panel is active. The smaller methods fill in
 * text, show or hide parts of a panel and count hearts. StartGameInTutorial records that the
 * player left the tutorial, and PlayerClosedTutorial reports it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using TMPro;

namespace Mibelia{
    public class UIMinigameCanvas : MonoBehaviour{
        /* Public variables */
        public Canvas minigameCanvas; // The canvas component or the canvas parent
        /// <summary>
        /// Root objects for the two layouts. Awake leaves exactly one of them active.
        /// </summary>
        public GameObject landscapeUi;
        public GameObject portaitUi;
        /* Tutorial in landscape */
        [Header("Tutorial")]
        public GameObject tutorialScreen;
        public GameObject moveInstruction;
        public GameObject raiseHandPrompt;
        public GameObject exerciseBox;
        public TextMeshProUGUI titleName;
        public UIExerciseInstruction exerciseInstruction;
        public TextMeshProUGUI explanation;
        public Image centerCustomImage;
        public TextMeshProUGUI skipText;
        /* Tutorial in portrait */
        [Header("Tutorial portrait")]
        public GameObject tutorialScreenPortrait;
        public GameObject moveInstructionPortrait;
        public GameObject raiseHandPromptPortrait;
        public GameObject exerciseBoxPortrait;
        public TextMeshProUGUI titleNamePortrait;
        public UIExerciseInstruction exerciseInstructionPortrait;
        public TextMeshProUGUI explanationPortrait;
        public Image centerCustomImagePortrait;
        public TextMeshProUGUI skipTextPortrait;
        /* Game screen in landscape */
        [Header("Game screen")]
        public GameObject gameScreen;
        public GameObject heartsDisplay;
        public GameObject timeDisplay;
        public GameObject cornerExerciseInstruction;
        public GameObject cornerPoseView;
        public Image[] hearts;
        public TextMeshProUGUI timerText;
        /* Game screen in portrait */
        [Header("Game screen portrait")]
        public GameObject gameScreenPortrait;
        public GameObject heartsDisplayPortrait;
        public GameObject timeDisplayPortrait;
        public GameObject cornerExerciseInstructionPortrait;
        public GameObject cornerPoseViewPortrait;
        public Image[] heartsPortrait;
        public TextMeshProUGUI timerTextPortrait;
        /* End screen in landscape */
        [Header("End screen")]
        public GameObject endScreen;
        public TextMeshProUGUI goodJobText;
        public TextMeshProUGUI starsText;
        public GameObject starsObject;
        /* End screen in portrait */
        [Header("End screen portrait")]
        public GameObject endScreenPortrait;
        public TextMeshProUGUI goodJobTextPortrait;
        public TextMeshProUGUI starsTextPortrait;
        public GameObject starsObjectPortrait;

        /* Private variables */
        // Tutorial variables
        private GameObject tutorialScreenCurrent;
        private GameObject moveInstructionCurrent;
        private GameObject raiseHandPromptCurrent;
        private GameObject exerciseBoxCurrent;
        private TextMeshProUGUI titleNameCurrent;
        private UIExerciseInstruction exerciseInstructionCurrent;
        private TextMeshProUGUI explanationCurrent;
        private Image centerCustomImageCurrent;
        private TextMeshProUGUI skipTextCurrent;
        // Game screen variables
        private GameObject gameScreenCurrent;
        private GameObject heartsDisplayCurrent;
        private GameObject timeDisplayCurrent;
        private GameObject cornerExerciseInstructionCurrent;
        private GameObject cornerPoseViewCurrent;
        private Image[] heartsCurrent;
        private TextMeshProUGUI timerTextCurrent;
        // End screen variables
        private GameObject endScreenCurrent;
        private TextMeshProUGUI goodJobTextCurrent;
        private TextMeshProUGUI starsTextCurrent;
        private GameObject starsObjectCurrent;

        /// <summary>
        /// Starts at 3, and ShowHearts resets it to 3 whatever the length of the hearts array.
        /// </summary>
        private int heartsCurrentAmount = 3;
        /// <summary>
        /// OpenTutorial sets this to false and StartGameInTutorial sets it to true;
        /// PlayerClosedTutorial returns it.
        /// </summary>
        private bool startGame;
        private readonly bool allowSkip = true;
        private int skipAfter = 30;

        /// <summary>
        /// Hides the canvas first, then fills every Current field. Calling any other method before
        /// Awake runs would hit unassigned Current fields.
        /// </summary>
        private void Awake() {
            DisableCanvas();
            // Landscape screen
            if((float)Screen.width / Screen.height > 1) {
                tutorialScreenCurrent = tutorialScreen;
                moveInstructionCurrent = moveInstruction;
                raiseHandPromptCurrent = raiseHandPrompt;
                titleNameCurrent = titleName;
                exerciseInstructionCurrent = exerciseInstruction;
                explanationCurrent = explanation;
                centerCustomImageCurrent = centerCustomImage;
                exerciseBoxCurrent = exerciseBox;
                skipTextCurrent = skipText;
                // Game screen variables
                gameScreenCurrent = gameScreen;
                heartsDisplayCurrent = heartsDisplay;
                timeDisplayCurrent = timeDisplay;
                cornerExerciseInstructionCurrent = cornerExerciseInstruction;
                cornerPoseViewCurrent = cornerPoseView;
                heartsCurrent = hearts;
                timerTextCurrent = timerText;
                // End screen variables
                endScreenCurrent = endScreen;
                goodJobTextCurrent = goodJobText;
                starsTextCurrent = starsText;
                starsObjectCurrent = starsObject;

                // Both uis cannot exist at the same time as anchors differ
                landscapeUi.SetActive(true);
                portaitUi.SetActive(false);
            }
            // Portrait screen
            else {
                tutorialScreenCurrent = tutorialScreenPortrait;
                moveInstructionCurrent = moveInstructionPortrait;
                raiseHandPromptCurrent = raiseHandPromptPortrait;
                titleNameCurrent = titleNamePortrait;
                exerciseInstructionCurrent = exerciseInstructionPortrait;
                explanationCurrent = explanationPortrait;
                centerCustomImageCurrent = centerCustomImagePortrait;
                exerciseBoxCurrent = exerciseBoxPortrait;
                skipTextCurrent = skipTextPortrait;
                // Game screen variables
                gameScreenCurrent = gameScreenPortrait;
                heartsDisplayCurrent = heartsDisplayPortrait;
                timeDisplayCurrent = timeDisplayPortrait;
                cornerExerciseInstructionCurrent = cornerExerciseInstructionPortrait;
                cornerPoseViewCurrent = cornerPoseViewPortrait;
                heartsCurrent = heartsPortrait;
                timerTextCurrent = timerTextPortrait;
                // End screen variables
                endScreenCurrent = endScreenPortrait;
                goodJobTextCurrent = goodJobTextPortrait;
                starsTextCurrent = starsTextPortrait;
                starsObjectCurrent = starsObjectPortrait;

                // Both uis cannot exist at the same time as anchors differ
                landscapeUi.SetActive(false);
                portaitUi.SetActive(true);
            }
        }

        /// <summary>
        /// Prefers toggling the Canvas component, which hides the rendering while the GameObject
        /// stays active. Without an assigned canvas it activates the whole GameObject instead.
        /// </summary>
        public void EnableCanvas() {
            if(minigameCanvas)
                minigameCanvas.enabled = true;
            else
                gameObject.SetActive(true);
        }

        /// <summary>
        /// Mirrors EnableCanvas. Without an assigned canvas it deactivates the GameObject, which
        /// also stops this component's updates.
        /// </summary>
        public void DisableCanvas() {
            if(minigameCanvas)
                minigameCanvas.enabled = false;
            else
                gameObject.SetActive(false);
        }

        public void SetTimerText(string text){
            if(text != null){
                // The TextMeshPro mspace tag gives every character the same 0.65em width, so the
                // timer's width does not change as the digits change. A null text leaves the
                // previous value on screen.
                timerTextCurrent.text = string.Format("<mspace=0.65em>{0}</mspace>", text);
            }
        }

        public void SetTutorialTitle(string title){
            // A null title keeps whatever title is already shown.
            if(title != null){
                titleNameCurrent.text = title;
            }
        }

        public void SetTutorialExplanation(string text){
            if(text != null){
                explanationCurrent.text = text;
            }
        }

        /// <summary>
        /// Shows the custom image in place of the exercise box inside the move-instruction area and
        /// hides the raise-hand prompt. A null sprite returns before anything changes.
        /// </summary>
        public void ShowTutorialCustomImage(Sprite custom){
            if(custom == null){
                return;
            }

            moveInstructionCurrent.SetActive(true);
            exerciseBoxCurrent.SetActive(false);
            centerCustomImageCurrent.sprite = custom;
            centerCustomImageCurrent.enabled = true;
            raiseHandPromptCurrent.SetActive(false);
        }

        /// <summary>
        /// Undoes ShowTutorialCustomImage: the exercise box comes back and the custom image is
        /// hidden.
        /// </summary>
        public void ShowTutorialExerciseInstruction(){
            moveInstructionCurrent.SetActive(true);
            exerciseBoxCurrent.SetActive(true);
            centerCustomImageCurrent.enabled = false;
            raiseHandPromptCurrent.SetActive(false);
        }

        public void ShowTutorialExerciseForMode(Game mode){
            moveInstructionCurrent.SetActive(true);
            exerciseBoxCurrent.SetActive(true);
            centerCustomImageCurrent.enabled = false;
            raiseHandPromptCurrent.SetActive(false);
            // Same layout as ShowTutorialExerciseInstruction, and additionally passes the mode on
            // to the tutorial's exercise instruction.
            exerciseInstructionCurrent.ShowExerciseForMode(mode);
        }

        /// <summary>
        /// Swaps the move instruction for the raise-hand prompt and plays the "RaiseHand" voice
        /// through AudioController.instance.
        /// </summary>
        public void ShowRaiseHandPrompt(){
            moveInstructionCurrent.SetActive(false);
            raiseHandPromptCurrent.SetActive(true);
            AudioController.instance.PlayLocalizedVoice("RaiseHand");
        }

        /// <summary>
        /// Does nothing when the skip text is not assigned. The text is re-enabled here because
        /// OpenTutorial turns it off. The output is the localized "UI_SKIPPING_MINIGAME" string, a
        /// space and the seconds left.
        /// </summary>
        public void UpdateSkipTimer(int secondsLeft){
            if(skipTextCurrent == null) return;
            if(!skipTextCurrent.enabled){
                skipTextCurrent.enabled = true;
            }
            skipTextCurrent.text = string.Format("{0} {1}",LocalizationManager.instance.GetText("UI_SKIPPING_MINIGAME"), secondsLeft.ToString());
        }

        public Animator GetTutorialExerciseAnimator(){
            return exerciseInstructionCurrent.exerciseAnimator;
        }

        /// <summary>
        /// Clears the closed-tutorial flag, leaves only the tutorial panel active, restores the
        /// tutorial animator to normal speed and hides the skip countdown until UpdateSkipTimer is
        /// called.
        /// </summary>
        public void OpenTutorial(){
            startGame = false;
            tutorialScreenCurrent.SetActive(true);
            gameScreenCurrent.SetActive(false);
            endScreenCurrent.SetActive(false);
            GetTutorialExerciseAnimator().speed = 1f;
            if(skipTextCurrent != null)
                skipTextCurrent.enabled = false;
        }

        /// <summary>
        /// Hides the tutorial without setting startGame, unlike StartGameInTutorial.
        /// </summary>
        public void CloseTutorial(){
            tutorialScreenCurrent.SetActive(false);
        }

        public void StartGameInTutorial(){
            startGame = true;
            tutorialScreenCurrent.SetActive(false);
        }

        public bool PlayerClosedTutorial() {
            return startGame;
        }

        /// <summary>
        /// Shows the corner instruction and pose view, runs the corner animator at normal speed and
        /// empties the timer until SetTimerText is called.
        /// </summary>
        public void OpenGameScreen(){
            tutorialScreenCurrent.SetActive(false);
            gameScreenCurrent.SetActive(true);
            endScreenCurrent.SetActive(false);
            cornerExerciseInstructionCurrent.SetActive(true);
            cornerPoseViewCurrent.SetActive(true);
            GetCornerExerciseAnimator().speed = 1f;
            timerTextCurrent.text = "";
        }

        public void CloseGameScreen(){
            gameScreenCurrent.SetActive(false);
        }

        public UIExerciseInstruction GetCurrentExerciseInstruction(){
            // Passing true to GetComponentInChildren also finds the instruction when it is
            // inactive, for example after HideCornerExercise.
            return cornerExerciseInstructionCurrent.GetComponentInChildren<UIExerciseInstruction>(true);
        }

        public Animator GetCornerExerciseAnimator(){
            return cornerExerciseInstructionCurrent.GetComponentInChildren<UIExerciseInstruction>(true).exerciseAnimator;
        }

        public void ShowCornerExerciseForMode(Game mode){
            cornerExerciseInstructionCurrent.GetComponentInChildren<UIExerciseInstruction>(true).ShowExerciseForMode(mode);
        }

        /// <summary>
        /// A null text leaves the corner exercise text unchanged.
        /// </summary>
        public void SetCornerExerciseText(string text){
            if(text != null){
                cornerExerciseInstructionCurrent.GetComponentInChildren<UIExerciseInstruction>(true).exerciseText.text = text;
            }
        }

        public void HideCornerExercise(){
            cornerExerciseInstructionCurrent.SetActive(false);
        }

        public void ShowTimer(){
            timeDisplayCurrent.SetActive(true);
        }

        public void HideTimer(){
            timeDisplayCurrent.SetActive(false);
        }

        public void ShowPoseView(){
            cornerPoseViewCurrent.SetActive(true);
        }

        public void HidePoseView(){
            cornerPoseViewCurrent.SetActive(false);
        }

        /// <summary>
        /// Turns every heart image back on and resets the count to 3.
        /// </summary>
        public void ShowHearts(){
            heartsDisplayCurrent.SetActive(true);
            for(int i = 0; i < heartsCurrent.Length; i++)
                heartsCurrent[i].enabled = true;
            heartsCurrentAmount = 3;
        }

        /// <summary>
        /// Decrements the count, then enables the first heartsCurrentAmount images and disables the
        /// rest. Going from 3 to 2 leaves hearts[0] and hearts[1] on and turns hearts[2] off. Below
        /// zero the count keeps falling but the images are not touched again; they are already all
        /// off from reaching 0.
        /// </summary>
        public void LoseHeart() {
            heartsCurrentAmount--;
            if(heartsCurrentAmount >= 0) {
                for(int i = 0; i < heartsCurrent.Length; i++) {
                    if(i < heartsCurrentAmount)
                        heartsCurrent[i].enabled = true;
                    else
                        heartsCurrent[i].enabled = false;
                }
            }
        }

        public void HideHearts(){
            heartsDisplayCurrent.SetActive(false);
        }

        /// <summary>
        /// Leaves only the end panel active. A null or empty message shows the localized
        /// "UI_MINIGAME_CONGRATS" text instead.
        /// </summary>
        public void OpenEndScreen(string message = ""){
            tutorialScreenCurrent.SetActive(false);
            gameScreenCurrent.SetActive(false);
            endScreenCurrent.SetActive(true);
            if(message != null && message.Length > 0){
                goodJobTextCurrent.text = message;
            } else {
                goodJobTextCurrent.text = LocalizationManager.instance.GetText("UI_MINIGAME_CONGRATS");
            }
        }

        public void CloseEndScreen(){
            endScreenCurrent.SetActive(false);
        }

        /// <summary>
        /// Makes the stars container visible and writes the count as plain digits.
        /// </summary>
        public void SetEndStars(int stars){
            starsObjectCurrent.SetActive(true);
            starsTextCurrent.text = stars.ToString();
        }

        public void HideEndStars(){
            starsObjectCurrent.SetActive(false);
        }
    }
}
