/*
 * A named subclass of the FloatingActionButton that adds no behavior.
 */
using SuaveControls.Views;

namespace Common.Core.Controls
{
    public class CustomFloatingActionButton : SuaveControls.Views.FloatingActionButton
    {
        public CustomFloatingActionButton()
        {
        }
    }
}
