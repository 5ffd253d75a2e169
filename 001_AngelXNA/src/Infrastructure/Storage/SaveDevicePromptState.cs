/*
 * Internal prompt states for selection, cancel and disconnect cases; None is zero.
 */
namespace AngelXNA.Infrastructure.Storage
{
	internal enum SaveDevicePromptState 
	{
		None,
		ShowSelector,
		ShowingSelector,
		PromptForCanceled,
		ForceCanceledReselection,
		PromptForDisconnected,
		ForceDisconnectedReselection
	}
}
