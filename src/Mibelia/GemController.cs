/*
 * Holds the state shared with every Gem: the static instance, a cached PlayerController and the
 * running gemMaxCount. It also hands out star objects, popped from a stack when one is available
 * and otherwise instantiated from a prefab path that depends on the location. Awake must run
 * before a Gem's Start so that Gem can use the static references instead of searching the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

namespace Mibelia
{
	public class GemController : MonoBehaviour
	{
		public static int gemMaxCount = 0;
		public static GemController instance;
		public static PlayerController playerController;
		public int stackSize;
		private Stack<GameObject> starStack;
		private string starPrefabPath = "Prefabs/Objects/Stars/PickupStar";

		void Awake()
		{
			starStack = new Stack<GameObject>();
			instance = this;
			playerController = GameObject.FindObjectOfType<PlayerController>();

			// For the location "vilike", compared case-insensitively, stars use the paw prefab.
			if (MibevikData.locationName.ToLower() == "vilike")
			{
				starPrefabPath = "Prefabs/Objects/Stars/PickupPaw";
			}
		}

		public GameObject CreatePickupOfType(Gem.Pickup type)
		{
			if (type == Gem.Pickup.Star)
			{
				// Only Star requests are served; every other type returns null.
				if (starStack.Count == 0)   //If we don't have enough star objects in stack, instantiate
				{
					return Instantiate<GameObject>(Resources.Load<GameObject>(starPrefabPath));
				}
				else
				{
					GameObject g = starStack.Pop();
					// A destroyed object in the stack compares equal to null, so the call recurses
					// to try the next entry or make a fresh star.
					if (g == null)
					{
						//Destroyed star, try another one
						g = CreatePickupOfType(type);
					}
					// An active star is only logged; it is still reset and returned.
					if (g.activeInHierarchy)
					{
						Debug.LogError("Active star in stack!");
					}
					g.transform.GetComponent<Gem>().ResetPickup();
					return g;
				}
			}
			return null;
		}

		public void AddStarToStack(GameObject star)
		{
			Destroy(star);
		}
	}
}
