/*
 * Holds inspector-set options for moving onto a Dreamteck spline: the target SplineComputer, game
 * mode, jump and damage flags, a start percentage and a stop distance. It has no behavior, so
 * other code reads these fields.
 */
using UnityEngine;
using Dreamteck.Splines;
using Dreamteck.Splines.Primitives;
using UnityEngine.Events;

namespace Mibelia
{
    public class SplineChange : MonoBehaviour
    {
        public Game gamemode;

        public SplineComputer splineComputer;
        public bool seamlessChange;
        public bool waitForJump;

        public bool forceJump;
        public bool canHurt;
        public bool startMeasuringTime;

        public float startPercentage = 0.01f;
        public float stopAfterDistance = 3;

        public bool affectsDifficulty = true;
    }

}
