/*
 * Runs a yes/no question screen that is answered by raising a hand, in a portrait or landscape
 * layout chosen from the screen aspect. EnableWithQuestion lays out the text, buttons and hand
 * images, resets state, and starts coroutines that reveal the buttons and play voice prompts.
 * Update then polls raise-left and raise-right progress from GestureManager each frame and scales
 * and fills the buttons; after a held raise it fires a button's onClick with a short delay.
 * Horizontal mode picks the side of the higher hand. After 30 s the layout may animate into
 * vertical mode, where the height of the highest hand picks top or bottom.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIQuestionFlexible : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// EnableWithQuestion enables only one of the two question labels, chosen from the screen
        /// aspect; every visual element below likewise comes as a portrait and a landscape copy.
        /// </summary>
        public TextMeshProUGUI questionPortrait;
        public TextMeshProUGUI questionLandscape;

        /// <summary>
        /// Holds the voice clip key stored by EnableWithQuestion; the play coroutines skip it when
        /// it is null or empty.
        /// </summary>
        [Space]
        private string clipPath = "";

        /// <summary>
        /// In horizontal mode both hand images use the raised sprite; in vertical mode the bottom
        /// button's image switches to handLowerSprite.
        /// </summary>
        public Sprite handrRaisedSprite;
        public Sprite handLowerSprite;

        [Space]
        public GameObject portraitBox;
        public GameObject landscapeBox;

        [Space]
        public GameObject portraitYesButton;
        public GameObject portraitNoButton;
        public GameObject landscapeYesButton;
        public GameObject landscapeNoButton;

        /// <summary>
        /// These are anchors for the button parents. EnableWithQuestion uses the Horizontal set and
        /// vertical mode uses the Vertical set, while SwitchToVertical lerps from one set to the
        /// other.
        /// </summary>
        [Space]
        public Transform positionPortraitHorizontalYes;
        public Transform positionPortraitHorizontalNo;
        public Transform positionPortraitVerticalYes;
        public Transform positionPortraitVerticalNo;
        [Space]
        public Transform positionLandscapeHorizontalYes;
        public Transform positionLandscapeHorizontalNo;
        public Transform positionLandscapeVerticalYes;
        public Transform positionLandscapeVerticalNo;

        /// <summary>
        /// In vertical mode, true makes the top button Yes and the bottom button No; false swaps
        /// them and mirrors the lowered-hand image.
        /// </summary>
        public bool rightOnTop = true;

        /// <summary>
        /// Arms selection and is cleared after each selection. It is set again when both hands drop
        /// below the threshold, or on any frame once timer exceeds autoActivateDelay.
        /// </summary>
        private bool active = false;

        /// <summary>
        /// Set by SetDifficultyNames and consumed once by ShowButtonsDelayed.
        /// </summary>
        private bool setDifficultyNames = false;

        /// <summary>
        /// EnableWithQuestion clears selectionDone and timedOut, AnswerYes and AnswerNo set
        /// selectionDone and selection, and Update sets timedOut.
        /// </summary>
        public bool selectionDone = false;
        public bool selection = false;
        public bool timedOut = false;

        [Space]
        public Button portraitYes;
        public Button portraitNo;
        public Animator portraitYesAnimator;
        public Animator portraitNoAnimator;
        public Image progressImagePortraitYes;
        public Image progressImagePortraitNo;
        public Image portraitYesHandRaise;
        public Image portraitNoHandRaise;
        [Space]
        public Button landscapeYes;
        public Button landscapeNo;
        public Animator landscapeYesAnimator;
        public Animator landscapeNoAnimator;
        public Image progressImageLandscapeYes;
        public Image progressImageLandscapeNo;
        public Image landscapeYesHandRaise;
        public Image landscapeNoHandRaise;

        /// <summary>
        /// Seconds a qualifying raise has lasted. Fill is timeHeld / holdDuration, so 0.15 s of 0.3
        /// s gives a half-filled progress image, and anything past 0.3 s fires a selection.
        /// </summary>
        private float timeHeld = 0f;
        private float holdDuration = .3f;
        /// <summary>
        /// Seconds after EnableWithQuestion beyond which active is set every frame, even while a
        /// hand is still raised.
        /// </summary>
        private float autoActivateDelay = 2f;

        /// <summary>
        /// Horizontal gesture threshold: progress at or above it keeps active from arming, and it
        /// is the lower bound used to normalise progress for button scaling.
        /// </summary>
        private const float minProgress = .85f;

        /// <summary>
        /// animScale caps the extra scale of a horizontal button at 10 %, since the normalised
        /// target is at most 1; smoothing is the rate factor for the per-frame Lerp toward a target
        /// scale.
        /// </summary>
        private const float animScale = .1f;
        private const float smoothing = 5f;

        /// <summary>
        /// Seconds of timer before the vertical-mode notification (15) and before the switch itself
        /// (30); both apply only when allowVerticalSwitch is set and vertical mode is not already
        /// on.
        /// </summary>
        private float verticalSwitch = 30f;
        private float verticalSwitchNotification = 15f;

        public bool allowVerticalSwitch = true;
        public bool scaleButtons = false;

        /// <summary>
        /// Seconds after which timedOut is set, and Update stops reading gestures from then on.
        /// </summary>
        private float timeout = 120f;

        public TextMeshProUGUI switchNotificationPortrait;
        public TextMeshProUGUI switchNotificationLandscape;
        /// <summary>
        /// Set the first time the notification is shown, so it is not re-enabled every frame.
        /// </summary>
        private bool verticalSwitchNotificationShown = false;

        /// <summary>
        /// Registers the two hand-raise gestures, and this object as a listener, with the
        /// GestureManager singleton; Update later asks GestureManager for progress under the names
        /// raiseLeftHand and raiseRightHand.
        /// </summary>
        private void Start()
        {
            GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
            GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());

            GestureManager.instance.RegisterListener(this);
        }

        /// <summary>
        /// These are the vertical-mode bands for the highest hand's progress. Above 0.55 and below
        /// 0.95 selects the bottom button, and above 0.95 selects the top one. At or below 0.55, or
        /// at exactly 0.95, nothing is selected and all fills clear.
        /// </summary>
        private const float minProgressVertical = .55f;
        private const float middleProgressVertical = .95f;

        /// <summary>
        /// Holds the zone from the last active frame; crossing between the bottom and top zones
        /// resets timeHeld, so a hold has to be completed within one zone.
        /// </summary>
        private bool previouslySelectingTop = false;

        /// <summary>
        /// Set from EnableWithQuestion's argument or by Update when the automatic switch begins; it
        /// chooses which branch of Update runs.
        /// </summary>
        public bool vertical = false;

        /// <summary>
        /// Seconds since EnableWithQuestion, advanced with scaled deltaTime; it drives the timeout,
        /// the notification, the switch and auto-arming.
        /// </summary>
        private float timer = 0f;

        /// <summary>
        /// The time checks run before timer advances and before the timedOut return. They therefore
        /// see the previous frame's total, and they keep running after a timeout.
        /// </summary>
        void Update()
        {
            // TIMEOUT
            if (timer > timeout)
            {
                timedOut = true;
            }

            // VERTICAL SWITCH NOTIFICATION
            if (allowVerticalSwitch && !vertical && !verticalSwitchNotificationShown)
            {
                if (timer > verticalSwitchNotification)
                {
                    // Width over height above 1 counts as landscape, as in EnableWithQuestion; a
                    // square screen counts as portrait.
                    float screenAspect = (float)Screen.width / (float)Screen.height;
                    if (screenAspect > 1f)
                    {
                        // landscape
                        if (switchNotificationLandscape != null)
                            switchNotificationLandscape.enabled = true;
                    }
                    else
                    {
                        // portrait
                        if (switchNotificationPortrait != null)
                            switchNotificationPortrait.enabled = true;
                    }

                    verticalSwitchNotificationShown = true;
                }
            }

            // VERTICAL SWITCH
            if (allowVerticalSwitch && !vertical && timer > verticalSwitch)
            {
                // Setting vertical before starting the coroutine stops this block from starting it
                // again on later frames.
                vertical = true;
                StartCoroutine(SwitchToVertical());
            }

            timer += Time.deltaTime;

            if (timedOut)
                return;

            GestureManager gm = GestureManager.instance;

            // Both branches do nothing until a GestureManager instance exists and the pose manager
            // reports a calibrated user.
            if (vertical)
            {
                // VERTICAL
                if (gm && GenericPoseManager.instance.UserCalibrated)
                {
                    float leftProg = gm.GetGestureProgress("raiseLeftHand");
                    float rightProg = gm.GetGestureProgress("raiseRightHand");

                    // Vertical mode arms with the lower 0.55 threshold. Within the first
                    // autoActivateDelay seconds, both hands must therefore drop further before a
                    // new selection can start.
                    if ((leftProg < minProgressVertical && rightProg < minProgressVertical) || timer > autoActivateDelay)
                        active = true;

                    if (active)
                    {
                        // Only the higher hand counts, so either hand can answer; for example,
                        // left 0.7 and right 0.2 give 0.7, which falls in the bottom zone.
                        float highest = Mathf.Max(leftProg, rightProg);

                        bool selectingTop = false;

                        // In the bottom zone, rightOnTop fills No and otherwise Yes. The fill uses
                        // timeHeld from earlier frames, because timeHeld is advanced further down.
                        if (highest > minProgressVertical && highest < middleProgressVertical)
                        {
                            selectingTop = false;

                            if (previouslySelectingTop)
                                timeHeld = 0f;

                            // NO
                            if (rightOnTop)
                            {
                                progressImagePortraitNo.fillAmount = timeHeld / holdDuration;
                                progressImagePortraitYes.fillAmount = 0f;

                                progressImageLandscapeNo.fillAmount = timeHeld / holdDuration;
                                progressImageLandscapeYes.fillAmount = 0f;
                            }
                            else
                            {
                                progressImagePortraitYes.fillAmount = timeHeld / holdDuration;
                                progressImagePortraitNo.fillAmount = 0f;

                                progressImageLandscapeYes.fillAmount = timeHeld / holdDuration;
                                progressImageLandscapeNo.fillAmount = 0f;
                            }
                        }
                        else if (highest > middleProgressVertical)
                        {
                            // In the top zone, rightOnTop fills Yes and otherwise No.
                            selectingTop = true;

                            if (!previouslySelectingTop)
                                timeHeld = 0f;

                            // YES
                            if (rightOnTop)
                            {
                                progressImagePortraitYes.fillAmount = timeHeld / holdDuration;
                                progressImagePortraitNo.fillAmount = 0f;

                                progressImageLandscapeYes.fillAmount = timeHeld / holdDuration;
                                progressImageLandscapeNo.fillAmount = 0f;
                            }
                            else
                            {
                                progressImagePortraitNo.fillAmount = timeHeld / holdDuration;
                                progressImagePortraitYes.fillAmount = 0f;

                                progressImageLandscapeNo.fillAmount = timeHeld / holdDuration;
                                progressImageLandscapeYes.fillAmount = 0f;
                            }
                        }
                        else
                        {
                            timeHeld = 0f;

                            progressImagePortraitNo.fillAmount = 0f;
                            progressImagePortraitYes.fillAmount = 0f;
                            progressImageLandscapeNo.fillAmount = 0f;
                            progressImageLandscapeYes.fillAmount = 0f;
                        }

                        // Either zone targets 110 % scale and no zone targets 100 %; the selected
                        // button eases toward that target while the other snaps to a scale of 1.
                        Vector3 newScale = Vector3.one;
                        if (highest > minProgressVertical && highest < middleProgressVertical)
                        {
                            newScale = Vector3.one * 1.1f;
                        }
                        else if (highest > minProgressVertical && highest > middleProgressVertical)
                        {
                            newScale = Vector3.one * 1.1f;
                        }

                        // selectingTop stays false below the bands, so the bottom button then
                        // eases back toward 1.
                        if (selectingTop)
                        {
                            if (rightOnTop)
                            {
                                // yes
                                portraitYesButton.transform.localScale = Vector3.Lerp(portraitYesButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                portraitNoButton.transform.localScale = Vector3.one;

                                landscapeYesButton.transform.localScale = Vector3.Lerp(landscapeYesButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                landscapeNoButton.transform.localScale = Vector3.one;
                            }
                            else
                            {
                                // no
                                portraitNoButton.transform.localScale = Vector3.Lerp(portraitNoButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                portraitYesButton.transform.localScale = Vector3.one;

                                landscapeNoButton.transform.localScale = Vector3.Lerp(landscapeNoButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                landscapeYesButton.transform.localScale = Vector3.one;
                            }
                        }
                        else
                        {
                            if (rightOnTop)
                            {
                                // no
                                portraitNoButton.transform.localScale = Vector3.Lerp(portraitNoButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                portraitYesButton.transform.localScale = Vector3.one;

                                landscapeNoButton.transform.localScale = Vector3.Lerp(landscapeNoButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                landscapeYesButton.transform.localScale = Vector3.one;
                            }
                            else
                            {
                                // yes
                                portraitYesButton.transform.localScale = Vector3.Lerp(portraitYesButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                portraitNoButton.transform.localScale = Vector3.one;

                                landscapeYesButton.transform.localScale = Vector3.Lerp(landscapeYesButton.transform.localScale, newScale, Time.unscaledDeltaTime * smoothing);
                                landscapeNoButton.transform.localScale = Vector3.one;
                            }
                        }

                        // Animate hold timer
                        if (leftProg >= minProgressVertical || rightProg >= minProgressVertical)
                            timeHeld += Time.unscaledDeltaTime;
                        else
                            timeHeld = 0f;

                        // timeHeld grows while either hand is at or above 0.55. A hold longer than
                        // 0.3 s fires the zone's button: both orientations' animators get the
                        // Select trigger, and the portrait Button's onClick runs after
                        // InvokeDelayed's pause.
                        if (timeHeld > holdDuration)
                        {
                            if (selectingTop)
                            {
                                if (rightOnTop)
                                {
                                    portraitYesAnimator.SetTrigger("Select");
                                    landscapeYesAnimator.SetTrigger("Select");
                                    StartCoroutine(InvokeDelayed(portraitYes));
                                }
                                else
                                {
                                    portraitNoAnimator.SetTrigger("Select");
                                    landscapeNoAnimator.SetTrigger("Select");
                                    StartCoroutine(InvokeDelayed(portraitNo));
                                }
                            }
                            else
                            {
                                if (rightOnTop)
                                {
                                    portraitNoAnimator.SetTrigger("Select");
                                    landscapeNoAnimator.SetTrigger("Select");
                                    StartCoroutine(InvokeDelayed(portraitNo));
                                }
                                else
                                {
                                    portraitYesAnimator.SetTrigger("Select");
                                    landscapeYesAnimator.SetTrigger("Select");
                                    StartCoroutine(InvokeDelayed(portraitYes));
                                }
                            }

                            // Clearing the hold and active means active must be set again before
                            // another selection can fire.
                            timeHeld = 0f;
                            active = false;
                        }

                        previouslySelectingTop = selectingTop;
                    }
                }
            }
            else
            {
                // HORIZONTAL
                if (gm && GenericPoseManager.instance.UserCalibrated)
                {
                    // In horizontal mode each hand maps to a fixed side, left to No and right to
                    // Yes, whatever rightOnTop says.
                    float leftProg = gm.GetGestureProgress("raiseLeftHand");
                    float rightProg = gm.GetGestureProgress("raiseRightHand");

                    // Arming needs both hands below 0.85, or more than 2 s since the question
                    // opened.
                    if ((leftProg < minProgress && rightProg < minProgress) || timer > autoActivateDelay)
                        active = true;

                    if (active)
                    {
                        // Ties go to Yes, because leftProg must be strictly greater to select No.
                        bool selectNo = leftProg > rightProg;

                        if (selectNo)
                        {
                            float target = leftProg;

                            // Rescales the part above 0.85 to the range 0..1. Progress 0.95 gives
                            // (0.95 - 0.85) / 0.15 ≈ 0.67, and anything up to 0.85 gives 0.
                            target = Mathf.Clamp01((target - minProgress) / (1f - minProgress));

                            Vector3 currScale = portraitNoButton.transform.localScale;

                            Vector3 target3 = Vector3.one;
                            // Growth starts only when the rescaled value passes 0.85, which is raw
                            // progress above about 0.98. For example, 0.99 rescales to ≈ 0.93 and
                            // targets 1 + 0.093 ≈ 1.09.
                            if (target > minProgress)
                                target3 = Vector3.one * (target * animScale + 1f);

                            // Eases from the portrait button's current scale, and the landscape
                            // button gets the same result; the button on the side not picked keeps
                            // its scale.
                            portraitNoButton.transform.localScale = Vector3.Lerp(currScale, target3, Time.unscaledDeltaTime * smoothing);

                            landscapeNoButton.transform.localScale = Vector3.Lerp(currScale, target3, Time.unscaledDeltaTime * smoothing);
                        }
                        else
                        {
                            float target = rightProg;

                            target = Mathf.Clamp01((target - minProgress) / (1f - minProgress));

                            Vector3 currScale = portraitYesButton.transform.localScale;

                            Vector3 target3 = Vector3.one;
                            if (target > minProgress)
                                target3 = Vector3.one * (target * animScale + 1f);

                            portraitYesButton.transform.localScale = Vector3.Lerp(currScale, target3, Time.unscaledDeltaTime * smoothing);

                            landscapeYesButton.transform.localScale = Vector3.Lerp(currScale, target3, Time.unscaledDeltaTime * smoothing);
                        }

                        // In horizontal mode the hold counts only while either hand is at full
                        // progress (1 or more); anything less resets it.
                        if (leftProg >= 1f || rightProg >= 1f)
                        {
                            timeHeld += Time.unscaledDeltaTime;
                        }
                        else
                        {
                            timeHeld = 0f;
                        }

                        if (selectNo)
                        {
                            progressImagePortraitNo.fillAmount = timeHeld / holdDuration;
                            progressImagePortraitYes.fillAmount = 0f;

                            progressImageLandscapeNo.fillAmount = timeHeld / holdDuration;
                            progressImageLandscapeYes.fillAmount = 0f;
                        }
                        else
                        {
                            progressImagePortraitYes.fillAmount = timeHeld / holdDuration;
                            progressImagePortraitNo.fillAmount = 0f;

                            progressImageLandscapeYes.fillAmount = timeHeld / holdDuration;
                            progressImageLandscapeNo.fillAmount = 0f;
                        }



                        // Past 0.3 s, both orientations get the Select trigger and the chosen
                        // side's portrait Button gets a delayed onClick; the hold and arming are
                        // then reset.
                        if (timeHeld > holdDuration)
                        {
                            if (selectNo)
                            {
                                portraitNoAnimator.SetTrigger("Select");
                                landscapeNoAnimator.SetTrigger("Select");
                                StartCoroutine(InvokeDelayed(portraitNo));
                            }
                            else
                            {
                                portraitYesAnimator.SetTrigger("Select");
                                landscapeYesAnimator.SetTrigger("Select");
                                StartCoroutine(InvokeDelayed(portraitYes));
                            }

                            timeHeld = 0f;
                            active = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also reports true after the automatic switch to vertical mode.
        /// </summary>
        public bool IsVertical()
        {
            return vertical;
        }

        /// <summary>
        /// Only marks the next button reveal for relabelling, and only when at least two difficulty
        /// levels exist; ShowButtonsDelayed relies on this when it reads indexes 0 and 1.
        /// </summary>
        public void SetDifficultyNames()
        {
            if (MibevikData.Instance.DifficultyLevels.Count > 1)
                setDifficultyNames = true;
        }

        /// <summary>
        /// Opens or reopens the question. It rebuilds the layout for the current screen aspect,
        /// resets state, stores the clip key, activates the object and starts the reveal and audio
        /// coroutines. Passing vertical places the buttons directly at the vertical anchors instead
        /// of waiting for the switch.
        /// </summary>
        public void EnableWithQuestion(string question, string audioClip, bool playInstructions = true, bool vertical = false)
        {
            if (switchNotificationPortrait != null)
                switchNotificationPortrait.enabled = false;
            if (switchNotificationLandscape != null)
                switchNotificationLandscape.enabled = false;


            float screenAspect = (float)Screen.width / (float)Screen.height;
            if (screenAspect > 1f)
            {
                // landscape
                portraitBox.SetActive(false);
                landscapeBox.SetActive(true);

                questionPortrait.enabled = false;
                questionLandscape.enabled = true;

                // All four buttons start hidden; ShowButtonsDelayed reveals only the current
                // orientation's pair 0.05 s later.
                portraitYesButton.SetActive(false);
                portraitNoButton.SetActive(false);
                landscapeYesButton.SetActive(false);
                landscapeNoButton.SetActive(false);

                questionLandscape.text = question;

                progressImagePortraitYes.fillAmount = 0f;
                progressImagePortraitNo.fillAmount = 0f;
                progressImageLandscapeYes.fillAmount = 0f;
                progressImageLandscapeNo.fillAmount = 0f;

                // Buttons are placed by moving and scaling their parents to the horizontal
                // anchors, while the buttons' own scale, which Update eases, is reset to 1.
                landscapeYesButton.transform.parent.position = positionLandscapeHorizontalYes.position;
                landscapeNoButton.transform.parent.position = positionLandscapeHorizontalNo.position;

                landscapeYesButton.transform.parent.localScale = positionLandscapeHorizontalYes.localScale;
                landscapeNoButton.transform.parent.localScale = positionLandscapeHorizontalNo.localScale;

                landscapeYesButton.transform.localScale = Vector3.one;
                landscapeNoButton.transform.localScale = Vector3.one;
            }
            else
            {
                // portrait
                portraitBox.SetActive(true);
                landscapeBox.SetActive(false);

                questionPortrait.enabled = true;
                questionLandscape.enabled = false;

                landscapeYesButton.SetActive(false);
                landscapeNoButton.SetActive(false);
                portraitYesButton.SetActive(false);
                portraitNoButton.SetActive(false);

                questionPortrait.text = question;

                progressImagePortraitYes.fillAmount = 0f;
                progressImagePortraitNo.fillAmount = 0f;
                progressImageLandscapeYes.fillAmount = 0f;
                progressImageLandscapeNo.fillAmount = 0f;

                portraitYesButton.transform.parent.position = positionPortraitHorizontalYes.position;
                portraitNoButton.transform.parent.position = positionPortraitHorizontalNo.position;

                portraitYesButton.transform.parent.localScale = positionPortraitHorizontalYes.localScale;
                portraitNoButton.transform.parent.localScale = positionPortraitHorizontalNo.localScale;

                portraitYesButton.transform.localScale = Vector3.one;
                portraitNoButton.transform.localScale = Vector3.one;
            }

            // In vertical mode the parents in both orientations move to the vertical anchors,
            // overriding the horizontal placement above.
            this.vertical = vertical;
            if (vertical)
            {
                // Portrait
                portraitYesButton.transform.parent.position = positionPortraitVerticalYes.position;
                portraitNoButton.transform.parent.position = positionPortraitVerticalNo.position;

                portraitYesButton.transform.parent.localScale = positionPortraitVerticalYes.localScale;
                portraitNoButton.transform.parent.localScale = positionPortraitVerticalNo.localScale;

                // Landscape
                landscapeYesButton.transform.parent.position = positionLandscapeVerticalYes.position;
                landscapeNoButton.transform.parent.position = positionLandscapeVerticalNo.position;

                landscapeYesButton.transform.parent.localScale = positionLandscapeVerticalYes.localScale;
                landscapeNoButton.transform.parent.localScale = positionLandscapeVerticalNo.localScale;

                // Show hand raise images
                if (rightOnTop)
                {
                    // The bottom button's hand image shows a lowered hand, and it is mirrored on x
                    // when Yes is at the bottom.
                    landscapeNoHandRaise.sprite = handLowerSprite;
                    landscapeNoHandRaise.transform.localScale = Vector3.one;

                    portraitNoHandRaise.sprite = handLowerSprite;
                    portraitNoHandRaise.transform.localScale = Vector3.one;
                }
                else
                {
                    Vector3 newScale = new Vector3(-1f, 1f, 1f);

                    landscapeYesHandRaise.sprite = handLowerSprite;
                    landscapeYesHandRaise.transform.localScale = newScale;

                    portraitYesHandRaise.sprite = handLowerSprite;
                    portraitYesHandRaise.transform.localScale = newScale;
                }
            }
            else
            {
                // hand raise
                Vector3 newScale = new Vector3(-1f, 1f, 1f);

                // Horizontal mode uses the raised sprite on both images, with the No image
                // mirrored on x.
                landscapeNoHandRaise.transform.localScale = newScale;
                landscapeNoHandRaise.sprite = handrRaisedSprite;

                portraitNoHandRaise.transform.localScale = newScale;
                portraitNoHandRaise.sprite = handrRaisedSprite;

                landscapeYesHandRaise.transform.localScale = Vector3.one;
                landscapeYesHandRaise.sprite = handrRaisedSprite;

                portraitYesHandRaise.transform.localScale = Vector3.one;
                portraitYesHandRaise.sprite = handrRaisedSprite;

            }

            // active starts false, so a hand must drop or 2 s must pass before anything can be
            // selected; selection keeps its previous value.
            selectionDone = false;

            timedOut = false;
            active = false;

            timer = 0f;

            clipPath = audioClip;

            // The object must be active before StartCoroutine, because Unity cannot start
            // coroutines on an inactive GameObject.
            gameObject.SetActive(true);

            // Passes the same aspect decision, so the revealed buttons match the layout set above.
            StartCoroutine(ShowButtonsDelayed(screenAspect > 1f));

            if (playInstructions)
                StartCoroutine(PlayInstructions());
            else
                StartCoroutine(PlayQuestion());
        }

        /// <summary>
        /// Records Yes; deactivating the object then stops Update and any running coroutines of
        /// this component.
        /// </summary>
        public void AnswerYes()
        {
            selectionDone = true;
            selection = true;
            gameObject.SetActive(false);
        }

        public void AnswerNo()
        {
            selectionDone = true;
            selection = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits 0.05 s of real time after everything was hidden, then shows the current
        /// orientation's buttons and sets their Show animator flag.
        /// </summary>
        private IEnumerator ShowButtonsDelayed(bool landscape)
        {
            yield return new WaitForSecondsRealtime(.05f);

            if (landscape)
            {
                landscapeYesButton.SetActive(true);
                landscapeNoButton.SetActive(true);
                landscapeYesAnimator.SetBool("Show", true);
                landscapeNoAnimator.SetBool("Show", true);
            }
            else
            {
                portraitYesButton.SetActive(true);
                portraitNoButton.SetActive(true);
                portraitYesAnimator.SetBool("Show", true);
                portraitNoAnimator.SetBool("Show", true);
            }

            if (setDifficultyNames)
            {
                // Set the difficulty names on buttons
                yield return null;

                // Level 0's name goes on the No button and level 1's on the Yes button. Names
                // equal to the four built-in defaults are replaced by the English text below
                // whenever currentLanguageID is not 1.
                string diffNameYes = MibevikData.Instance.DifficultyLevels[0].name;
                string diffNameNo = MibevikData.Instance.DifficultyLevels[1].name;

                // Make sure the correct language is set for default difficulties
                if (diffNameYes == "Vaikea" && LocalizationManager.instance.currentLanguageID != 1)
                    diffNameYes = "Hard";
                if (diffNameNo == "Helppo" && LocalizationManager.instance.currentLanguageID != 1)
                    diffNameNo = "Easy";
                if (diffNameYes == "Nopea" && LocalizationManager.instance.currentLanguageID != 1)
                    diffNameYes = "Fast";
                if (diffNameNo == "Hidas" && LocalizationManager.instance.currentLanguageID != 1)
                    diffNameNo = "Slow";

                if (landscape)
                {
                    // The true argument lets GetComponentInChildren find the label even on an
                    // inactive child.
                    landscapeYesButton.GetComponentInChildren<TextMeshProUGUI>(true).text = diffNameNo;
                    landscapeNoButton.GetComponentInChildren<TextMeshProUGUI>(true).text = diffNameYes;
                }
                else
                {
                    portraitYesButton.GetComponentInChildren<TextMeshProUGUI>(true).text = diffNameNo;
                    portraitNoButton.GetComponentInChildren<TextMeshProUGUI>(true).text = diffNameYes;
                }

                // Cleared so the relabelling happens once per SetDifficultyNames call.
                setDifficultyNames = false;
            }
        }

        /// <summary>
        /// Plays the generic instruction voice, waits 5 s of scaled time, then plays the question
        /// clip if one was given; PlayQuestion waits only 0.5 s first.
        /// </summary>
        private IEnumerator PlayInstructions()
        {
            AudioController.instance.PlayLocalizedVoice("QuestionInstructions");
            yield return new WaitForSeconds(5f);
            if (clipPath != null && clipPath.Length > 0)
            {
                AudioController.instance.PlayLocalizedVoice(clipPath);
            }
        }

        private IEnumerator PlayQuestion()
        {
            yield return new WaitForSeconds(.5f);
            if (clipPath != null && clipPath.Length > 0)
            {
                AudioController.instance.PlayLocalizedVoice(clipPath);
            }
        }

        /// <summary>
        /// Over 0.5 s of scaled time, using a local timer separate from the field, lerps both
        /// orientations' button parents from the horizontal to the vertical anchors. It also lerps
        /// their scale when scaleButtons is set, then snaps the positions to the vertical anchors.
        /// </summary>
        private IEnumerator SwitchToVertical()
        {
            float moveTime = .5f;
            float timer = 0f;
            while (timer < moveTime)
            {
                timer += Time.deltaTime;

                // Portrait
                portraitYesButton.transform.parent.position = Vector3.Lerp(positionPortraitHorizontalYes.position, positionPortraitVerticalYes.position, timer / moveTime);
                portraitNoButton.transform.parent.position = Vector3.Lerp(positionPortraitHorizontalNo.position, positionPortraitVerticalNo.position, timer / moveTime);

                // Landscape
                landscapeYesButton.transform.parent.position = Vector3.Lerp(positionLandscapeHorizontalYes.position, positionLandscapeVerticalYes.position, timer / moveTime);
                landscapeNoButton.transform.parent.position = Vector3.Lerp(positionLandscapeHorizontalNo.position, positionLandscapeVerticalNo.position, timer / moveTime);

                if (scaleButtons)
                {
                    // Portrait
                    portraitYesButton.transform.parent.localScale = Vector3.Lerp(positionPortraitHorizontalYes.localScale, positionPortraitVerticalYes.localScale, timer / moveTime);
                    portraitNoButton.transform.parent.localScale = Vector3.Lerp(positionPortraitHorizontalNo.localScale, positionPortraitVerticalNo.localScale, timer / moveTime);

                    // Landscape
                    landscapeYesButton.transform.parent.localScale = Vector3.Lerp(positionLandscapeHorizontalYes.localScale, positionLandscapeVerticalYes.localScale, timer / moveTime);
                    landscapeNoButton.transform.parent.localScale = Vector3.Lerp(positionLandscapeHorizontalNo.localScale, positionLandscapeVerticalNo.localScale, timer / moveTime);
                }

                yield return null;
            }

            portraitYesButton.transform.parent.position = positionPortraitVerticalYes.position;
            portraitNoButton.transform.parent.position = positionPortraitVerticalNo.position;

            landscapeYesButton.transform.parent.position = positionLandscapeVerticalYes.position;
            landscapeNoButton.transform.parent.position = positionLandscapeVerticalNo.position;

            // Show hand raise images
            if (rightOnTop)
            {
                // Sets up the hand images the same way as EnableWithQuestion's vertical branch,
                // then hides both notification labels.
                landscapeNoHandRaise.sprite = handLowerSprite;
                landscapeNoHandRaise.transform.localScale = Vector3.one;

                portraitNoHandRaise.sprite = handLowerSprite;
                portraitNoHandRaise.transform.localScale = Vector3.one;
            }
            else
            {
                Vector3 newScale = new Vector3(-1f, 1f, 1f);

                landscapeYesHandRaise.sprite = handLowerSprite;
                landscapeYesHandRaise.transform.localScale = newScale;

                portraitYesHandRaise.sprite = handLowerSprite;
                portraitYesHandRaise.transform.localScale = newScale;
            }

            if (switchNotificationLandscape != null)
                switchNotificationLandscape.enabled = false;
            if (switchNotificationPortrait != null)
                switchNotificationPortrait.enabled = false;

            // Records in the shared MibevikData that vertical selection was used.
            MibevikData.Instance.verticalSelection = true;
        }

        /// <summary>
        /// Moves the portrait button parents from the vertical anchors back to the horizontal ones
        /// over 0.5 s, then snaps the final positions.
        /// </summary>
        private IEnumerator SwitchToHorizontal()
        {
            float moveTime = .5f;
            float timer = 0f;
            while (timer < moveTime)
            {
                timer += Time.deltaTime;

                // Portrait
                portraitYesButton.transform.parent.position = Vector3.Lerp(positionPortraitVerticalYes.position, positionPortraitHorizontalYes.position, timer / moveTime);
                portraitNoButton.transform.parent.position = Vector3.Lerp(positionPortraitVerticalNo.position, positionPortraitHorizontalNo.position, timer / moveTime);

                if (scaleButtons)
                {
                    // Portrait
                    portraitYesButton.transform.parent.localScale = Vector3.Lerp(positionPortraitVerticalYes.localScale, positionPortraitHorizontalYes.localScale, timer / moveTime);
                    portraitNoButton.transform.parent.localScale = Vector3.Lerp(positionPortraitVerticalNo.localScale, positionPortraitHorizontalNo.localScale, timer / moveTime);
                }

                yield return null;
            }

            portraitYesButton.transform.parent.position = positionPortraitHorizontalYes.position;
            portraitNoButton.transform.parent.position = positionPortraitHorizontalNo.position;

            landscapeYesButton.transform.parent.position = positionLandscapeVerticalYes.position;
            landscapeNoButton.transform.parent.position = positionLandscapeVerticalNo.position;
        }

        /// <summary>
        /// The 0.2 s real-time pause falls between setting the Select trigger and running the
        /// button's onClick listeners.
        /// </summary>
        private IEnumerator InvokeDelayed(Button button)
        {
            float delay = .2f;
            yield return new WaitForSecondsRealtime(delay);
            button.onClick.Invoke();
        }

        /// <summary>
        /// Empty, because Update polls gesture progress each frame instead of reacting to these
        /// callbacks.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
