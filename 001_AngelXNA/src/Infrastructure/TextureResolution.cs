namespace AngelXNA.Infrastructure
{
	/// <summary>
	/// Disabled is zero; from High to Lowest, each lower resolution has a higher number.
	/// </summary>
	public enum TextureResolution
	{
		Disabled = 0,
		High,
		Medium,
		Lowest
	}
}
