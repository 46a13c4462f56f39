/*
 * Snaps the object to the ground hit by a downward ray, keeping it heightOffset above the hit
 * point. The ray ignores layer 2, Unity's built-in Ignore Raycast layer.
 */
using UnityEngine;

public class KeepGrounded : MonoBehaviour {
	public float heightOffset = 1f;

	void LateUpdate() {
		int layerMask = 1 << 2;
		layerMask = ~layerMask;

		RaycastHit hit;

		Vector3 from = transform.position;
		from.y += heightOffset;

		// The ray reaches four times heightOffset. When nothing is hit within that distance, the
		// position is left unchanged.
		if(Physics.Raycast(transform.position, Vector3.down, out hit, heightOffset * 4, layerMask)) {
			Vector3 pos = hit.point;
			pos.y += heightOffset;
			transform.position = pos;
		}
	}
}
