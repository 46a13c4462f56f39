/*
 * Keeps a marker a short way back from its starting point along the nearest ancestor spline,
 * raised 0.2 and tilted 60°, and eases toward that pose each frame. Initialize runs one second
 * after enabling. When adjustAutomatically is on, Update derives the offset from the pose
 * decoder's ups value, and UpdatePosition accepts a new target at most every 2 seconds.
 */
using UnityEngine;
using Dreamteck.Splines;

namespace Mibelia
{
	public class ExerciseTimingLine : MonoBehaviour
	{
		public bool adjustAutomatically = true;
		public float defaultDistance = 0.03f;
		private float updateInterval = 2f;
		private float updateSmoothing = 2f;

		private PoseNetPoseDecoder poseNet;
		private SplineComputer spline;
		private Vector3 startPosition, targetPosition;
		private Quaternion targetRotation;
		private float lastUpdateTime;

		private void OnEnable()
		{
			Invoke("Initialize", 1);
		}

		private void Initialize()
		{
			startPosition = transform.position;
			targetPosition = transform.position;
			targetRotation = transform.rotation;
			poseNet = FindObjectOfType<PoseNetPoseDecoder>();

			Transform t = transform.parent;
			while (t)
			{
				spline = t.GetComponent<SplineComputer>();
				if (spline != null)
				{
					break;
				}
				t = t.parent;
			}
			UpdatePosition(defaultDistance);
		}

		private void Update()
		{
			// A zero target means Initialize has not run yet; an object placed exactly at the
			// world origin stays put until UpdatePosition sets a new target.
			if (targetPosition.Equals(Vector3.zero))
			{
				return;
			}
			// Each frame covers deltaTime/2 of the remaining gap, so the motion slows as the
			// marker nears its target.
			transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime / updateSmoothing);
			transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime / updateSmoothing);

			if (adjustAutomatically)
			{
				// E.g. ups 25 gives 0.04, ups 10 clamps to 0.06 and ups 100 clamps to 0.02.
				UpdatePosition(Mathf.Clamp(1f / poseNet.ups, 0.02f, 0.06f));
			}
		}

		private void UpdatePosition(float distance)
		{
			if (spline == null)
			{
				return;
			}

			// Timed in unscaled time from a lastUpdateTime of 0, so calls in the first two seconds
			// of play are skipped, including Initialize's call when the object is enabled at
			// startup.
			if (Time.unscaledTime < lastUpdateTime + updateInterval)
			{
				return;
			}
			lastUpdateTime = Time.unscaledTime;

			// The start position is projected onto the spline, and the target is evaluated
			// distance earlier along the spline's parameter.
			float point = (float)spline.Project(startPosition);
			SplineResult result = spline.Evaluate(point - distance);

			targetPosition = result.position + new Vector3(0, 0.2f, 0);
			targetRotation = result.rotation * Quaternion.Euler(60, 0, 0);
		}
	}
}
