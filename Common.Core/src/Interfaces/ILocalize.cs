/*
 * A platform hook that switches the app's locale to the given culture.
 */
namespace Common.Core.Interfaces
{
    public interface ILocalize
    {
        void SetLocale(string culture);
    }
}
