/*
 * Frog body for the Frogger minigame. Trigger contacts tagged Rock or Gem report a fall or a goal
 * to FroggerMinigame, a short raycast decides whether a forward jump is allowed, and
 * turn-jump-turn-back coroutines play sideways hops. Start captures the pose that ResetFrog later
 * restores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibelia
{
    public class FroggerFrog : MonoBehaviour
    {
        public FroggerMinigame froggerMinigame;
        public Animator frogAnimator;
        public Renderer frogRenderer;
        public Material[] frogMaterials;
        private readonly float rotateSpeed = 50f;

        private Vector3 startPosition;
        private Quaternion startRotation;
        private Quaternion originalRotation;

        private void Start()
        {
            startPosition = transform.localPosition;
            startRotation = transform.localRotation;
            // World rotation kept separately so that each sideways jump ends snapped exactly back
            // to it.
            originalRotation = transform.rotation;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Rock"))
            {
                froggerMinigame.FrogInWater();
            }

            if (other.CompareTag("Gem"))
            {
                froggerMinigame.FrogInGoal();
            }
        }

        public bool CanMoveForward()
        {
            RaycastHit hit;
            // Looks 0.24 units ahead from just above the frog, slightly less than the 0.25 jump
            // step. Only a collider tagged End blocks the jump; any other hit, or no hit, allows
            // it.
            if (Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.forward, out hit, 0.24f))
            {
                if (hit.collider.CompareTag("End"))
                {
                    Debug.Log("Hit end collider");
                    return false;
                }

                Debug.Log($"Hit collider: {hit.collider.tag}");
                return true;
            }

            return true;
        }

        public void ResetFrog()
        {
            transform.localPosition = startPosition;
            transform.localRotation = startRotation;

            this.RandomFrogColor();
        }

        public void RandomFrogColor()
        {
            // Integer Random.Range excludes the upper bound, so every material can be picked; at
            // least one material is required.
            frogRenderer.material = frogMaterials[Random.Range(0, frogMaterials.Length)];
        }

        public GameObject InstantiateGoalFrog()
        {
            // Clones the animator's GameObject, which the caller then positions and parents.
            return Instantiate((frogAnimator).gameObject);
        }

        public void AnimateJump()
        {
            this.frogAnimator.SetTrigger("Jump");
        }

        public void AnimateRightJump()
        {
            // Stopping a previous turn first keeps partial rotations from piling up.
            StopAllCoroutines();
            StartCoroutine(RightJump());
        }

        /// <summary>
        /// Turns right at 50 degrees per second for 0.2 s (about 10 degrees), waits 0.8 s for the
        /// jump, and turns back for 0.3 s (about 15 degrees). It then snaps to originalRotation, so
        /// the uneven turn amounts leave no net rotation.
        /// </summary>
        IEnumerator RightJump()
        {
            frogAnimator.SetTrigger("TurnRight");
            float timer = 0f;

            while (timer < 0.2f)
            {
                timer += Time.deltaTime;
                transform.Rotate(new Vector3(0, rotateSpeed * Time.deltaTime, 0f));
                yield return null;
            }
            
            frogAnimator.SetTrigger("Jump");
            yield return new WaitForSeconds(0.8f);
            
            frogAnimator.SetTrigger("TurnLeft");
            timer = 0f;

            while (timer < 0.3f)
            {
                timer += Time.deltaTime;
                transform.Rotate(new Vector3(0, -rotateSpeed * Time.deltaTime, 0f));
                yield return null;
            }
            transform.rotation = originalRotation;
            frogAnimator.SetTrigger("Idle");

            yield return null;
        }
        
        public void AnimateLeftJump()
        {
            StopAllCoroutines();
            StartCoroutine(LeftJump());
        }

        /// <summary>
        /// Mirror of RightJump: it turns left first and then back to the right.
        /// </summary>
        IEnumerator LeftJump()
        {
            frogAnimator.SetTrigger("TurnLeft");
            float timer = 0f;

            while (timer < 0.2f)
            {
                timer += Time.deltaTime;
                transform.Rotate(new Vector3(0, -rotateSpeed * Time.deltaTime, 0f));
                yield return null;
            }
            
            frogAnimator.SetTrigger("Jump");
            yield return new WaitForSeconds(0.8f);
            
            frogAnimator.SetTrigger("TurnRight");
            timer = 0f;

            while (timer < 0.3f)
            {
                timer += Time.deltaTime;
                transform.Rotate(new Vector3(0, rotateSpeed * Time.deltaTime, 0f));
                yield return null;
            }
            transform.rotation = originalRotation;
            frogAnimator.SetTrigger("Idle");

            yield return null;
        }
    }
}
