/*
 * Declares a Button subclass whose shown code adds no members or behaviour.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class ExtendedButton : Button
    {
        public ExtendedButton()
        {
        }
    }
}
