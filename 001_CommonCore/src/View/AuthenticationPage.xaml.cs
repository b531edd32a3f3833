using Common.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.View
{
    /// <summary>
    /// XAML roots cannot be generic types, so this class closes BaseTabbedPage over
    /// AuthenticationViewModel.
    /// </summary>
    public class AuthenticationPageXaml : BaseTabbedPage<AuthenticationViewModel>
    {}
}
