/*
 * A binding converter that negates a bool in both directions. Any value that is not a bool,
 * including null, becomes true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Core.Converters
{
	public class InverseBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
	}
}
