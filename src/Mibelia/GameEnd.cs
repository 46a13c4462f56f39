using UnityEngine;

namespace Mibelia
{
    public class GameEnd : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

      private void OnCollisionEnter(Collision collision)
        {
            
            

        }

      /// <summary>
      /// Reaching the End trigger ends the ski run through the static instance, so
      /// SkiMiniGame.Start must already have run.
      /// </summary>
      private void OnTriggerEnter(Collider collision){
         if (collision.CompareTag("End"))
            {
              print("testi");
            SkiMiniGame.instance.OnGameEnd();
            }
      }
    }
}
