/*
 * Scene data for one hole: course and hole numbers, start and look-at areas, mandatories, the
 * goal, and an optional overview camera.
 */
namespace Mibelia
{
    using UnityEngine;

    public class DiscGolfTrack : MonoBehaviour
    {
        [Header("Course and hole")]
        public int courseId;
        public int holeNumber;

        public DiscGolfLookAtArea trackStart;
        public DiscGolfLookAtArea[] lookAtAreas;
        public DiscGolfMandatory[] mandatories;
        public GameObject goalObject;
        public GameObject holeCam;
    }
}
