/*
 * Three responses, Nothing, Prompt or Force, with Nothing as zero.
 */
namespace AngelXNA.Infrastructure.Storage
{
	public enum SaveDeviceEventResponse {
		Nothing,
		Prompt,
		Force
	}
}
