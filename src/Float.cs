/*
 * Bobs the object vertically by adding a small sine step to the stored position each frame.
 * Because the steps accumulate, the height follows the running sum of the sine.
 */
using UnityEngine;

public class Float : MonoBehaviour {
	public float phase;
	private Vector3 originalPosition;
	private float frequency = .01f;
	private float amplitude = .0005f;

	private void Start() {
		originalPosition = transform.position;
	}

	void Update() {
		// The stored position is overwritten every frame, so each step builds on the last one
		// rather than on the start point.
		transform.position = originalPosition = originalPosition + (Mathf.Sin(phase) * amplitude * Vector3.up);
		phase += frequency;
	}
}
