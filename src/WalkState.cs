/// <summary>
/// Each side has an up and a down state, and standing still.
/// </summary>
public enum WalkState
{
	RightUp,
	RightDown,
	LeftUp,
	LeftDown,
	stand
}
