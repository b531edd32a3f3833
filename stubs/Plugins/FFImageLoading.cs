// Stands in for FFImageLoading (Forms and Transformations): CachedImage is a Xamarin.Forms Image that
// keeps its placeholders, cache duration and transformations.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
	public interface ITransformation
	{
		string Key { get; }
	}
}

namespace FFImageLoading.Forms
{
	/// <summary>
	/// Only stored here: unlike FFImageLoading, nothing shows the placeholders, caches the image or
	/// applies the transformations.
	/// </summary>
	public class CachedImage : Image
	{
		public ImageSource LoadingPlaceholder { get; set; }
		public ImageSource ErrorPlaceholder { get; set; }
		public TimeSpan? CacheDuration { get; set; }
		public List<FFImageLoading.Work.ITransformation> Transformations { get; set; } = new List<FFImageLoading.Work.ITransformation>();
	}
}

namespace FFImageLoading.Transformations
{
	public class TintTransformation : FFImageLoading.Work.ITransformation
	{
		public TintTransformation(string hexColor) => HexColor = hexColor;

		public string HexColor { get; set; }
		public bool EnableSolidColor { get; set; }
		public string Key => "TintTransformation," + HexColor + "," + EnableSolidColor;
	}

	public class CircleTransformation : FFImageLoading.Work.ITransformation
	{
		public string Key => "CircleTransformation";
	}
}
