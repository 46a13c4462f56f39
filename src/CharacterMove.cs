/*
 * Slides the object toward world negative Z at one unit per second.
 */
using UnityEngine;

public class CharacterMove : MonoBehaviour {
	private void Start() {
	}

	void Update() {
		gameObject.transform.position += Vector3.back * Time.deltaTime;
	}
}
