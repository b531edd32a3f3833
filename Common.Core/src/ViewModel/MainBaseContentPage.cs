using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class MainBaseContentPage : ContentPage
	{
		private bool _isLoaded;

		/// <summary>
		/// Given to the navigation bar while this page is shown.
		/// </summary>
		public Color BarTextColor { get; set; } = Color.Default;

		public Color BarBackgroundColor { get; set; } = ApplicationBase.Current?.MainAppColor ?? Color.Default;

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (Parent is NavigationPage navigationPage)
			{
				navigationPage.BarTextColor = BarTextColor;
				navigationPage.BarBackgroundColor = BarBackgroundColor;
			}

			if (_isLoaded)
				return;
			_isLoaded = true;
			OnLoaded();
		}

		/// <summary>
		/// Raised once, when the page first appears.
		/// </summary>
		protected virtual void OnLoaded()
		{
		}
	}
}
