/*
 * Reads, checks, copies and writes files through PCLStorage paths. Copy reads the source into
 * memory with GetFileData and writes it under the same name with Create; both Create overloads and
 * CreateTextFile replace any existing file of that name and return the new file's path.
 */
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Returns null when the path has no file; otherwise the whole file is loaded into one
        /// array, so large files are held in memory at once.
        /// </summary>
        public static async Task<byte[]> GetFileData(string filePath)
        {
            var isExist = await IsExist(filePath);
            if (!isExist)
                return null;

            var file = await FileSystem.Current.GetFileFromPathAsync(filePath);
            using (var stream = await file.OpenAsync(FileAccess.Read))
            using (var memoryStream = new System.IO.MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static async Task<bool> IsExist(string filePath)
        {
            // Treats a null result from GetFileFromPathAsync as a missing file.
            return await FileSystem.Current.GetFileFromPathAsync(filePath) != null;
        }

        public static async Task<string> Copy(string filePath, string destinationFolder)
        {
            var file = await FileSystem.Current.GetFileFromPathAsync(filePath);
            // The copy keeps the source's file name inside destinationFolder.
            var name = file.Name;
            var fileData = await GetFileData(filePath);
            return await Create(name, fileData, destinationFolder);
        }

        public static async Task<string> Create(string name, byte[] data, string destinationFolder)
        {
            var destFolder = await FileSystem.Current.GetFolderFromPathAsync(destinationFolder);
            var file = await destFolder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
            using (var fileHandler = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                await fileHandler.WriteAsync(data, 0, data.Length);
            }
            return file.Path;
        }

        /// <summary>
        /// A MemoryStream gives its entire contents through ToArray regardless of Position, while
        /// any other stream is copied only from its current position to the end.
        /// </summary>
        public static async Task<string> Create(string name, System.IO.Stream fileStream, string destinationFolder)
        {
            byte[] bytes;
            var memStream = fileStream as System.IO.MemoryStream;
            if (memStream != null)
            {
                bytes = memStream.ToArray();
            }
            else
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    fileStream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }
            return await Create(name, bytes, destinationFolder);
        }

        public static async Task<string> CreateTextFile(string name, string content, string destinationFolder)
        {
            var destFolder = await FileSystem.Current.GetFolderFromPathAsync(destinationFolder);
            var file = await destFolder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
            await file.WriteAllTextAsync(content);
            return file.Path;
        }
    }
}
