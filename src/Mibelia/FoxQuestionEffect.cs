using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Plays a single clip on this object's Animation component when a question starts.
    /// </summary>
    public class FoxQuestionEffect : MonoBehaviour, IQuestionEffect
    {

        public AnimationClip animationToPlay;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void StartEffect()
        {
            Animation ani = GetComponent<Animation>();
            if (!ani)
            {
                return;
            }
            Debug.Log("Playing Question Animation");
            // Replaces the default clip, so later calls to Play with no argument use this clip.
            ani.clip = animationToPlay;
            ani.Play();
        }

        public void StopEffect()
        {
            
        }
    }
}
