/*
 * A TabbedPage subclass with no members of its own.
 */
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public class MainBaseTabbedPage : TabbedPage
	{
	}
}
