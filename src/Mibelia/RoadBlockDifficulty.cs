/*
 * Raises or lowers a road block in local Y to a height chosen by difficulty. The setters only
 * record a target, and Update moves toward it at 0.16 units per second, snapping once within
 * 0.008. The no-hit setting instead jumps straight to its height.
 */
using UnityEngine;

namespace Mibelia
{
	public class RoadBlockDifficulty : ObstacleDifficulty
	{
		private bool adjusting = false;
		private Vector3 adjustTarget;
		private readonly float difficultyStep = -0.05f;
		private readonly float adjustment = -0.04f;
		private float adjustSpeed = 0.16f;

		private void Update()
		{
			if (!adjusting)
			{
				return;
			}
			float direction = 1f;
			if (adjustTarget.y < transform.localPosition.y)
			{
				direction = -1f;
			}
			// The per-frame step is 0.16 × deltaTime, about 0.0027 at 60 fps.
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + adjustSpeed * direction * Time.deltaTime, transform.localPosition.z);

			if (Mathf.Abs(transform.localPosition.y - adjustTarget.y) < 0.008)
			{
				transform.localPosition = adjustTarget;
				adjusting = false;
			}
		}

		/// <summary>
		/// Levels 0 to 6 are accepted, and 6 is treated as 0. Target y is -0.05 × level - 0.04,
		/// e.g. level 3 gives -0.19. Out-of-range levels are ignored.
		/// </summary>
		public override void SetDifficulty(int level)
		{
			if (level > 6)
			{
				return;
			}
			else if (level < 0)
			{
				return;
			}
			if (level == 6)
			{
				level = 0;
			}

			Vector3 target = new Vector3(transform.localPosition.x, difficultyStep * level + adjustment, transform.localPosition.z);
			adjustTarget = target;
			adjusting = true;
		}

		/// <summary>
		/// After clamping to 0 to 1, target y runs from -0.04 down to -0.29; e.g. 0.5 gives -0.165.
		/// </summary>
		public override void SetDifficulty(float difficulty)
		{
			//Clamp to prevent obstructions to be too excessive
			difficulty = Mathf.Clamp01(difficulty);

			Vector3 target = new Vector3(transform.localPosition.x, difficultyStep * 5f * difficulty + adjustment, transform.localPosition.z);
			adjustTarget = target;
			adjusting = true;
		}

		public override void SetNoHitDifficulty()
		{
			// -0.05 × -2 - 0.04 gives y = 0.06, set at once, and any ongoing move is cancelled.
			Vector3 target = new Vector3(transform.localPosition.x, difficultyStep * -2 + adjustment, transform.localPosition.z);
			adjusting = false;
			transform.localPosition = target;
		}
	}

}
