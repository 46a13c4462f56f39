/*
 * Plays one hit sound at a slightly varied pitch the first time this object touches something
 * tagged Score; HitReset re-arms it for the next hit.
 */
using UnityEngine;

public class BowlingHit : MonoBehaviour
{
    public static BowlingHit instance;

    public AudioSource audioSource;
    public AudioClip bowlingHit;

    private bool hit = false;

    void Awake()
    {
        instance = this;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Score")
        {
            if (hit == false)
            {
                // Pitch lands between 0.9 and 1.1; for example, Random.value 0.5 gives exactly 1.
                audioSource.pitch = 1 + (Random.value * 0.2f) - 0.1f;
                audioSource.PlayOneShot(bowlingHit);
                hit = true;
                audioSource.pitch = 1;
            }
        }
    }

    public void HitReset()
    {
        hit = false;
    }
}
