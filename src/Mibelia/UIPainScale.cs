/*
 * Lets the player pick a pain level from 0 to 10 among eleven images, by mouse on wide screens or
 * by pointing with a tracked hand on tall ones. Start builds the image arrays and picks the layout
 * from the aspect ratio. Update turns the wrist position from GestureManager's pose into a level,
 * damps small jitter, commits after a two-second hold, and deactivates a second later. The result
 * lands in selectedPainLevel, which is -1 until a pick.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIPainScale : MonoBehaviour
    {
        public GameObject layoutLandscape;
        public GameObject layoutPortrait;
        public GameObject layoutPortraitLeft;
        public GameObject layoutPortraitRight;

        public Image[] painImagesLandscape;
        public Image[] painImagesPortrait;

        public Image ringSelectImage;
        public GameObject poseView;

        public TextMeshProUGUI debugText;
        public TextMeshProUGUI handText;
        private float minX = -0.3f;
        private float maxX = 0.3f;
        private float minY = 1.1f;
        private float maxY = 1.9f;

        private int currentPainLevel = -1;
        private float painSelectDuration = 2.0f;
        private float painSelectedTime = 0.0f;
        private float closeTimer;
        private bool landscape = true;
        private bool selecting = true;

        public int selectedPainLevel = -1;
        public bool useMouse = true;

        private void Start()
        {
            // Interleaves the two portrait columns: even levels come from the left column and odd
            // levels from the right, each starting at its second Image. The left column therefore
            // needs at least seven Images and the right six.
            painImagesPortrait = new Image[11];

            var imgL = layoutPortraitLeft.GetComponentsInChildren<Image>();
            var imgR = layoutPortraitRight.GetComponentsInChildren<Image>();

            int idxL = 1;
            int idxR = 1;
            for (int i = 0; i < painImagesPortrait.Length; i++)
            {
                if (i % 2 == 0)
                {
                    painImagesPortrait[i] = imgL[idxL];
                    idxL++;
                }
                else
                {
                    painImagesPortrait[i] = imgR[idxR];
                    idxR++;
                }
            }

            var images = layoutLandscape.GetComponentsInChildren<Image>();
            painImagesLandscape = new Image[11];
            // Copies eleven images starting at the second one, so the landscape layout needs at
            // least twelve Images.
            System.Array.Copy(images, 1, painImagesLandscape, 0, 11); // Skip slider

            // Check aspect ratio
            if (((float)Screen.width / (float)Screen.height) > 1.0f)
            {
                // A 1920 by 1080 screen (ratio 1.78) takes this mouse branch; square and tall
                // screens use hand tracking.
                useMouse = true;
                landscape = true;
                layoutLandscape.SetActive(true);
                layoutPortrait.SetActive(false);
                layoutPortraitLeft.SetActive(false);
                layoutPortraitRight.SetActive(false);
            }
            else
            {
                // layoutPortrait itself is not switched here; only its left and right columns are
                // enabled.
                useMouse = false;
                landscape = false;
                layoutLandscape.SetActive(false);
                layoutPortraitLeft.SetActive(true);
                layoutPortraitRight.SetActive(true);
            }

            if (useMouse)
            {
                ringSelectImage.gameObject.SetActive(false);
                handText.text = "USE MOUSE TO SELECT";
                Cursor.visible = true;
            }
            else
            {
                ringSelectImage.gameObject.SetActive(true);
                if (MibevikData.Instance.trainLeftSide)
                    handText.text = "USE RIGHT HAND TO SELECT";
                else
                    handText.text = "USE LEFT HAND TO SELECT";
            }
        }

        private void OnEnable()
        {
            if (!handText)
                return;

            // The prompt names the hand opposite the trained side; mouse mode then overrides it.
            if (MibevikData.Instance.trainLeftSide)
            {
                handText.text = "USE RIGHT HAND TO SELECT";
            }
            else
            {
                handText.text = "USE LEFT HAND TO SELECT";
            }

            if (useMouse)
            {
                ringSelectImage.gameObject.SetActive(false);
                handText.text = "USE MOUSE TO SELECT";
                Cursor.visible = true;
            }
        }

        private void Update()
        {
            // Stays true until a hand pick completes or the mouse picks; only StartPainSelection
            // sets it back.
            if (selecting)
            {
                // Detect pain level we're pointing at
                if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null)
                {
                    Vector3 wristJoint = Vector3.zero;
                    if (MibevikData.Instance.trainLeftSide)
                    {
                        wristJoint = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3(); // Right hand
                    }
                    else
                    {
                        wristJoint = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3(); // Left hand
                    }

                    int selectedLevel = -1;
                    if (landscape)
                    {
                        // Landscape maps wrist x from -0.3 to 0.3 onto 0 to 11 by truncation. For
                        // example, x 0.05 gives 0.35 / 0.6 * 11 = 6.4, so level 6, and x at 0.3 or
                        // beyond gives 11, clamped to 10. A wrist at or below 0.7 clears the pick.
                        if (wristJoint.y > 0.7f)
                        {
                            selectedLevel = (int)(Mathf.Clamp01((wristJoint.x - minX) / (maxX - minX)) * 11);
                        }
                        else
                        {
                            SelectPain(-1);
                        }

                        if (selectedLevel == 11)
                            selectedLevel = 10;
                    }
                    else
                    {
                        if (wristJoint.y > (minY - 0.05))
                        {
                            float painThreshold;

                            if (MibevikData.Instance.trainLeftSide)
                                painThreshold = 0.3f;
                            else
                                painThreshold = -0.3f;

                            // Height maps inversely over 1.1 to 1.9, tracked only above 1.05. For
                            // example, y 1.5 gives (1 - 0.5) * 11 = 5.5, so level 5, and y 1.1
                            // gives 11, clamped to 10.
                            selectedLevel = (int)((1 - Mathf.Clamp01((wristJoint.y - minY) / (maxY - minY))) * 11);
                            
                            // The wrist's side of painThreshold picks the column: past it, only
                            // odd levels (the right column's images) are accepted; otherwise only
                            // even ones. A level from the wrong column keeps the current level.
                            if (wristJoint.x > painThreshold)
                            {
                                if (selectedLevel % 2 != 1)
                                {
                                    selectedLevel = currentPainLevel;
                                }
                            }
                            else
                            {
                                if (selectedLevel % 2 != 0)
                                {
                                    selectedLevel = currentPainLevel;
                                }
                            }
                        }
                        else
                        {
                            SelectPain(-1);
                        }

                        if (selectedLevel >= 11)
                            selectedLevel = 10;
                    }

                    // For the first 0.75 s on a level, any change switches. After that, a
                    // neighbouring level is ignored: a hand held on 5 for a second that drifts to
                    // 6 stays on 5, while a jump to 7 switches and restarts the hold.
                    if (painSelectedTime < 0.75f) {
                        if (selectedLevel != currentPainLevel) {
                            SelectPain(selectedLevel);
                        }
                    } else if (selectedLevel != currentPainLevel && selectedLevel != (currentPainLevel + 1) && selectedLevel != (currentPainLevel - 1)) {
                        SelectPain(selectedLevel);
                    }

                    debugText.text = string.Format("Hand x: {0}\nHand y: {1}\nPain level: {2}\nSelected time: {3}",
                        wristJoint.x.ToString("0.00"), wristJoint.y.ToString("0.00"), selectedLevel.ToString(), painSelectedTime.ToString("0.0"));
                }

                if (currentPainLevel >= 0)
                {
                    painSelectedTime += Time.deltaTime;
                    // The ring fills over painSelectDuration; at 2 s the ratio reaches 1 and the
                    // level is committed.
                    ringSelectImage.fillAmount = (painSelectedTime / painSelectDuration);

                    if ((painSelectedTime / painSelectDuration) >= 1.0f)
                    {
                        selecting = false;
                        if (landscape)
                        {
                            selectedPainLevel = currentPainLevel;
                        }
                        else
                        {
                            // Portrait indices rise as the hand goes down, so the stored value is
                            // flipped: index 0, the highest reach, is stored as 10.
                            selectedPainLevel = 10 - currentPainLevel;
                        }
                    }
                }
            }
            else
            {
                // Fade out
                closeTimer += Time.deltaTime;
                // Waits one second after the commit, then hides the panel; closeTimer is reset
                // only in StartPainSelection.
                if (closeTimer > 1.0f)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        public void MouseSelectPain(int level)
        {
            selecting = false;
            // The mouse value is stored as given, without the portrait flip, and the panel hides
            // at once.
            selectedPainLevel = level;

            Cursor.visible = false;
            gameObject.SetActive(false);
        }

        public void StartPainSelection()
        {
            selecting = true;
            ringSelectImage.fillAmount = 0.0f;
            selectedPainLevel = -1;
            closeTimer = 0.0f;
            SelectPain(-1);
        }

        private void SelectPain(int level)
        {
            // In mouse mode nothing is highlighted, so currentPainLevel stays -1, the hold timer
            // never runs, and only MouseSelectPain ends the pick.
            if (useMouse)
            {
                return;
            }

            if (painImagesPortrait == null || painImagesPortrait.Length == 0 || painImagesLandscape == null || painImagesPortrait.Length == 0)
                return;

            // Clearing a pick greys the landscape image at the old index, resets the hold and
            // hides the ring.
            if (level < 0 && currentPainLevel >= 0)
            {
                painImagesLandscape[currentPainLevel].color = new Color(0.9f, 0.9f, 0.9f);
                currentPainLevel = level;
                painSelectedTime = 0.0f;
                ringSelectImage.fillAmount = 0.0f;
                ringSelectImage.enabled = false;
                return;
            }

            // Also reached for -1 when nothing was selected; no image then matches, so every image
            // is greyed.
            ringSelectImage.enabled = true;
            currentPainLevel = level;
            painSelectedTime = 0.0f;

            if (landscape)
            {
                for (int i = 0; i < painImagesLandscape.Length; i++)
                {
                    if (i == level)
                    {
                        // Colors run from yellow at level 0 to red at 10, with level 5 getting the
                        // halfway blend.
                        painImagesLandscape[i].color = Color.Lerp(Color.yellow, Color.red, (float)i / (10.0f));

                        ringSelectImage.rectTransform.position = painImagesLandscape[i].rectTransform.position;
                        ringSelectImage.fillAmount = 0.0f;
                    }
                    else
                    {
                        painImagesLandscape[i].color = new Color(0.9f, 0.9f, 0.9f);
                    }
                }
            }
            else
            {
                for (int i = 0; i < painImagesPortrait.Length; i++)
                {
                    if (i == level)
                    {
                        // Color.Lerp clamps its factor, so index 0 is red, index 2 is halfway and
                        // indices 4 to 10 are plain yellow.
                        painImagesPortrait[i].color = Color.Lerp(Color.red, Color.yellow, (float)i / (4.0f));

                        ringSelectImage.rectTransform.position = painImagesPortrait[i].rectTransform.position;
                        ringSelectImage.fillAmount = 0.0f;
                    }
                    else
                    {
                        painImagesPortrait[i].color = new Color(0.9f, 0.9f, 0.9f);
                    }
                }
            }
        }
    }
}
