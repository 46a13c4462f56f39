/*
 * Animates a cart from squat progress. Progress is clamped to 0 to 1, so a squat of 0.5 turns the
 * wheels by 5 and -5 degrees and lowers the cart 0.025 below its start.
 */
using UnityEngine;

public class Cart : MonoBehaviour {
    public GameObject leftWheels;
    public GameObject rightWheels;

    private Vector3 initialPosition;

    void Start() {
        initialPosition = transform.localPosition;
    }

    void Update() {
        if(GestureManager.instance) {
            float squat = Mathf.Clamp01(GestureManager.instance.GetGestureProgress("squat"));
            leftWheels.transform.localRotation = Quaternion.Euler(0, squat * 10, 0);
            rightWheels.transform.localRotation = Quaternion.Euler(0, -squat * 10, 0);
            transform.localPosition = initialPosition - (squat * new Vector3(0, 0.05f, 0));
        }
    }
}
