namespace Common.Core.ViewModel
{
	/// <summary>
	/// The data of a push notification, sent with the IncomingPayloadReceived message.
	/// </summary>
	public class NotificationPayload
	{
	}
}
