namespace ProGrids
{
	/// <summary>
	/// Axis values are powers of two with None as 0, so positive and negative axes can be combined
	/// by bitwise OR.
	/// </summary>
	public enum Axis
	{
		None = 0,
		X = 1,
		Y = 2,
		Z = 4,
		NegX = 8,
		NegY = 16,
		NegZ = 32
	}
}
