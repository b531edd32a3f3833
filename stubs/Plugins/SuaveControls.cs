// Stands in for SuaveControls.FloatingActionButton: a plain Xamarin.Forms Button.
namespace SuaveControls.Views
{
	public class FloatingActionButton : Xamarin.Forms.Button
	{
	}
}
