using System.Threading.Tasks;

namespace Common.Core.Tools.XamFormsImageResize
{
    /// <summary>
    /// Класс для ресайза изображения
    /// </summary>
    public static class ImageResizer
    {
        public static async Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            return null;
        }
    }
}
