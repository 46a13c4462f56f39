/*
 * Sets the engine sound's pitch every frame to the car rigidbody's speed divided by 40, with
 * minpitch as the floor. For example, 20 units per second gives pitch 0.5, and a stopped car stays
 * at 0.05.
 */
using UnityEngine;

namespace Mibelia
{
    public class FasterEngineSound : MonoBehaviour
    {
        private AudioSource audiosource;

        public float pitchfromcar;

        public float minpitch = 0.05f;

        public FasterDrivingMinigame drivingminigame;

        // Start is called before the first frame update
        void Start()
        {
            audiosource = GetComponent<AudioSource>();
            audiosource.pitch = minpitch;
        }

        // Update is called once per frame
        void Update()
        {
            pitchfromcar = drivingminigame.rb.velocity.magnitude / 40;

            if (pitchfromcar < minpitch)
            {
                audiosource.pitch = minpitch;
            }
            else
            {
                audiosource.pitch = pitchfromcar;
            }
        }
    }
}
