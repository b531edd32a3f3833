using System.Threading.Tasks;
using SkiaSharp;

namespace Common.Core.Tools.XamFormsImageResize
{
    /// <summary>
    /// Класс для ресайза изображения
    /// </summary>
    public static class ImageResizer
    {
        /// <summary>
        /// Scales the picture to exactly width x height and returns it as JPEG.
        /// </summary>
        public static async Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            using (var original = SKBitmap.Decode(imageData))
            using (var resized = original.Resize(new SKImageInfo((int)width, (int)height), SKFilterQuality.High))
            using (var image = SKImage.FromBitmap(resized))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
            {
                return data.ToArray();
            }
        }
    }
}
