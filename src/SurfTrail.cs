/*
 * Jitters the object sideways along local X by up to 0.005 around its start. The motion runs at 20
 * radians per second, and phaseOffset shifts it in seconds.
 */
using UnityEngine;

public class SurfTrail : MonoBehaviour {
    public float phaseOffset = 0;
    private Vector3 initialPosition;

    void Start() {
        initialPosition = transform.localPosition;
    }

    void Update() {
        Vector3 pos = new Vector3(Mathf.Sin((Time.time + phaseOffset) * 20), 0, 0) * 0.005f;
        transform.localPosition = initialPosition + pos;
    }
}
