/*
 * Holds per-scene disc golf settings set in the Inspector: the course id, whether the course ends
 * here, the next scene to load and the course's tracks.
 */
using UnityEngine;

namespace Mibelia
{
    public class DiscGolfCourseInfo : MonoBehaviour
    {
        [Header("Course and tracks of this Scene")]
        public int courseId;
        public bool courseEnd;
        public string nextCourseScene;
        public DiscGolfTrack[] tracks;

    }
}
