using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Holds the dialogue key and the object whose IQuestionEffect starts when the player arrives.
    /// </summary>
    public class QuestionObject : MonoBehaviour
    {
        public string dialogueKey;
        public GameObject questionEffectGameObject; //make sure prefab implements IQuestionEffect

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void StartQuestionEffect()
        {
            Debug.Log("Starting question effect");
            if (questionEffectGameObject == null)
            {
                return;
            }

            // If the object has no IQuestionEffect, this returns null and the next line throws.
            IQuestionEffect questionEffect = questionEffectGameObject.GetComponent<IQuestionEffect>();
            questionEffect.StartEffect();
        }
    }
}
