/*
 * The result of IUpdateProvider.InstallNewVersion, telling which way the new version is obtained.
 */
namespace Common.Core.Interfaces
{
    public enum NewVersionType
    {
        Store,
        Download
    }
}
