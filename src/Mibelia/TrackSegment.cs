using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// One piece of the generated main track, on its spline or the spline's parent: the exercise
    /// done on it, the time a good pace takes over it and whether it is a long walk.
    /// </summary>
    public class TrackSegment : MonoBehaviour
    {
        public Game exercise;

        /// <summary>
        /// Seconds; finishing a walk or stairs segment faster gives a speed reward.
        /// </summary>
        public float parTime;

        public bool longWalk;
    }
}
