/*
 * Runs a single sit-and-stand exercise. A completed squat gesture starts a coroutine that asks the
 * player to stand after 2 s, waits until squat progress falls to 0.95 or below, then waits about 2
 * s more and reports a fixed score of 10 to SitManager. The sitting flag blocks a second run while
 * one is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class SitMinigame : MonoBehaviour, GestureListener
    {
        public TextMeshProUGUI notification;
        public bool sitting;
        
        void Start()
        {
            RegisterGestures();
            notification.text = "sit down";
        }

        void Update()
        {
        
        }

        private void OnDestroy()
        {
            UnregisterGestures();
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // A squat that completes while a run is already active is ignored.
            if (gesture.Name == "squat" && !sitting)
            {
                StartCoroutine(WaitForStandUp());
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
        
        private void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                
                GestureManager.instance.RegisterGesture(new SquatGesture());
            }
        }
        
        private void UnregisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new SquatGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        IEnumerator WaitForStandUp()
        {
            sitting = true;

            yield return new WaitForSeconds(2f);

            notification.text = "stand up";

            WaitForEndOfFrame wait = new WaitForEndOfFrame();
    
            // Progress above 0.95 is treated as still sitting, and the loop checks it once per
            // frame.
            if (GestureManager.instance.GetGestureProgress("squat") > 0.95f)
            {
                while (GestureManager.instance.GetGestureProgress("squat") > 0.95f)
                {
                    yield return wait;
                }
            }

            // Together with the frame-by-frame loop below, this adds about 2 s before the result
            // is reported.
            yield return new WaitForSeconds(1f);
        
            float moveTime = 1f;
            float dt = 0;
            while(dt < moveTime)
            {
                dt += Time.deltaTime;
                yield return wait;
            }
        
            sitting = false;
            notification.text = "";
        
            FindObjectOfType<SitManager>().MinigameEnd(10);
        }
    }
}
