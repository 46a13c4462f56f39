/*
 * Base component whose three difficulty hooks do nothing unless a subclass overrides them;
 * TrackDifficulty finds these components and calls the hooks.
 */
using UnityEngine;

namespace Mibelia
{
	public class ObstacleDifficulty : MonoBehaviour
	{
		public virtual void SetDifficulty(int level)
		{

		}

		public virtual void SetDifficulty(float difficulty)
		{

		}

		public virtual void SetNoHitDifficulty()
		{

		}

	}
}
