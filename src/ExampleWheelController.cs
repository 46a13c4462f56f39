/*
 * Spins the wheel about its local x axis with the arrow keys and feeds its spin rate to a
 * material's _MotionAmount property.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
	static class Uniforms
	{
		/// <summary>
		/// The cached property ID avoids looking up the name on every SetFloat call.
		/// </summary>
		internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
	}

	public float acceleration;
	public Renderer motionVectorRenderer;

	private Rigidbody m_Rigidbody;

	private void Start()
	{
		m_Rigidbody = GetComponent<Rigidbody>();
		m_Rigidbody.maxAngularVelocity = 100.0f;
	}

	private void Update()
	{
		if (Input.GetKey(KeyCode.UpArrow))
		{
			m_Rigidbody.AddRelativeTorque(new Vector3(-1.0f * acceleration, 0, 0), ForceMode.Acceleration);
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			m_Rigidbody.AddRelativeTorque(new Vector3(1.0f * acceleration, 0, 0), ForceMode.Acceleration);
		}

		// An angular velocity of -10 rad/s gives 0.1; the clamp caps the value at ±0.25, which is
		// reached at 25 rad/s.
		float motionAmount = -m_Rigidbody.angularVelocity.x / 100.0f;
		if (motionVectorRenderer)
		{
			motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAmount, -.25f, .25f));
		}
	}
}
