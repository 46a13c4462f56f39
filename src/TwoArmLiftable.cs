/*
 * Lets two hands lift an object together. While both hand-tagged colliders are inside its trigger,
 * the object rises to the height of the point midway between the hands.
 */
using UnityEngine;

public class TwoArmLiftable : MonoBehaviour {
	private Vector3 originalPosition;
	private Quaternion originalRotation;
	private Transform originalParent;

	public bool rightHandColliding = false;
	public bool leftHandColliding = false;

	/// <summary>
	/// These references come from the most recent trigger entry for each tag. They keep their last
	/// value after the hand leaves.
	/// </summary>
	private Transform rightHand;
	private Transform leftHand;

	private void Start() {
		originalPosition = transform.localPosition;
		originalRotation = transform.rotation;
		originalParent = transform.parent;
	}

    void Update() {
        if(rightHandColliding && leftHandColliding) {
			Vector3 handPos = (rightHand.transform.position + leftHand.transform.position) * .5f;

			// The object only ever moves up. Lowering the hands leaves it at its highest point.
			if(handPos.y > transform.position.y) {
				transform.position = new Vector3(transform.position.x, handPos.y, transform.position.z);
			}
		}
    }

	/// <summary>
	/// Tags decide which hand entered, so hand colliders must be tagged HandLeft or HandRight.
	/// </summary>
	private void OnTriggerEnter(Collider other) {
		if(other.transform.CompareTag("HandLeft")) {
			leftHandColliding = true;
			leftHand = other.transform;
		}
		if(other.transform.CompareTag("HandRight")) {
			rightHandColliding = true;
			rightHand = other.transform;
		}
	}

	private void OnTriggerExit(Collider other) {
		if(other.transform.CompareTag("HandLeft")) {
			leftHandColliding = false;
		}
		if(other.transform.CompareTag("HandRight")) {
			rightHandColliding = false;
		}
	}
}
