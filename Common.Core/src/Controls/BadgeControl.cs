/*
 * These are two value converters for a badge. The first turns its text into visibility, so the
 * badge shows only for a non-empty string. The second widens a base width as the text gets longer.
 * Neither supports ConvertBack, which returns null.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Common.Core.Controls
{
    internal class BadgeVisibleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    internal class BadgeWidthConverter : IValueConverter
    {
        private readonly double baseWidth;
        private const double widthRatio = 0.33;

        public BadgeWidthConverter(double baseWidth)
        {
            this.baseWidth = baseWidth;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text != null && text.Length > 1)
            {
                // For example, with a base width of 20 and the text "123", the result is 20 × (1 +
                // 0.33 × 2) = 33.2. Null or single-character text keeps the base width.
                return baseWidth * (1 + widthRatio * (text.Length - 1));
            }

            return baseWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
