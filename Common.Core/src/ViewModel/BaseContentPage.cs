/*
 * Binds each page to a TViewModel, either one passed in or one built lazily by CreateViewModel,
 * which by default calls the parameterless constructor.
 */
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class BaseContentPage<TViewModel> : MainBaseContentPage where TViewModel : BaseViewModel, new()
	{
		protected TViewModel _viewModel;

		~BaseContentPage()
		{
			_viewModel = null;
		}

		public TViewModel ViewModel => _viewModel ?? (_viewModel = CreateViewModel());
		//If want to custom ContentPage with ViewModel
		protected virtual TViewModel CreateViewModel()
		{
			return new TViewModel();
		}

		protected BaseContentPage()
		{
			// ViewModel is read here, so an override of CreateViewModel runs before a derived
			// constructor's body and cannot rely on that class's fields.
			BindingContext = ViewModel;
		}

		protected BaseContentPage(TViewModel viewModel)
		{
			_viewModel = viewModel;
			BindingContext = ViewModel;
		}
	}
}
