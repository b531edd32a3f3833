/*
 * A platform hook through which shared code closes the application.
 */
namespace Common.Core.Interfaces
{
    public interface IApplicationProvider
    {
        void Close();
    }
}
