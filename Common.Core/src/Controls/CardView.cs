/*
 * A frame with no padding. On iOS its shadow, outline and background are made transparent or
 * removed.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class CardView : Frame
    {
        public CardView()
        {
            Padding = 0;

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                this.HasShadow = false;
                OutlineColor = Color.Transparent;
                BackgroundColor = Color.Transparent;
            }
        }
    }
}
