/*
 * Shows an error message: the constructor builds the compiled XAML layout, then passes the message
 * to the view model supplied by the generic base page.
 */
using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ErrorPageXaml
    {
        public ErrorPage(string errorMessage)
        {
            InitializeComponent();
            ViewModel.ErrorMessage = errorMessage;
        }
    }

    public class ErrorPageXaml : BaseContentPage<ErrorViewModel> { }
}
