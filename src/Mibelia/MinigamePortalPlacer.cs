/*
 * Places the minigame portal on newly generated track segments. It listens to the TrackGenerator's
 * segment-add event and counts segments since the last placement. Once that count reaches
 * minigameSegmentGap and play time exceeds 12 seconds, it moves the portal onto a Walk, Bridge or
 * River spline and re-arms it through MinigameLoader. Each successful placement widens the gap by
 * two. ResetPlacer restores the starting gap and aborts any running minigame.
 */
using Dreamteck.Splines;
using PriteFen;
using System.Collections;
using UnityEngine;

namespace Mibelia
{
    public class MinigamePortalPlacer : MonoBehaviour
    {
        public MinigameLoader minigameLoader;
        public SplinePositioner positioner;
        public int segmentsAfterMinigame;
        public int minigameSegmentGap = 3;

        private TrackGenerator generator;
        private ScoreController scoreController;
        int startMinigameSegmentGap;

        void Start()
        {
            generator = FindObjectOfType<TrackGenerator>();
            if(generator) generator.onSegmentAdd += new TrackGenerator.OnSegmentAdd(OnTrackSegmentAdd);
            scoreController = FindObjectOfType<ScoreController>();
            if(MibevikData.Instance.exercises != null)
            {
                // In prescribed-exercise mode the first portal can appear after a single segment.
                minigameSegmentGap = 1;
            }
            // This is saved so ResetPlacer can restore the gap after placements have widened it.
            startMinigameSegmentGap = minigameSegmentGap;
        }

        void OnDestroy()
        {
            if(generator) generator.onSegmentAdd -= new TrackGenerator.OnSegmentAdd(OnTrackSegmentAdd);
        }

        public void DisablePlacer()
        {
            minigameLoader.HideParticles();
            GetComponent<Collider>().enabled = false;
            enabled = false;
        }

        public void EnablePlacer()
        {
            minigameLoader.ShowParticles();
            GetComponent<Collider>().enabled = true;
            enabled = true;
        }

        public void ResetPlacer()
        {
            StopAllCoroutines();

            segmentsAfterMinigame = 0;
            minigameSegmentGap = startMinigameSegmentGap;
            minigameLoader.UnloadMinigame();
            minigameLoader.ResetPortal();
            minigameLoader.HideParticles();

            // This guarantees the tutorial on the next minigame, although LoadAsyncScene sets the
            // flag again before the game starts.
            minigameLoader.showTutorial = true;
        }
        public void OnTrackSegmentAdd(SplineComputer spline)
        {
            segmentsAfterMinigame++;
            if(segmentsAfterMinigame >= minigameSegmentGap)
            {
                if(scoreController == null || scoreController.GetPlayTime() > 12f)
                {
                    if(minigameSegmentGap == 1)
                    {
                        // When the gap is 1, an early segment waits in DelayedPlace until the
                        // portal is no longer active. From the third segment on, placement happens
                        // immediately and cancels any pending wait.
                        if(segmentsAfterMinigame < 3)
                        {
                            StopAllCoroutines();
                            StartCoroutine(DelayedPlace(spline));
                        }
                        else
                        {
                            StopAllCoroutines();
                            PlaceOnSpline(spline);
                        }

                    }
                    else
                    {
                        PlaceOnSpline(spline);
                    }
                }
            }
        }

        public void PlaceOnSpline(SplineComputer spline)
        {
            // When benches are enabled, no portal is placed at all.
            if(MibevikData.Difficulty.enableBenches)
            {
                return;
            }
            bool updated = false;
            // Only Walk, Bridge and River splines take the portal, each at its own fraction along
            // the spline. Any other spline leaves the counter and gap unchanged, so the next
            // segment tries again.
            if(spline.gameObject.name.Contains("Walk"))
            {
                positioner.computer = spline;
                positioner.SetPercent(0.05, false);
                segmentsAfterMinigame = 0;
                minigameLoader.ResetPortal();
                updated = true;
            }
            else if(spline.gameObject.name.Contains("Bridge"))
            {
                positioner.computer = spline;
                positioner.SetPercent(0.4, false);
                segmentsAfterMinigame = 0;
                minigameLoader.ResetPortal();
                updated = true;
            }
            else if(spline.gameObject.name.Contains("River"))
            {
                positioner.computer = spline;
                positioner.SetPercent(0.04, false);
                segmentsAfterMinigame = 0;
                minigameLoader.ResetPortal();
                updated = true;
            }

            if(updated)
            {
                // The gap grows with each placement; for example, a gap of 3 means the next portal
                // needs 5 segments, and the one after that needs 7.
                minigameSegmentGap += 2;
            }
        }

        IEnumerator DelayedPlace(SplineComputer spline)
        {
            WaitForSeconds wait = new WaitForSeconds(0.25f);
            // This polls every quarter second until the portal is no longer active.
            while(minigameLoader.IsPortalActive())
            {
                yield return wait;
            }

            PlaceOnSpline(spline);
        }
    }
}
