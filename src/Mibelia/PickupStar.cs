using UnityEngine;

namespace Mibelia
{
    public class PickupStar : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        /// <summary>
        /// Each star gives 1 point and is destroyed, so it cannot be collected twice.
        /// </summary>
        private void OnTriggerEnter(Collider collision)
    {
         if (collision.CompareTag("Player"))
            {
              print("testi");
            SkiMiniGame.instance.points ++;
              Destroy(gameObject);
            }
        

    }

    }
}
