namespace AngelXNA.Infrastructure 
{
	public delegate void TaskFunction(object state);
    /// <summary>
    /// The completion callback gets the finished task together with an exception value.
    /// </summary>
    public delegate void TaskComplete(Task task, System.Exception error);
}
