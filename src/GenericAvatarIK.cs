using UnityEngine;

public class GenericAvatarIK : MonoBehaviour {

	public GameObject target;
	public GameObject hint;
	private Animator animator;

	// Start is called before the first frame update
	void Start() {
		animator = GetComponent<Animator>();
	}

	// Update is called once per frame
	void Update() {
	}

	/// <summary>
	/// Unity calls this only on Animator layers that have IK Pass enabled.
	/// </summary>
	void OnAnimatorIK() {
		if(animator && target) {
			animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1f);
			animator.SetIKPosition(AvatarIKGoal.RightHand, target.transform.position);

			// hint must be assigned whenever target is, because it is not null-checked.
			animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, 1f);
			animator.SetIKHintPosition(AvatarIKHint.RightElbow, hint.transform.position);
		}
	}
}
