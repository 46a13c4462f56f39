/*
 * Implements a question effect that makes a rabbit run in a straight line to a target. It plays
 * the run animation until it arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RabbitQuestionEffect : MonoBehaviour, IQuestionEffect {
	public Transform runTarget;
	private Animator animatr;
	private bool running = false;
	private readonly float runSpeed = 1.3f;

	// Start is called before the first frame update
	void Start() {

	}

	// Update is called once per frame
	void Update() {

	}

	/// <summary>
	/// The running flag is never cleared in this class, so the effect can start at most once per
	/// instance. Without an Animator or a target, it does nothing.
	/// </summary>
	public void StartEffect() {
		if(running) return;
		animatr = GetComponent<Animator>();
		if(!animatr || !runTarget) return;
		running = true;
		StartCoroutine(RunToTarget());
	}

	public void StopEffect() {

	}

	IEnumerator RunToTarget() {
		WaitForEndOfFrame w = new WaitForEndOfFrame();
		animatr.SetBool("run", true);
		transform.LookAt(runTarget);

		// The direction is fixed at the start, so a target that moves afterwards is not followed.
		Vector3 dir = (runTarget.position - transform.position).normalized;

		// The loop stops once the squared distance is 0.1 or less, which is about 0.32 units. The
		// rabbit moves 1.3 units per second in world space.
		while((transform.position - runTarget.position).sqrMagnitude > 0.1f) {
			transform.Translate(dir * runSpeed * Time.deltaTime, Space.World);
			yield return w;
		}

		animatr.SetBool("run", false);
	}
}
