/// <summary>
/// Numbers seventeen body joints from 0 to 16; the explicit values keep each member's integer fixed
/// when members are reordered.
/// </summary>
public enum Joints
{
	SpineBase = 0,
	SpineMid = 1,
	SpineShoulder = 2,
	LeftShoulder = 3,
	RightShoulder = 4,
	LeftHip = 5,
	RightHip = 6,
	LeftElbow = 7,
	RightElbow = 8,
	LeftHand = 9,
	RightHand = 10,
	LeftKnee = 11,
	RightKnee = 12,
	LeftFoot = 13,
	RightFoot = 14,
	LeftToe = 15,
	RightToe = 16,
}
