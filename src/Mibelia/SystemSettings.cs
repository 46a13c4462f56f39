/*
 * Wraps the Windows SetThreadExecutionState call to keep the display and the system from going
 * idle.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Mibelia
{
	public class SystemSettings
	{
		/// <summary>
		/// Keep the system awake all the time
		/// </summary>
		[FlagsAttribute]
		private enum EXECUTION_STATE : uint
		{
			ES_AWAYMODE_REQUIRED = 0x00000040,
			ES_CONTINUOUS = 0x80000000,
			ES_DISPLAY_REQUIRED = 0x00000002,
			ES_SYSTEM_REQUIRED = 0x00000001
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint SetThreadExecutionState(EXECUTION_STATE esFlags);

		public static void KeepAlive()
		{
			// ES_CONTINUOUS keeps the requested state in effect until the next call that changes
			// it, rather than only resetting the idle timer once.
			SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS
				| EXECUTION_STATE.ES_DISPLAY_REQUIRED
				| EXECUTION_STATE.ES_SYSTEM_REQUIRED);
		}
	}
}
