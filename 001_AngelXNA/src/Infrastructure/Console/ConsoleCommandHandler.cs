/*
 * Console command delegate: an object array of inputs in, one object out.
 */
namespace AngelXNA.Infrastructure.Console
{
	public delegate object ConsoleCommandHandler(object[] input);
}
