/*
 * Gives each throwing target its settle check, its scoring and its reset. GetScore counts the
 * target only when it lies roughly on its side, HasStopped reports the rigidbody's sleep state,
 * and Update colours the target by that state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class MolkkyTarget : MonoBehaviour
    {
        public Material debugSleeping;
        public Material debugMoving;
        public Rigidbody rigid;
        public Renderer rend;
        private Vector3 startPosition;

        private int pointValue = 1;

        private void Start()
        {
            if (rigid == null)
            {
                rigid = GetComponent<Rigidbody>();
            }
            if (rend == null)
            {
                rend = GetComponent<Renderer>();
            }
            // The local position is captured once at start, and ResetToStartPosition returns to
            // it.
            startPosition = transform.localPosition;
        }
        private void Update()
        {
            if (rigid == null)
            {
                return;
            }
            if (rend == null)
            {
                return;
            }
            if (rigid.IsSleeping())
            {
                rend.material = debugSleeping;
            }
            else
            {
                rend.material = debugMoving;
            }
        }

        public void ResetToStartPosition()
        {
            transform.localPosition = startPosition;
        }

        /// <summary>
        /// A target without a rigidbody counts as stopped, so it never holds up ResolveThrow's wait
        /// loop.
        /// </summary>
        public bool HasStopped()
        {
            if (rigid == null)
            {
                return true;
            }
            return rigid.IsSleeping();
        }

        /// <summary>
        /// Scores only targets lying close to 90° from upright. A target standing upright returns 0
        /// at once. One measured at 90° around its forward axis earns pointValue, 1, while one
        /// leaning at 45°, or flipped at 180°, earns nothing.
        /// </summary>
        public int GetScore()
        {
            if (Vector3.Distance(transform.up, Vector3.up) < 0.01f)
            {
                return 0;
            }
            float f = System.Math.Abs(Vector3.SignedAngle(Vector3.up, transform.up, transform.forward));

            if (f > 88 && f < 92)
            {
                return pointValue;
            }
            return 0;
        }
    }
}
