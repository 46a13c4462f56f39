/*
 * Bomb pickup that plays a sound, notifies the player and spawns particles when the player's
 * collider touches it, and removes the other bombs linked to it. It marks itself missed when the
 * camera trigger passes it without a hit, and hides 5 seconds after that. It destroys itself when
 * overlapping an object tagged Obstacle.
 */
using UnityEngine;

namespace Mibelia {
public class HarmfulPickup : MonoBehaviour {
    public AudioClip collectSound;
    public GameObject collectParticlePrefab;

    private bool collected;
    private bool missed;//to make sure we don't try doing anything if we missed it
    private float timer;//time after collected or after missed

    private PlayerController playerController;

    /// <summary>
    /// Set by SetLinked; may include this pickup and null entries, both of which are skipped on
    /// collection.
    /// </summary>
    private HarmfulPickup[] linkedPickups;
    // Use this for initialization
    void Start () {
        // Prefers the controller's static player reference and otherwise searches the scene once.
        if (GemController.playerController==null)
        {
            playerController = FindObjectOfType<PlayerController>();
        }
        else
        {
            playerController = GemController.playerController;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Collection hides the object on the next frame instead of destroying it.
        if (collected)
        {
            gameObject.SetActive(false);
        }
        if(missed)
        {
            timer += Time.deltaTime;
            // A missed bomb stays visible for 5 seconds after the camera passes.
            if (timer>5)
            {
                gameObject.SetActive(false);
            }
        }
	}

    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("Player")&&!collected)
        {
            collected = true;
            timer = 0;
            AudioController.PlayClipAt(collectSound, transform.position, 1f, 0.8f);
            if (playerController)
            {
                playerController.OnHarmfulPickupCollect();
            }
            if (collectParticlePrefab)
            {
                CreateParticles();
            }
            // Other linked bombs show their particles and are destroyed, so one hit removes the
            // whole group.
            if (linkedPickups!=null)
            {
                foreach (HarmfulPickup harmPickup in linkedPickups)
                {
                    if (harmPickup!=null&&harmPickup!=this)
                    {
                        harmPickup.CreateParticles();
                        Destroy(harmPickup.gameObject);
                    }
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Obstacle overlap destroys the bomb at once, on entry or while staying.
        if (other.gameObject.tag == "Obstacle")
        {
            Destroy(gameObject);
            return;
        }
        if (other.gameObject.tag == "MainCamera" &&!collected)
        {
            missed = true;
            timer = 0;
            if (playerController)
            {
                playerController.OnHarmfulPickupPassed();
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "Obstacle")
        {
            Destroy(gameObject);
            return;
        }
    }

    public void CreateParticles()
    {
        GameObject particle = Instantiate(collectParticlePrefab, transform.position, Quaternion.identity);
        Destroy(particle, 5);
    }

    public void SetLinked(HarmfulPickup[] harmfuls)
    {
        linkedPickups = harmfuls;
    }
}
}
