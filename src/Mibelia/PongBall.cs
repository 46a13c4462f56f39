/*
 * Moves a pong ball in world space along moveDirerction at a speed that grows every second and
 * turns it on collisions by tag: paddles send it back at an angle set by where it hit, side
 * obstacles mirror its x direction, and another ball triggers a paired bounce. Rock collisions and
 * Finish triggers are reported to the PongMinigame given through SetMinigame.
 */
using UnityEngine;

namespace Mibelia
{
	public class PongBall : MonoBehaviour
	{
		public float startSpeed = 1f;
		public float resetSpeedIncrease = 0.1f;
		public float acceleration = 0.2f;
		public Vector3 moveDirerction = Vector3.forward;
		public bool freeze;
		public AudioClip wallHitSound;
		public AudioClip paddleHitSound;

		private PongMinigame pong;
		private float realSpeed;

		private Vector3 startPosition;

		private float lastPaddleHit = 0f;
		private float lastballHit = 0f;

		private int timesReset = 0;

		private void Start()
		{
			realSpeed = startSpeed;
			startPosition = transform.localPosition;
		}

		private void Update()
		{
			if (freeze)
				return;

			// Move
			transform.Translate(moveDirerction * (realSpeed * Time.deltaTime), Space.World);
			realSpeed += Time.deltaTime * acceleration;
		}

		public void SetMinigame(PongMinigame pong)
		{
			this.pong = pong;
		}

		public void ResetBall()
		{
			timesReset++;
			// Each reset raises the starting speed, e.g. the third reset gives 1 + 0.1 * 3 = 1.3;
			// RestartBall below zeroes the count.
			realSpeed = startSpeed + resetSpeedIncrease * timesReset;
			transform.localPosition = startPosition;
			moveDirerction = Vector3.forward;
		}

		public void RestartBall()
		{
			timesReset = 0;
			realSpeed = startSpeed + resetSpeedIncrease * timesReset;
			transform.localPosition = startPosition;
			moveDirerction = Vector3.forward;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (collision.gameObject.CompareTag("Player"))
			{
				// Don't react if double collision
				if (lastPaddleHit != 0 && Time.time - lastPaddleHit < 0.05f)
				{
					Debug.Log("Paddle double hit");
					return;
				}
				lastPaddleHit = Time.time;

				// Angle
				float rotationMod = collision.GetContact(0).point.x - collision.transform.position.x;
				if (transform.localPosition.z > 0f)
					moveDirerction = new Vector3(0, 0, -1);
				else
					moveDirerction = new Vector3(0, 0, 1);

				if (transform.localPosition.z > 0f)
					moveDirerction = Quaternion.Euler(0f, -rotationMod * 45f + Random.Range(-5f, 5f), 0f) * moveDirerction;
				else
					moveDirerction = Quaternion.Euler(0f, rotationMod * 45f + Random.Range(-5f, 5f), 0f) * moveDirerction;

				AudioController.PlayClipAt(paddleHitSound, transform.position, 0.7f, 1f); // play bounce sound
			}
			if (collision.gameObject.CompareTag("Obstacle"))
			{
				// x is mirrored only when the ball is on the wall's side and still moving toward
				// it, so repeated contacts cannot flip it back outward.
				if (transform.localPosition.x > 0 && moveDirerction.x > 0f)
				{
					moveDirerction = new Vector3(-(moveDirerction.x), 0f, (moveDirerction.z));
				}
				else if (transform.localPosition.x < 0 && moveDirerction.x < 0f)
				{
					moveDirerction = new Vector3(-(moveDirerction.x), 0f, (moveDirerction.z));
				}
				else
				{
					Debug.Log("strange side collision");
				}
				AudioController.PlayClipAt(wallHitSound, transform.position, 0.7f, 1f); // play bounce sound
			}
			if (collision.gameObject.CompareTag("Rock"))
			{
				// Ball in other's field, other's point
				pong.BallOutside(this);
			}
			if (collision.gameObject.CompareTag("Gem"))
			{
				// Don't react if double collision
				if (lastballHit != 0 && Time.time - lastballHit < 0.05f)
				{
					return;
				}

				// Get other ball 
				PongBall otherBall = collision.gameObject.GetComponent<PongBall>();
				if (otherBall != null)
				{
					lastballHit = Time.time;
					Vector3 rndDir = otherBall.BallCollision(moveDirerction, transform.localPosition);
					moveDirerction = rndDir;
				}
			}
		}

		/// <summary>
		/// Turns this ball by 180° minus twice the angle between its heading and the line to the
		/// other ball, and returns the other heading turned the same way; a head-on hit at angle 0
		/// reverses both.
		/// </summary>
		public Vector3 BallCollision(Vector3 moveDir, Vector3 localPos)
		{
			// Don't react if double collision
			if (lastballHit != 0 && Time.time - lastballHit < 0.05f)
			{
				Debug.Log("Ball double hit");
				return moveDir;
			}
			lastballHit = Time.time;

			Vector3 dir = localPos - transform.localPosition;

			float ownAngle = Vector2.Angle(new Vector2(moveDirerction.x, moveDirerction.z), new Vector3(dir.x, dir.z));

			moveDirerction = Quaternion.Euler(0f, 180f - ownAngle * 2f, 0f) * moveDirerction;

			return Quaternion.Euler(0f, 180f - Vector3.Angle(moveDir, -dir) * 2f, 0f) * moveDir;
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.CompareTag("Finish"))
			{
				// External walls
				pong.BallHitTrigger();
			}
		}

		private void OnTriggerExit(Collider other)
		{
		}
	}
}
