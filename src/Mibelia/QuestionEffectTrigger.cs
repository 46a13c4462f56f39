using UnityEngine;

namespace Mibelia
{
    public class QuestionEffectTrigger : MonoBehaviour
    {
        QuestionObject questionObject;
        bool effectTriggered = false;

        // Start is called before the first frame update
        void Start()
        {
            // Searches the object itself and then its parents.
            questionObject = GetComponentInParent<QuestionObject>(); //assumes same parent as the above object
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Fires only once per object. The root tag check lets any child collider of the player
        /// count.
        /// </summary>
        private void OnTriggerEnter(Collider other){
            if (effectTriggered){
                return;
            }
            if (other.transform.root.CompareTag("Player")){
                // Needs a QuestionObject found in Start, otherwise this throws.
                questionObject.StartQuestionEffect();
                effectTriggered = true;
            }
        }
    }
}
