namespace AngelXNA.Infrastructure
{
	/// <summary>
	/// WORLD_SPACE is zero, so a default value means world space.
	/// </summary>
	public enum ObjectSpace
	{
		WORLD_SPACE,
		SCREEN_SPACE
	}
}
