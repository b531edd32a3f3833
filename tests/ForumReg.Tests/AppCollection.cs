using Xunit;

namespace ForumReg.Tests
{
	/// <summary>Tests that start the app or touch Xamarin.Forms' process-wide state run one at a time.</summary>
	[CollectionDefinition("App", DisableParallelization = true)]
	public class AppCollection
	{
	}
}
