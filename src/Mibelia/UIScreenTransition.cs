/*
 * On every enable it restarts the ScreenTransitionMask animation from its start and deactivates
 * itself after half a second of unscaled time, so it finishes even while timeScale is zero.
 */
using UnityEngine;

namespace Mibelia {
    public class UIScreenTransition : MonoBehaviour
    {
        public Animator animator;
        readonly float playTime = .5f;
        float startTime;

        private void OnEnable()
        {
            animator.Play("ScreenTransitionMask", -1, 0f);
            startTime = Time.unscaledTime;
        }

        private void OnDisable()
        {

        }

        private void Update()
        {

            if (startTime + playTime < Time.unscaledTime)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
