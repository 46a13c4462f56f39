/*
 * Picks one of three track setups at random: it destroys every StarNotificationTrigger object,
 * shows either the forest or the stadium pieces and hides the other set, re-enables their
 * SplineChange objects, starts gem-reset coroutines and adjusts the EnvironmentController day
 * state. forestTrack and stadiumTrack are paired by index, so stadiumTrack must be at least as
 * long as forestTrack.
 */
using UnityEngine;

namespace Mibelia
{
    public class ElderTrackSelector : MonoBehaviour
    {
        public GameObject[] forestTrack;
        public GameObject[] stadiumTrack;
        public GameObject riverSegment;

        public void SelectRandom()
        {
            // Integer Random.Range excludes the upper bound, so tracktype is 0, 1 or 2. Cases 0
            // and 2 both show the forest and differ only in when ToggleNight(1) is called (0 while
            // isDay is false, 2 while it is true); 1 shows the stadium.
            var tracktype = Random.Range(0, 3);
            // Destroy is deferred to the end of the frame, so these objects still exist while the
            // rest of this method runs.
            var starNenWorkaround = FindObjectsOfType<StarNotificationTrigger>();
            foreach (var item in starNenWorkaround)
            {
                Destroy(item.gameObject);
            }

            switch (tracktype)
            {
                case 0:
                    for (int i = 0; i < forestTrack.Length; i++)
                    {
                        forestTrack[i].SetActive(true);
                        // Each track entry needs a GemTrackCreator somewhere in its children. The
                        // coroutine runs on this component, so it stops if this object is disabled
                        // or destroyed.
                        StartCoroutine(forestTrack[i].GetComponentInChildren<GemTrackCreator>().ResetGemsDelayed());
                        // Passing true includes inactive children, which is what lets spline
                        // objects that were switched off earlier be turned back on.
                        var childSplines = forestTrack[i].GetComponentsInChildren<SplineChange>(true);
                        foreach (var spl in childSplines)
                        {
                            spl.gameObject.SetActive(true);
                        }
                        stadiumTrack[i].SetActive(false);
                    }
                    if (!EnvironmentController.instance.isDay)
                    {
                        EnvironmentController.instance.ToggleNight(1);
                    }
                    break;
                case 1:
                    for (int i = 0; i < forestTrack.Length; i++)
                    {
                        forestTrack[i].SetActive(false);
                        stadiumTrack[i].SetActive(true);
                        StartCoroutine(stadiumTrack[i].GetComponentInChildren<GemTrackCreator>().ResetGemsDelayed());
                        var childSplines = stadiumTrack[i].GetComponentsInChildren<SplineChange>(true);
                        foreach (var spl in childSplines)
                        {
                            spl.gameObject.SetActive(true);
                        }
                    }
                    if (!EnvironmentController.instance.isDay)
                    {
                        EnvironmentController.instance.ToggleNight(1);
                    }
                    break;
                case 2:
                    for (int i = 0; i < forestTrack.Length; i++)
                    {
                        forestTrack[i].SetActive(true);
                        StartCoroutine(forestTrack[i].GetComponentInChildren<GemTrackCreator>().ResetGemsDelayed());
                        var childSplines = forestTrack[i].GetComponentsInChildren<SplineChange>(true);
                        foreach (var spl in childSplines)
                        {
                            spl.gameObject.SetActive(true);
                        }
                        stadiumTrack[i].SetActive(false);
                    }
                    if (EnvironmentController.instance.isDay)
                    {
                        EnvironmentController.instance.ToggleNight(1);
                    }
                    break;
            }

            // riverSegment is optional; when it is set, its gems are reset whichever track was
            // picked.
            if (riverSegment != null)
            {
                StartCoroutine(riverSegment.GetComponentInChildren<GemTrackCreator>().ResetGemsDelayed());
            }
        }
    }
}
