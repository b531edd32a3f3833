/*
 * XAML markup extension that turns its Source text into an embedded-resource ImageSource, or into
 * null when Source is unset.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Core.Tools
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            return ImageSource.FromResource(Source);
        }
    }
}
