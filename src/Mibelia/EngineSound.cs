using UnityEngine;

//Changes pitch of the engine sound played in driving minigame
namespace Mibelia
{
    public class EngineSound : MonoBehaviour
    {
        AudioSource audiosource;
        public float minpitch = 0.05f;
        public float pitchfromcar;
        public DrivingMinigame drivingminigame;
        // Start is called before the first frame update
        void Start()
        {
            audiosource = GetComponent<AudioSource>();        
            audiosource.pitch = minpitch;
        }

        // Update is called once per frame
        void Update()
        {
            // A speed of 40 gives pitch 1; below 2 the pitch stays at the 0.05 floor.
            pitchfromcar = drivingminigame.rb.velocity.magnitude / 40;
            if (pitchfromcar < minpitch)
            {
                audiosource.pitch = minpitch;
            }
            else
                audiosource.pitch = pitchfromcar;
        }
    }
}
