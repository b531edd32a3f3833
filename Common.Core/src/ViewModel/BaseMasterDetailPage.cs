using System.Linq;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// The root view of the application.
	/// Contains the logic in which it's child pages are pushed
	/// </summary>
	public class BaseMasterDetailPage : MasterDetailPage
	{
		public BaseMasterDetailPage()
		{
			subscribeToIncomingPayload();
		}

		public virtual void UnsubscribeFromMessages()
		{
		}

		protected virtual void SubscribeToMessages()
		{
		}

		private void subscribeToIncomingPayload()
		{
			// Payload messages are forwarded to OnIncomingPayload until the first
			// NavigationPageChanged message. After that this page stops receiving them.
			MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived",
				 (app, payload) =>
				 {
					 OnIncomingPayload(payload);
				 });

			MessagingCenter.Subscribe<ApplicationBase>(this, "NavigationPageChanged", sender =>
			{
				MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
			});
		}

		protected virtual void Initialize()
		{
		}

		protected virtual void OnIncomingPayload(NotificationPayload payload)
		{
		}

		public void NavigateToPage(Page page)
		{
			navigate(page, () => Detail.Navigation.SmartPush(page));
		}

		/// <summary>
		/// Closes the menu, then skips navigation if the top page is already the same type as the
		/// new one.
		/// </summary>
		private void navigate(Page page, System.Action navigationMethod)
		{
			//Hide Master Page
			IsPresented = false;

			//Test if the page is already there
			Page content = Detail.Navigation.NavigationStack.LastOrDefault();
			if (content != null && content.GetType() == page.GetType())
			{
				return;
			}

			// An open modal is closed first. Errors from closing it are ignored so the push still
			// happens.
			if (Detail.Navigation.ModalStack.Any())
			{
				//Hide previous modal
				try
				{
					Detail.Navigation.SmartPopModal(false);
				}
				catch (System.Exception) { }
			}

			// Navigate
			navigationMethod.Invoke();

		}
	}
}
