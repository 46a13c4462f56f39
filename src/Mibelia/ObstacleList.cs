/*
 * Fills obstacleParents from three named direct children of this object when FindObstacles is
 * called.
 */
using UnityEngine;

namespace Mibelia
{
    public class ObstacleList : MonoBehaviour
    {
        public GameObject[] obstacleParents;

        public void FindObstacles()
        {
            var obs1 = transform.Find("Obstacle_RoadBlock-4");
            var obs2 = transform.Find("Obstacle_RoadBlock-5");
            var obs3 = transform.Find("Obstacle_RoadBlock-6");

            // The array is replaced only when all three are found; otherwise its previous contents
            // stay. It is stored in reverse lookup order.
            if (obs1 && obs2 && obs3)
            {
                obstacleParents = new GameObject[] { obs3.gameObject, obs2.gameObject, obs1.gameObject };
            }
        }
    }
}
