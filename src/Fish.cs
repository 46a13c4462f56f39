/*
 * Circles the object around its starting point in the horizontal plane. The angle in degrees is
 * time times orbitSpeed, so the default of 3 takes 120 seconds per lap.
 */
using UnityEngine;

public class Fish : MonoBehaviour {
    public float orbitRadius = 3;
    public float orbitSpeed = 3;

    private Vector3 pivot;

    void Start() {
        pivot = transform.position;
    }

    void Update() {
        float angle = Time.time * orbitSpeed;
        transform.position = pivot + (Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward) * orbitRadius;
        // The object is pitched 90 degrees and yawed half a turn past the orbit angle.
        transform.rotation = Quaternion.Euler(90, angle + 180, 0);
    }
}
