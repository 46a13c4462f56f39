/*
 * Drives the tempo meter's fill images for two exercise modes. In Squat mode, FillStart records a
 * player and an obstacle, and Update fills a single image as the squared distance between them
 * shrinks; once they are close, Update drains the image quickly. In Paddle mode, Update runs a
 * timed rise-and-fall cycle on one side image and switches sides after each full cycle.
 * SetGamemode picks which images are visible and clears their fills, and GetFill reports the
 * current fill for the active mode, with Walk and any other mode reporting zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UITempoMeter : MonoBehaviour
    {
        public Image fillBase;
        public Image fillImageSingle;
        public Image fillImageLeft;
        public Image fillImageRight;

        public Game gamemode;

        /// <summary>
        /// FillStart sets these; a null obstacle means no squat approach is in progress, so Update
        /// takes the drain branch.
        /// </summary>
        private Transform player = null;
        private Transform obstacle = null;
        /// <summary>
        /// Squared distance at FillStart, used as the denominator so the squat fill runs from 0 at
        /// the start to 1 on arrival.
        /// </summary>
        private float startDistance = 0;

        /// <summary>
        /// Rate at which tempFill grows per second in both paddle phases.
        /// </summary>
        private readonly float paddleSpeed = 0.75f;
        /// <summary>
        /// Paddle cycle state: filling picks the rising or falling phase, right picks the side
        /// image, paddleFill is the shown 0..1 value, and tempFill is the phase's accumulated
        /// input, reset at each phase change.
        /// </summary>
        private bool filling = true;
        private bool right = true;
        private float paddleFill = 0;
        private float tempFill = 0;

        private void OnEnable()
        {
            // Forced so the visibility set by the inspector-assigned mode is applied on enable,
            // even though the mode is unchanged.
            SetGamemode(gamemode, true);
        }

        void Update()
        {
            switch (gamemode)
            {
                case Game.Squat:
                    if (obstacle) // squat
                    {
                        float fill = (obstacle.position - player.position).sqrMagnitude;
                        // The squared distance is compared directly, so arrival means closer than
                        // about 0.316 units.
                        if (fill < 0.1f)
                        {
                            obstacle = null;
                            fill = 0;
                        }
                        // Example: startDistance 4 and current squared distance 1 give a fill of
                        // 0.75. Image clamps fillAmount to 0..1, so moving farther than the start
                        // distance shows empty.
                        fillImageSingle.fillAmount = 1 - fill / startDistance;
                    }
                    else if (fillImageSingle.fillAmount > 0)
                    {
                        // At 8 per second, a full image drains in about 0.125 s.
                        fillImageSingle.fillAmount -= Time.deltaTime * 8;    // sqauts make more fill back to the point than paddle rotation
                    }
                    break;
                case Game.Paddle:   // paddle

                    if (filling)
                    {
                        tempFill += Time.deltaTime * paddleSpeed;
                        // Atan(tempFill * 1.6) passes 1 when tempFill exceeds about 0.973, which
                        // at 0.75 per second takes about 1.3 s; the curve rises fast and then
                        // slows.
                        paddleFill = Mathf.Atan(tempFill * 1.6f);
                        if (paddleFill > 1)
                        {
                            paddleFill = 1;
                            tempFill = 0;
                            filling = false;
                        }
                    }
                    else
                    {
                        tempFill += Time.deltaTime * paddleSpeed;
                        // The falling phase mirrors the rise and reaches 0 at the same tempFill,
                        // so it also lasts about 1.3 s.
                        paddleFill = 1 - Mathf.Atan(tempFill * 1.6f);
                        if (paddleFill < 0)
                        {
                            paddleFill = 0;
                            tempFill = 0;
                            filling = true;
                            // The side flips only after a fall completes, so each side gets a full
                            // rise and fall of about 2.6 s.
                            right = !right;
                        }
                    }
                    if (right)
                    {
                        fillImageRight.fillAmount = paddleFill;
                    }
                    else
                    {
                        fillImageLeft.fillAmount = paddleFill;
                    }
                    break;
            }
        }

        /// <summary>
        /// Squat reads back the image, which Update drives, while Paddle returns the internal value
        /// regardless of which side it is shown on.
        /// </summary>
        public float GetFill()
        {
            switch (gamemode)
            {
                case Game.Squat:
                    return fillImageSingle.fillAmount;
                case Game.Walk:
                    return 0;
                case Game.Paddle:
                    return paddleFill;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unless force is set, the call does nothing when the mode is unchanged. The Paddle branch
        /// shows only the left and right images; the fallback for any other mode hides all four.
        /// </summary>
        public void SetGamemode(Game gamemode, bool force = false)
        {
            if (this.gamemode == gamemode && !force)
            {
                return;
            }

            // Clears fills before visibility changes, so a newly shown image never starts with a
            // stale value.
            EmptyImageFills();  // clear image fills so no old values linger

            if (gamemode == Game.Paddle)
            {
                fillBase.enabled = false;
                fillImageSingle.enabled = false;
                fillImageRight.enabled = true;
                fillImageLeft.enabled = true;
            }
            else if (gamemode == Game.Squat)
            {
                fillBase.enabled = true;
                fillImageSingle.enabled = true;
                fillImageRight.enabled = false;
                fillImageLeft.enabled = false;
            }
            else
            {
                fillBase.enabled = false;
                fillImageSingle.enabled = false;
                fillImageRight.enabled = false;
                fillImageLeft.enabled = false;
            }

            // Stored last so the early-return check compares the request against the previous
            // mode.
            this.gamemode = gamemode;
        }

        public void FillStart(Transform player, Transform obstacle)
        {
            if (player == null || obstacle == null)
            {
                Debug.LogError("UITempoMeter: Error starting fill. Player or obstacle null");
                return;
            }
            // Stored squared, matching the sqrMagnitude that Update divides by, so the ratio is
            // consistent; the fill begins on the next Update only while in Squat mode.
            startDistance = (obstacle.position - player.position).sqrMagnitude;
            this.player = player;
            this.obstacle = obstacle;
        }

        private void EmptyImageFills()
        {
            // Each image is null-checked because this runs from OnEnable via SetGamemode; fillBase
            // is never cleared here.
            if (fillImageSingle)
            {
                fillImageSingle.fillAmount = 0;
            }
            if (fillImageLeft)
            {
                fillImageLeft.fillAmount = 0;
            }
            if (fillImageRight)
            {
                fillImageRight.fillAmount = 0;
            }
        }
    }
}
