/*
 * A button with white text on a fixed blue background, made taller on Android.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class BlueButton : Button
    {
        public BlueButton()
        {
            TextColor = Color.White;
            BackgroundColor = Color.FromHex("#6577D0");
            if (Device.RuntimePlatform == "Android")
            {
                HeightRequest = 60;
            }
        }
    }
}
