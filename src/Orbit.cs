/*
 * Rotates the object around a center transform at a fixed rate about the given axis.
 */
using UnityEngine;
public class Orbit : MonoBehaviour {
    public float degreesPerSecond = 10f;
    public Vector3 orbitAxis = Vector3.up;

    public Transform center;

    private void Awake() {
        // Without an assigned center, the object orbits its own position and therefore only spins
        // in place.
        if(center == null) {
            center = gameObject.transform;
        }
    }


    void Update(){
        transform.RotateAround(center.position, orbitAxis, degreesPerSecond * Time.deltaTime);
    }
}
