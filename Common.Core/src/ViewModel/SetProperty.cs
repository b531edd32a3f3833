using System.Collections.Generic;

namespace System.ComponentModel
{
	public static class BaseNotify
	{
		/// <summary>
		/// Stores the value and raises PropertyChanged when it differs from the current one.
		/// </summary>
		public static bool SetProperty<T>(PropertyChangedEventHandler handler, object sender, ref T current, T value, string propertyName)
		{
			if (EqualityComparer<T>.Default.Equals(current, value))
				return false;

			current = value;
			handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
			return true;
		}
	}
}
