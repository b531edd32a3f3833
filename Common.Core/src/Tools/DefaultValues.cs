/*
 * Supplies a page padding that is computed once and cached: zero on UWP, and 20 units at the top
 * on other platforms.
 */
using Xamarin.Forms;

namespace Common.Core.Tools
{
    public static class DefaultValues
    {
        private static Thickness? _defaultThickness;

        /// <summary>
        /// The ??= means the platform check runs only on the first read.
        /// </summary>
        public static Thickness DefaultThickness => (_defaultThickness ??=
                                                     ((Device.RuntimePlatform == (Device.UWP))
                                                          ? new Thickness()
                                                          : new Thickness(0, 20, 0, 0)));
    }
}
