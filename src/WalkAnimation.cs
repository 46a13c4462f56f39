/*
 * Turns completed step gestures into walk animation triggers. It registers itself and the left and
 * right step gestures with the gesture manager on start and unregisters itself on destroy.
 */
using UnityEngine;

public class WalkAnimation : MonoBehaviour, GestureListener {
	private Animator animator;

	// Start is called before the first frame update
	void Start() {
		if(GestureManager.instance) {
			GestureManager.instance.RegisterListener(this);
			GestureManager.instance.RegisterGesture(new StepLeftGesture());
			GestureManager.instance.RegisterGesture(new StepRightGesture());
		}
	}

	void OnDestroy() {
		if(GestureManager.instance) {
			GestureManager.instance.RemoveListener(this);
		}
	}

	public void OnGestureCompleted(GenericGesture gesture) {
		// Completed gestures are ignored while the UI overlay blocks movement.
		if(Mibelia.UIController.instance.IsOverlayBlockingMovement()) {
			return;
		}
		if(!animator) animator = GetComponent<Animator>();
		// Setting one step trigger clears the opposite one, so a pending step in the other
		// direction cannot fire afterwards.
		switch(gesture.Name) {
			case "stepleft":
				animator.SetTrigger("Step Left");
				animator.ResetTrigger("Step Right");
				break;
			case "stepright":
				animator.SetTrigger("Step Right");
				animator.ResetTrigger("Step Left");
				break;
		}
	}

	public void OnGestureEnded(GenericGesture gesture) {

	}
}
