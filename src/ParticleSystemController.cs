/*
 * Destroys its own GameObject once the attached particle system is no longer alive, meaning no
 * live particles remain and emission has stopped.
 */
using UnityEngine;

public class ParticleSystemController : MonoBehaviour
{
    public ParticleSystem ps;

    void Start() {
        ps = GetComponent<ParticleSystem>();
    }

    void Update() {
        if(ps != null) {
            if(ps.IsAlive() == false) {
                Destroy(gameObject);
            }
        }
    }
}
