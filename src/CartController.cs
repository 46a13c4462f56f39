/*
 * Drives a rolling cart's visuals each frame. The spring tension sets the spring blend shape, the
 * board height and the avatar position. The spline follower's speed sets the wheel particle rate
 * and the gravel sound volume. Start fills any unassigned references by name or hierarchy search,
 * so the scene needs objects named LeftWheelParticles and RightWheelParticles, and this object
 * needs a parent.
 */
using System;
using Dreamteck.Splines;
using Mibelia;
using UnityEngine;

public class CartController : MonoBehaviour {
	public float ParticleMultiplier = 1f;
	public Vector3 avatarPositionOffset = Vector3.zero;

	public GameObject board;
	public AudioClip gravelSFX;

	private AudioSource audioSource;

	public ParticleSystem lefWheelParticle;
	public ParticleSystem rightWheelParticle;

	public SkinnedMeshRenderer spring;
	public GameObject avatar;

	/// <summary>
	/// Tension is 0 for the board at its rest position. Toward 1, the board moves by the full
	/// offset from upLocation to downLocation.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float springTensionValue;

	public Transform upLocation; // up location of cart's board
	public Transform downLocation; // down location of cart's board

	private SplineFollower splineFollower;
	private PlayerController playerController;
	public Vector3 initBoardPosition = Vector3.zero;
	private float deltaY = 0.008311f;

	private void Awake() {
	}

	private void Start() {
		if(!spring)
			spring = GetComponent<SkinnedMeshRenderer>();

		if(!board)
			board = GameObject.Find("carBoard");

		if(!splineFollower)
			// ignores enabled/disabled status of the component
			splineFollower = transform.GetComponentInParent<SplineFollower>();

		if(!lefWheelParticle) {
			lefWheelParticle = GameObject.Find("LeftWheelParticles").GetComponent<ParticleSystem>();
		}

		if(!rightWheelParticle) {
			rightWheelParticle = GameObject.Find("RightWheelParticles").GetComponent<ParticleSystem>();
		}

		if(board) {
			initBoardPosition = board.transform.localPosition;
		}

		if(!upLocation && GameObject.Find("UpLocation")) {
			upLocation = GameObject.Find("UpLocation").transform;
		}

		if(!downLocation && GameObject.Find("DownLocation")) {
			downLocation = GameObject.Find("DownLocation").transform;
		}

		if(board) {
			initBoardPosition = board.transform.localPosition;
		}

		if(!audioSource) {
			audioSource = GetComponent<AudioSource>();
		}

		// The cart is expected to sit directly under the object holding the PlayerController.
		playerController = transform.parent.gameObject.GetComponent<PlayerController>();
	}

	void OnDrawGizmos() {
	}

	// Update is called once per frame
	void Update() {
		// The board is moved before the particles and sound are updated, so the avatar follows the
		// current frame's tension.
		HandleCartSpring();
		UpdateParticleRate();
		UpdateSoundFX();
	}

	/// <summary>
	/// Tension is clamped to 0 through 0.99, which keeps the blend weight below 100. The board
	/// moves along the vector from up to down scaled by tension. For example, a tension of 0.5 with
	/// an offset of (0, -0.2, 0) puts the board at its start plus (0, -0.1, 0).
	/// </summary>
	private void HandleCartSpring() {
		if(springTensionValue < 0)
			springTensionValue = 0f;

		if(springTensionValue >= 1f)
			springTensionValue = 0.99f;

		if(spring)
			spring.SetBlendShapeWeight(0, springTensionValue * 100f);

		var deltaPose = (downLocation.localPosition - upLocation.localPosition) * springTensionValue;
		board.transform.localPosition = initBoardPosition + deltaPose;

		if(avatar) {
			// The avatar is first snapped to the board's world position, then the offset is added
			// in the avatar's local space.
			avatar.transform.position = board.transform.position;
			avatar.transform.localPosition = avatar.transform.localPosition + avatarPositionOffset;
		}
	}

	/// <summary>
	/// Both wheels emit at speed to the power of ParticleMultiplier, plus speed. For example, a
	/// speed of 4 with a multiplier of 1 gives 8 particles per second.
	/// </summary>
	public void UpdateParticleRate() {
		var emissionLeft = lefWheelParticle.emission;
		var emissionRight = rightWheelParticle.emission;
		emissionLeft.rateOverTime = Mathf.Pow(splineFollower.followSpeed, ParticleMultiplier) +
			splineFollower.followSpeed;
		emissionRight.rateOverTime = Mathf.Pow(splineFollower.followSpeed, ParticleMultiplier) +
			splineFollower.followSpeed;
	}

	public void UpdateSoundFX() {
		// Volume scales with speed, so a speed of 5 gives half volume. The clip restarts only if
		// it was swapped out or has stopped.
		audioSource.volume = splineFollower.followSpeed / 10;
		if(audioSource.clip != gravelSFX || !audioSource.isPlaying) {
			audioSource.clip = gravelSFX;
			audioSource.Play();
		}
	}
}
