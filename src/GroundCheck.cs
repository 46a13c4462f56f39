/*
 * Reports grounded when a sphere of groundRadius, centered groundedOffset along world y from this
 * object, overlaps any collider on the groundMask layers.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour
{
	[SerializeField] [Tooltip("Defines which layers to check for collisions (Should be different from player layer)")]
	private LayerMask groundMask;
	
	[SerializeField]
	[Tooltip("Useful for rough ground")]
	private float groundedOffset = -0.22f;
	
	[SerializeField]
	[Tooltip("The radius of the grounded check")]
	private float groundRadius = 0.28f;

	public bool IsGrounded()
	{
		var position = transform.position;
		// The default offset of -0.22 puts the sphere's center below the pivot.
		return Physics.CheckSphere(new Vector3(position.x, position.y + groundedOffset,position.z),
			groundRadius, groundMask);
	}
}
