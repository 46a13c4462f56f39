/// <summary>
/// Values run 0 to 16 with no gaps, 17 joints in all.
/// </summary>
public enum Joints
{
	spineBase = 0,
	spineMid = 1,
	spineShoulder = 2,
	leftShoulder = 3,
	rightShoulder = 4,
	leftHip = 5,
	rightHip = 6,
	leftElbow = 7,
	rightElbow = 8,
	leftHand = 9,
	rightHand = 10,
	leftKnee = 11,
	rightKnee = 12,
	leftFoot = 13,
	rightFoot = 14,
	leftToe = 15,
	rightToe = 16,
}
