/*
 * Plays a clip when the object touches a collider tagged Ground, then ignores ground contacts for
 * two real seconds, so bounces within that window play no extra sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia {
public class GroundHit : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip groundHit;
    private bool hitGround;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnCollisionEnter(Collision collision) {
        if(collision.gameObject.CompareTag("Ground") && !hitGround) {
            audioSource.PlayOneShot(groundHit);
            hitGround = true;
            StartCoroutine(HitDelay());
        }
    }

    private IEnumerator HitDelay() {
        yield return new WaitForSecondsRealtime(2.0f);
        hitGround = false;
    }
}
}
