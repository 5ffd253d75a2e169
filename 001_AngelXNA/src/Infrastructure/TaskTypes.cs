/*
 * Delegates for a task body and a completion callback given Task and Exception.
 */
namespace AngelXNA.Infrastructure 
{
	public delegate void TaskFunction(object state);
    public delegate void TaskComplete(System.Threading.Tasks.Task task, System.Exception error);
}
