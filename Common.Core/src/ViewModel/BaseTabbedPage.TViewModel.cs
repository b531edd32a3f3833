using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// Default base tabbed page.
	/// </summary>
	public class BaseTabbedPage<TViewModel> : MainBaseTabbedPage where TViewModel : BaseViewModel, new ()
	{
		/// <summary>
		/// The view model.
		/// </summary>
		protected TViewModel _viewModel;

		/// <summary>
		/// The view model.
		/// </summary>
		public TViewModel ViewModel
		{
			// The view model is created on first access through the virtual CreateViewModel, which
			// lets BaseTabbedPageDI supply it.
			get { return _viewModel ?? (_viewModel = CreateViewModel()); }
		}

        /// <summary>
        /// Finalizer for BaseTabbedPage.
        /// </summary>
        ~BaseTabbedPage()
        {
            _viewModel = null;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="BaseTabbedPage{TViewModel}"/> class.
        /// </summary>
        public BaseTabbedPage()
		{
			// Reading ViewModel here calls the virtual CreateViewModel before any derived
			// constructor body has run.
			BindingContext = ViewModel;
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="BaseTabbedPage{TViewModel}"/> class.
		/// </summary>
		/// <param name="viewModel">View model.</param>
		public BaseTabbedPage(TViewModel viewModel)
		{
			_viewModel = viewModel;
            // If null is passed, the getter creates a view model instead.
            BindingContext = ViewModel;
		}

		/// <summary>
		/// Creates the view model.
		/// </summary>
		/// <returns>The view model.</returns>
		protected virtual TViewModel CreateViewModel()
		{
			return new TViewModel();
		}
	}
}
