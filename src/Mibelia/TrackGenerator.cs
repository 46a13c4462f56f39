using System.Collections.Generic;
using Dreamteck.Splines;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Builds the main track from segment prefabs, joined end to start after the start spline and
    /// kept a few segments ahead of the player. Each segment carries its own SplineChange trigger
    /// at its start, so reaching the end of one spline moves the player onto the next. A segment
    /// with a PathSplitArea offers several paths: nothing is added after it until the player has
    /// picked one (waitingForSplit), and the track then goes on from the end of the picked path.
    /// A finite track is closed after trackLengthMax segments by the end prefab, placed under this
    /// object with the prefab's own name.
    /// </summary>
    public class TrackGenerator : MonoBehaviour
    {
        public delegate void OnSegmentAdd(SplineComputer spline);

        /// <summary>
        /// Called with the spline of every segment added.
        /// </summary>
        public OnSegmentAdd onSegmentAdd;

        [Tooltip("The spline the player starts on; the first segment is joined to its end")]
        public SplineComputer startSpline;

        [Tooltip("Segments used in turn, each with a TrackSegment and its spline")]
        public TrackSegment[] segmentPrefabs;

        public GameObject endPrefab;

        [Tooltip("Segments kept built ahead of the segment the player is on")]
        public int segmentsAhead = 2;

        public bool waitingForSplit;

        private readonly List<TrackSegment> segments = new List<TrackSegment>();
        private SplineComputer lastSpline;
        private GameObject end;
        private int segmentsAdded;
        private bool splitPending;
        private PlayerController player;

        void Start()
        {
            if (segments.Count == 0)
            {
                ResetTrack(MibevikData.Instance.program);
            }
        }

        /// <summary>
        /// Removes the built track and builds it again from the start spline for a new run. The
        /// segments are the same for every program.
        /// </summary>
        public void ResetTrack(Program program)
        {
            foreach (TrackSegment segment in segments)
            {
                if (segment) Destroy(segment.gameObject);
            }
            segments.Clear();
            if (end) Destroy(end);
            end = null;
            segmentsAdded = 0;
            waitingForSplit = false;
            splitPending = false;
            lastSpline = startSpline;

            for (int i = 0; i < segmentsAhead; i++)
            {
                AddSegment();
            }
        }

        /// <summary>
        /// The player entered a segment whose paths split; once a path is picked, the track goes
        /// on from the end of that path.
        /// </summary>
        public void OnPathSplit()
        {
            splitPending = true;
        }

        void Update()
        {
            if (!player) player = FindObjectOfType<PlayerController>();
            if (!player || waitingForSplit) return;

            if (splitPending)
            {
                splitPending = false;
                lastSpline = player.GetSplineComputer();
            }

            SplineComputer current = player.GetSplineComputer();
            int index = segments.FindIndex(s => s && current && current.transform.IsChildOf(s.transform));
            if (index >= 0 && segments.Count - 1 - index < segmentsAhead)
            {
                AddSegment();
            }
        }

        private void AddSegment()
        {
            if (end || lastSpline == null || segmentPrefabs == null || segmentPrefabs.Length == 0)
            {
                return;
            }

            DifficultyData difficulty = MibevikData.Instance.DifficultyLevels != null && MibevikData.Instance.DifficultyLevels.Count > 0 ? MibevikData.Difficulty : null;
            if (difficulty != null && !difficulty.infiniteTrack && segmentsAdded >= difficulty.trackLengthMax)
            {
                if (endPrefab)
                {
                    end = Instantiate(endPrefab, transform);
                    end.name = endPrefab.name;
                    JoinToEnd(end.transform, end.GetComponentInChildren<SplineComputer>());
                }
                return;
            }

            TrackSegment segment = Instantiate(segmentPrefabs[segmentsAdded % segmentPrefabs.Length], transform);
            SplineComputer spline = segment.GetComponentInChildren<SplineComputer>();
            JoinToEnd(segment.transform, spline);
            segments.Add(segment);
            segmentsAdded++;

            // A split segment has no single end: the next segment waits for the player's pick.
            lastSpline = segment.GetComponentInChildren<PathSplitArea>() ? null : spline;
            onSegmentAdd?.Invoke(spline);
        }

        /// <summary>
        /// Turns and moves a new piece so that its spline starts where the last spline ends,
        /// heading the same way.
        /// </summary>
        private void JoinToEnd(Transform piece, SplineComputer spline)
        {
            SplineResult lastEnd = lastSpline.Evaluate(1.0);
            if (spline == null)
            {
                piece.position = lastEnd.position;
                return;
            }
            Vector3 from = Vector3.ProjectOnPlane(spline.Evaluate(0.0).direction, Vector3.up);
            Vector3 to = Vector3.ProjectOnPlane(lastEnd.direction, Vector3.up);
            piece.rotation = Quaternion.FromToRotation(from, to) * piece.rotation;
            piece.position += lastEnd.position - spline.EvaluatePosition(0.0);
        }
    }
}
