/*
 * A platform contract for acting on an InitResult that calls for a new version or an update.
 */
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Interfaces
{
    public interface IUpdateProvider
    {
        Task<NewVersionType> InstallNewVersion(InitResult initResult);

        Task UpdateApp(InitResult initResult, string message);
    }
}
