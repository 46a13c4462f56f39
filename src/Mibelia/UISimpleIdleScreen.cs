/*
 * Shows the camera setup object whenever the idle screen is enabled, and hands over to the game
 * through SimpleIdleScreenController; GameStart stops any running coroutines and clears the idle
 * and user flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibelia;

namespace Mibelia
{
	public class UISimpleIdleScreen : MonoBehaviour
	{
		public GameObject cameraSetup;
		private bool cameraSetupDone;
		private bool idleRunning = false;
		private bool userRunning = false;
		private float userSeenTimer;

		private void OnEnable()
		{
			cameraSetup.SetActive(true);
		}

		public void GameStart()
		{
			StopAllCoroutines();
			idleRunning = false;
			userRunning = false;
		}

		public void ChangeToGame()
		{
			FindObjectOfType<SimpleIdleScreenController>()?.ChangeToGameInstant();
		}

		/// <summary>
		/// Shows the LowerHand child after 0.2 s, hides it once delay seconds have passed in total,
		/// then switches to the game instantly.
		/// </summary>
		private IEnumerator ChangeToGameDelayed(float delay)
		{
			yield return new WaitForSecondsRealtime(0.2f);
			transform.FindChildByRecursive("LowerHand").gameObject.SetActive(true);
			yield return new WaitForSecondsRealtime(delay - 0.2f);
			transform.FindChildByRecursive("LowerHand").gameObject.SetActive(false);
			FindObjectOfType<SimpleIdleScreenController>().ChangeToGameInstant();
		}
	}
}
