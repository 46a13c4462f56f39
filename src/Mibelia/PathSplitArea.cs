using Dreamteck.Splines;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Defines the area where the SFPlayer is able to choose a spline to follow
    /// </summary>
    public class PathSplitArea : MonoBehaviour
    {
        /// <summary>
        /// Spline options for the level path, from left to right [-1 .. 1]>
        /// </summary>
        [Tooltip("Path options from left to right")]
        public SplineComputer[] paths;
    }
}
