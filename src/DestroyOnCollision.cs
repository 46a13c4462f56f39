/*
 * Hides this object by deactivating it, without destroying it, when a Player-tagged object
 * collides with it.
 */
using UnityEngine;

public class DestroyOnCollision : MonoBehaviour {
    private void OnCollisionEnter(Collision other) {
        if(other.gameObject.tag == "Player") {
            gameObject.SetActive(false);
        }
    }
}
