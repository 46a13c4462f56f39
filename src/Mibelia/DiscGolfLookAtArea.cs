/*
 * Marks a point a disc golf area looks toward. It draws editor gizmos for the link and target, and
 * can snap the point to 1.5 units above the World-layer ground beneath it.
 */
using UnityEngine;

namespace Mibelia
{
    public class DiscGolfLookAtArea : MonoBehaviour
    {
        public Transform lookAtPoint;
        public bool goal;

       private void OnDrawGizmos()
        {
            if (lookAtPoint != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(transform.position, lookAtPoint.position);
                if (!goal)
                {
                    Gizmos.color = Color.yellow;
                    // For non-goal areas, marks the spot 1.5 units below the point, the same
                    // offset MovePointToCorrectHeight uses.
                    Gizmos.DrawLine(lookAtPoint.position, lookAtPoint.position - new Vector3(0, 1.5f, 0));
                    Gizmos.DrawSphere(lookAtPoint.position - new Vector3(0, 1.5f, 0), 0.15f);
                }
                else
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawSphere(lookAtPoint.position, 0.3f);

                }
            }
        }

        public void MovePointToCorrectHeight()
        {
            if(lookAtPoint == null)
            {
                return;
            }
            int layerMask = LayerMask.GetMask("World");
           
            // Searches only 100 units downward on the World layer. If there is no hit, the point
            // stays where it is.
            if (Physics.Raycast(lookAtPoint.position, Vector3.down, out RaycastHit hit, 100, layerMask))
            {
                Debug.Log("Ground under point, moving point to correct height");
                lookAtPoint.transform.position = hit.point + new Vector3(0, 1.5f, 0);

                return;
            }
            Debug.Log("No ground below point");
        }
    }
}
