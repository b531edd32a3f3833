using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A box with rounded corners; a double converts to its CornerRadius.
    /// </summary>
    public class CircleCorner : BoxView
    {
    }
}
