/*
 * Spawns a particle effect at an anchor with a fixed rotation and removes it after 3 seconds. It
 * also plays the first or second of the climber's clips through the parent pick's AudioSource.
 */
using UnityEngine;

namespace Mibelia
{
    public class PickAnimationEvents : MonoBehaviour
    {
        IcePick icePick;
        public GameObject particle;
        public GameObject particlePos;
        AudioSource audioSource;

        private void Awake() 
        {
            // Requires an IcePick on this object or a parent, with an AudioSource on that same
            // object.
            icePick = GetComponentInParent<IcePick>();
            audioSource = icePick.GetComponent<AudioSource>();    
        }

        public void Particles()
        {
            GameObject temp = Instantiate(particle, particlePos.transform.position, particlePos.transform.rotation);
            temp.transform.rotation = new Quaternion(0, 180, 0, 1);
            Destroy(temp, 3f);
        }
        
        public void RockSound()
        {
            audioSource.clip = GameObject.Find("Climber Game").GetComponent<Climber>().clips[0];
            audioSource.Play();
        }

        public void IceSound()
        {
            audioSource.clip = GameObject.Find("Climber Game").GetComponent<Climber>().clips[1];
            audioSource.Play();
        }
    }
}
