/*
 * Declares a SearchBar subclass whose shown code adds no members or behaviour.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class MinimalSearchBar : SearchBar
    {
        public MinimalSearchBar()
        {
        }
    }
}
