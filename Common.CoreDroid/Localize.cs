using System.Globalization;
using Common.Core.Interfaces;
using Common.CoreDroid;

[assembly: Xamarin.Forms.Dependency(typeof(Localize))]
namespace Common.CoreDroid
{
	public class Localize : ILocalize
	{
		/// <summary>
		/// Makes the culture (such as "uk-UA") the one of every thread, the resources' lookups included.
		/// </summary>
		public void SetLocale(string culture)
		{
			var info = new CultureInfo(culture);
			CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = info;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = info;
		}
	}
}
