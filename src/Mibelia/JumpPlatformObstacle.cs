using Dreamteck.Splines;
using UnityEngine;
namespace Mibelia
{
    //End obstacle that links to a SplineChange object then finds the splinecomputer. 
    //Used for the platforms in the road, in order to match created-in-editor version to how the level is generated
    [ExecuteInEditMode]
    public class JumpPlatformObstacle : MonoBehaviour
    {
        /// <summary>
        /// Runs every frame, in the editor too. It points the EndTrigger's SplineChange at the
        /// nearest ancestor spline and aims it at the JumpTo position.
        /// </summary>
        void Update()
        {
            SplineChange change = transform.Find("EndTrigger")?.GetComponent<SplineChange>();
            SplineComputer spline = null;
            for (Transform t = transform.parent; t; t = t.parent)
            {
                spline = t.GetComponent<SplineComputer>();
                if (spline != null)
                {
                    break;
                }
            }
            if (spline == null || change == null)
            {
                return;
            }
            change.splineComputer = spline;
            Transform target = transform.Find("JumpTo");
            if (target != null)
            {
                // Project returns the spline percent closest to JumpTo.
                change.startPercentage = (float)spline.Project(target.position);
            }
        }
    }

}
