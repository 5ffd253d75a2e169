namespace AngelXNA.Infrastructure 
{
	/// <summary>
	/// Implemented by types that can be cached.
	/// </summary>
	public interface ICacheableResource
	{
		/// <summary>
		/// Determines if this object is currently being used by the game.
		/// </summary>
		/// <returns>True if in use; false otherwise.</returns>
		bool IsInUse();

		/// <summary>
		/// Clone this object.
		/// </summary>
		/// <returns>Clone of the original object.</returns>
		object Clone();					
	}
}
