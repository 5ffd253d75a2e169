namespace AngelXNA.Actors
{
	/// <summary>
	/// Components get the two calls below when their actor is added to or removed from the world.
	/// </summary>
	public interface IActorComponent
	{
		// When an actor is added/removed from the world, these are called. Use them to do things you 
		// don't want to do while an actor is in static mode.
		void AddedToWorld();
		void RemovedFromWorld();
	}
}
