namespace Common.Core.ViewModel
{
    /// <summary>
    /// A page that drops its MessagingCenter subscriptions when navigation takes it away.
    /// </summary>
    public interface ISubscriber
    {
        void UnsubscribeFromMessages();
    }
}
