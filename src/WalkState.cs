/// <summary>
/// Each side has an up and a down state, four in all.
/// </summary>
public enum WalkState
{
	RightUp,
	RightDown,
	LeftUp,
	LeftDown
}
