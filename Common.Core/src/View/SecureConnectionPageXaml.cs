/*
 * Gives the secure-connection page a non-generic base bound to SecureConnectionViewModel, with no
 * members.
 */
using Xamarin.Forms;
using Common.Core.ViewModel;

namespace Common.Core.View
{
    public class SecureConnectionPageXaml : BaseContentPage<SecureConnectionViewModel>
    {

    }
}
