/*
 * Holds a public followSpeed value, default 1, and has no behaviour of its own.
 */
using UnityEngine;

public class FallArea : MonoBehaviour {
	public float followSpeed = 1f;
}
