/*
 * Content page variant that gets a new view model instance from DependencyService instead of
 * constructing it.
 */
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    public class BaseContentPageDI<T> : BaseContentPage<T> where T : BaseViewModel, new()
    {
        protected override T CreateViewModel()
        {
            return DependencyService.Get<T>(DependencyFetchTarget.NewInstance);
        }
    }
}
