/*
 * Reports each trigger entry by a collider tagged ObstaclePass to the PlayerController, passing
 * the collider's parent object, and falls back to a parent PlayerController when none is assigned.
 */
using UnityEngine;

namespace Mibelia{

    public class PlayerPass : MonoBehaviour{

        public PlayerController playerController;

        void Start(){
            if (!playerController)
            {
                playerController = GetComponentInParent<PlayerController>();
            }
        }

        void OnTriggerEnter(Collider other){
            if (other.transform.CompareTag("ObstaclePass")){
                playerController.OnObstaclePassed(other.transform.parent.gameObject);
            }
        }
    }
}
