/*
 * Makes a cup that counts as hit once it has launched or has left its start height, and that
 * launches itself when a ball strikes it. JumpToSide runs only once: it reports TargetHit to the
 * scene's BeerPongMinigame, then throws the cup up and, half a second later, sideways. Touching a
 * Warning-tagged trigger destroys the cup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class BeerPongTarget : MonoBehaviour
    {
        public GameObject ParticlePrefab;

        public Material hitMaterial;

        bool jumped;
        Vector3 startingSpot;
        // Start is called before the first frame update
        void Start()
        {
            startingSpot = transform.position;
        }


        private void OnTriggerEnter(Collider other)
        {
            
            if (other.transform.CompareTag("Warning"))
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Before a launch, a drop of more than 0.5 or a rise of more than 0.05 from the start
        /// height also counts as hit, so knocked cups are counted without a ball report.
        /// </summary>
        public bool IsHit()
        {
            if (!jumped)
            {
                if (transform.position.y + 0.5f < startingSpot.y)
                {
                    return true;
                } else if (transform.position.y > startingSpot.y + 0.05f)
                {
                    return true;
                } else
                {
                    return false;
                }
            } else
            {
                return jumped;
            }
        }

        public void JumpToSide()
        {
            if (jumped)
            {
                return;
            }
            StartCoroutine(JumpToSideCoroutine());
        }

        IEnumerator JumpToSideCoroutine()
        {
            // Set first so repeat calls return early and IsHit reports true from now on.
            jumped = true;

            if (hitMaterial)
            {
                GetComponentInChildren<Renderer>().material = hitMaterial;
            }
            Object.FindObjectOfType<BeerPongMinigame>().TargetHit();
            GameObject particle = Instantiate(ParticlePrefab, transform);
            particle.transform.position = transform.position + Vector3.up * 0.2f;
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.AddForce(Vector3.up * 9, ForceMode.VelocityChange);
            rb.AddTorque(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)));
            yield return new WaitForSeconds(0.5f);
            // The second push goes left or right at random plus forward, scaled by 12.
            float randomDir = Random.value > 0.5f ? 1f : -1f;
            rb.AddForce((Vector3.left * randomDir + Vector3.forward) * 12, ForceMode.VelocityChange);
            rb.AddTorque(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)));
        }
    }
}
