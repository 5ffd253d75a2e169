/*
 * Declares one method that receives a Message and returns nothing.
 */
namespace AngelXNA.Messaging
{
	public interface IMessageListener
	{
		void ReceiveMessage(Message message);
	}
}
