namespace AngelXNA.Infrastructure
{
	/// <summary>
	/// WORLD is zero, so a default value means world space.
	/// </summary>
	public enum ObjectSpace
	{
		WORLD,
		SCREEN
	}
}
