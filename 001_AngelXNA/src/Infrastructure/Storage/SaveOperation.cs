/*
 * Internal enum with a single member, Save, whose value is zero.
 */
namespace AngelXNA.Infrastructure.Storage
{
	internal enum SaveOperation 
	{
		Save
	}	
}
