/*
 * Declares a TableView subclass whose shown code adds no members or behaviour.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class MenuTableView : TableView
    {
        public MenuTableView()
        {
        }
    }
}
