/*
 * Drives one collectible, either a gem of a colour, a star or a mega star. On start it finds the
 * GemController and PlayerController, preferring the static references GemController holds, and
 * adds every non-MegaStar to the shared static gemMaxCount. A Player collision marks it collected,
 * spawns effects and sound and credits the player. Passing the main camera first marks it missed.
 * Update then plays a scale animation and deactivates it, handing stars back to GemController.
 * Overlapping an obstacle removes it at once and lowers the count. ResetPickup and
 * IsCollectedOrMissed let a deactivated star be reused.
 */
using UnityEngine;

namespace Mibelia
{
	public class Gem : MonoBehaviour
	{
		public enum Pickup
		{
			Gem,
			Star,
			MegaStar
		}
		public enum GemColor
		{
			Red,
			Blue,
			Green
		}

		/// <summary>
		/// When set, the object is destroyed aliveTime seconds of scaled time after Start, even in
		/// the middle of an animation.
		/// </summary>
		public bool destroyAfterAWhile = true;
		public float aliveTime = 3;
		public float speed = 3f;
		private float startTime;
		private Transform collisionTransform;
		private float collisionTime;
		private GameObject player;
		public GemController gemController;
		private PlayerController playerController;
		public AudioClip gemSound;
		public AudioClip[] collectSounds;
		public GameObject pickupParticlePrefab;
		private bool collected = false;
		private bool missed = false;
		private Renderer gemRenderer;
		private GameObject gemShadow;
		private GameObject pointParticles;
		public Vector3 offset;
		private float timer;
		public Pickup pickup;
		public GemColor gemColor;

		void Start()
		{
			startTime = Time.time;
			if (GemController.instance == null)
			{
				gemController = GameObject.FindObjectOfType<GemController>();
			}
			else
			{
				gemController = GemController.instance;
			}
			if (pickup != Pickup.MegaStar)
			{
				// gemMaxCount is static and counts every non-MegaStar pickup started in the scene;
				// the obstacle handlers subtract from it again.
				GemController.gemMaxCount = GemController.gemMaxCount + 1;
			}

			if (GemController.playerController == null)
			{
				playerController = GameObject.FindObjectOfType<PlayerController>();
			}
			else
			{
				playerController = GemController.playerController;
			}

			cakeslice.Outline o = gameObject.GetComponentInChildren<cakeslice.Outline>();
			if (o)
			{
				o.enabled = false;
			}

			//Check collider size for exercise
			if (MibevikData.Instance.exercises != null)
			{
				bool exerciseFound = false;
				// If any exercise is named "Flexion", the first SphereCollider in the children
				// gets its radius set to 0.2.
				for (int i = 0; i < MibevikData.Instance.exercises.Length; i++)
				{
					if (MibevikData.Instance.exercises[i].name == "Flexion")
					{
						exerciseFound = true;
						break;
					}
				}

				if (exerciseFound)
				{
					var sc = transform.GetComponentInChildren<SphereCollider>();
					if (sc != null)
					{
						sc.radius = 0.2f;
					}
				}
			}
		}

		void Update()
		{
			if (destroyAfterAWhile && Time.time > startTime + aliveTime)
			{
				Destroy(gameObject);
			}

			// Collected animation: scale grows from 1 to 1.1 over 0.1 s, then shrinks by 4 per
			// second as 1.1 - 4(t - 0.1), falling below 0.1 at t = 0.35 s.
			if (collected)
			{
				timer = timer + Time.deltaTime;
				float totalTime = 0.1f;

				if (timer < totalTime)
				{
					float scale = 1 + (timer * 1.0f);
					Vector3 scaleV = new Vector3(scale, scale, scale);
					transform.localScale = scaleV;
				}
				else
				{
					float scale = 1 + (totalTime * 1.0f) - ((timer - totalTime) * 4.0f);
					Vector3 scaleV = new Vector3(scale, scale, scale);
					transform.localScale = scaleV;
					if (scale < 0.1f)
					{
						// An inactive object gets no more Update calls, so the star reaches
						// AddStarToStack once.
						gameObject.SetActive(false);
						if (pickup == Pickup.Star)
						{
							gemController.AddStarToStack(gameObject);
						}
					}
				}
			}

			// Missed animation: scale falls as 1 - 2t and reaches 0 at 0.5 s, after which the
			// object is deactivated.
			if (missed)
			{
				timer = timer + Time.deltaTime;
				if (timer < 0.5f)
				{
					float scale = 1 - (timer * 2.0f);
					Vector3 scaleV = new Vector3(scale, scale, scale);
					transform.localScale = scaleV;
				}
				else
				{
					gameObject.SetActive(false);
					if (pickup == Pickup.Star)
					{
						gemController.AddStarToStack(gameObject);
					}
				}
			}
		}

		void OnCollisionEnter(Collision other)
		{
			if (other.gameObject.tag == "Player")
			{
				// The collected flag makes only the first Player collision count.
				if (!collected)
				{
					collected = true;

					collisionTime = Time.time;
					collisionTransform = transform;
					timer = 0;

					switch (pickup)
					{
						// Each gem colour loads its particle prefab from Resources on every
						// collection, and these effects are not given a destroy timer.
						case Pickup.Gem:
							if (gemColor == GemColor.Red)
							{
								GameObject p = Resources.Load<GameObject>("Prefabs/UI/Effects/RedParticleEffect");
								Instantiate(p, transform.position, Quaternion.identity);
							}
							if (gemColor == GemColor.Green)
							{
								GameObject p = Resources.Load<GameObject>("Prefabs/UI/Effects/GreenParticleEffect");
								Instantiate(p, transform.position, Quaternion.identity);
							}
							if (gemColor == GemColor.Blue)
							{
								GameObject p = Resources.Load<GameObject>("Prefabs/UI/Effects/BlueParticleEffect");
								Instantiate(p, transform.position, Quaternion.identity);
							}
							break;
						case Pickup.Star:
							if (pickupParticlePrefab)
							{
								GameObject p = Instantiate(pickupParticlePrefab, transform.position, Quaternion.identity);
								Destroy(p, 5);
							}
							break;
						case Pickup.MegaStar:
							if (pickupParticlePrefab)
							{
								GameObject p = Instantiate(pickupParticlePrefab, transform.position, Quaternion.identity);
								// MegaStar particles are parented to the colliding player object
								// so they follow it for their 5 seconds.
								p.transform.parent = other.gameObject.transform;
								Destroy(p, 5);
							}
							break;
						default:
							break;
					}

					if (pickup == Pickup.Star)
					{
						// Stars play a random collect clip at volume 0.25 with AudioController's
						// pitch; the other types play gemSound at 0.5.
						if (collectSounds != null && collectSounds.Length > 0)
						{
							AudioController.PlayClipAt(collectSounds[Random.Range(0, collectSounds.Length)], transform.position, 0.25f, AudioController.instance.GetPitch());
						}
					}
					else if (gemSound)
					{
						AudioSource.PlayClipAtPoint(gemSound, transform.position, 0.5f);
					}

					//Update player view
					if (playerController)
					{
						player = playerController.hipsBone;
						// A MegaStar is credited as 50, any other pickup as 1.
						if (pickup == Pickup.MegaStar)
						{
							playerController.OnGemCollect(50);
						}
						else
						{
							playerController.OnGemCollect(1);
						}

					}
				}
			}
		}

		void OnTriggerEnter(Collider other)
		{
			// Touching an obstacle removes the pickup without any animation; a star goes back to
			// GemController, or is destroyed when no controller can be found.
			if (other.gameObject.tag == "Obstacle")
			{
				if (pickup != Pickup.MegaStar)
				{
					GemController.gemMaxCount = GemController.gemMaxCount - 1;
				}

				gameObject.SetActive(false);
				if (pickup == Pickup.Star)
				{
					if (gemController == null)
					{
						gemController = GameObject.FindObjectOfType<GemController>();
					}
					if (gemController)
					{
						gemController.AddStarToStack(gameObject);
					}
					else
					{
						Destroy(gameObject);
					}
				}
			}
			else if (other.gameObject.tag == "MainCamera")
			{
				// Reaching the main camera before being collected counts as a miss; this needs
				// playerController to be set.
				if (!collected)
				{
					missed = true;
					collisionTime = Time.time;
					timer = 0;
					playerController.OnGemMissed();
				}
			}
		}

		/// <summary>
		/// Repeats the obstacle branch of OnTriggerEnter for an ongoing overlap; deactivation ends
		/// further calls for this object.
		/// </summary>
		void OnTriggerStay(Collider other)
		{
			if (other.gameObject.tag == "Obstacle")
			{
				if (pickup != Pickup.MegaStar)
				{
					GemController.gemMaxCount = GemController.gemMaxCount - 1;
				}
				gameObject.SetActive(false);
				if (pickup == Pickup.Star)
				{
					if (gemController == null)
					{
						gemController = GameObject.FindObjectOfType<GemController>();
					}
					if (gemController)
					{
						gemController.AddStarToStack(gameObject);
					}
					else
					{
						Destroy(gameObject);
					}
				}
			}
		}

		public bool IsCollectedOrMissed()
		{
			return collected || missed;
		}

		/// <summary>
		/// Clears both flags and the scale so a reused star can animate again; timer is reset on
		/// the next collection or miss instead.
		/// </summary>
		public void ResetPickup()
		{
			missed = false;
			collected = false;
			transform.localScale = Vector3.one;
		}

		private void CreateShadowSprite()
		{
			gemShadow = Instantiate(Resources.Load<GameObject>("Prefabs/Objects/Gems/GemShadow"), transform.position, Quaternion.identity);

			RaycastHit hit = new RaycastHit();
			// The shadow is placed 0.05 above the first surface hit straight below, or stays at
			// the pickup's own position if nothing is hit.
			if (Physics.Raycast(transform.position, -Vector3.up, out hit))
			{
				gemShadow.transform.position = hit.point + Vector3.up * 0.05f;
			}
			gemShadow.transform.SetParent(transform);
		}

		/// <summary>
		/// Only stores the offset.
		/// </summary>
		public void CreateObjectParticles(Vector3 offset)
		{
			this.offset = offset;
		}

		/// <summary>
		/// Removes pointParticles along with the pickup when that object is set.
		/// </summary>
		private void OnDestroy()
		{
			if (pointParticles)
			{
				Destroy(pointParticles);
			}
		}
	}
}
