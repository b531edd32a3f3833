/*
 * Declares a ViewCell subclass whose shown code adds no members or behaviour.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class NonSelectableViewCell : ViewCell
    {
        public NonSelectableViewCell()
        {
        }
    }
}
