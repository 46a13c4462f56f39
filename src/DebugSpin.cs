using UnityEngine;

public class DebugSpin : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // Spins 10 degrees per second around world up, regardless of its own tilt.
        transform.Rotate(Vector3.up, Time.deltaTime * 10, Space.World);
    }
}
