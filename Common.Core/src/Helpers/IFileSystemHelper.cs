/*
 * A platform contract that gives the documents folder path synchronously and the temporary folder
 * path asynchronously.
 */
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public interface IFileSystemHelper
    {
        string GetDocumentsFolderPath();

        Task<string> GetTempFolderPath();
    }
}
