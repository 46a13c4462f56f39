/*
 * Rocks ignore difficulty: the float overload forwards to the int overload, which does nothing, as
 * does the no-hit hook.
 */
using UnityEngine;

namespace Mibelia
{
	public class RockDifficulty : ObstacleDifficulty
	{
		public override void SetDifficulty(int level)
		{
		}

		public override void SetDifficulty(float difficulty)
		{
			SetDifficulty(1);
		}

		public override void SetNoHitDifficulty()
		{
		}
	}

}
