/*
 * A platform contract that exposes the running app's version name as a string.
 */
namespace Common.Core.Interfaces
{
    public interface IVersionProvider
    {
        string VersionName { get; }
    }
}
