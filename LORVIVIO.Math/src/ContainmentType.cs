namespace LORVIVIO.Math
{
	/// <summary>
	/// How one shape relates to another.
	/// </summary>
	public enum ContainmentType
	{
		Disjoint,
		Intersects
	}
}
