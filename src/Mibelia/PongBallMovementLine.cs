/*
 * Draws a guide line from this object along the ball's current direction, bending once where a
 * raycast within lineLength hits an Obstacle-tagged collider.
 */
using UnityEngine;

namespace Mibelia
{
	public class PongBallMovementLine : MonoBehaviour
	{
		public float lineLength = 5f;
		public PongBall ball;
		public LineRenderer line;
		private float ballRadius = 0.25f;

		private void Start()
		{
			if (ball == null)
				ball = transform.GetComponentInParent<PongBall>();
			if (line == null)
				line = GetComponent<LineRenderer>();
		}

		private void Update()
		{
			if (ball == null)
				return;
			if (line == null)
				return;
			// Add texture to be moving once
			float width = line.startWidth;
			// Tiles the texture once per line width, e.g. a width of 0.5 gives a scale of 2.
			line.material.mainTextureScale = new Vector2(1f / width, 1f);

			// Generic pointing to somewhere / bounce off line
			Vector3 endPoint = Vector3.zero;
			float firstL = 0f;
			if (Physics.Raycast(transform.position, ball.moveDirerction, out RaycastHit hit, lineLength))
			{
				if (hit.transform.CompareTag("Obstacle"))
				{
					// Pulled back by the ball radius so the bend sits where the ball centre would
					// turn; Vector3.zero serves as the no-hit marker below.
					endPoint = hit.point - ball.moveDirerction * ballRadius; // cut endpoint half the width ahead
					firstL = (endPoint - transform.position).magnitude;
				}
			}
			if (endPoint != Vector3.zero)
			{
				// Hit something, bouncing line
				line.positionCount = 3;
				// The second leg mirrors x, matching the wall bounce in PongBall, and uses the
				// remaining length, e.g. 5 - 2 = 3 units.
				line.SetPositions(new[]
				{
					transform.position,
					endPoint,
					endPoint + new Vector3(-ball.moveDirerction.x, ball.moveDirerction.y, ball.moveDirerction.z) * (lineLength - firstL)
				});
			}
			else
			{
				// No hits, straight line
				line.positionCount = 2;
				line.SetPositions(new[]
				{
					transform.position,
					transform.position + ball.moveDirerction*lineLength
				});
			}
		}
	}
}
