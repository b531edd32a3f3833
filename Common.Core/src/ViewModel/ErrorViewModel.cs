/*
 * View model exposing a single bindable error message that notifies bindings when set.
 */
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class ErrorViewModel : BaseViewModel
	{	
		string _errorMessage;
		public string ErrorMessage
		{
			set { SetPropertyChanged(ref _errorMessage, value); }
			get { return _errorMessage; }
		}
	}
}
