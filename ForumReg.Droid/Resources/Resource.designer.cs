// The resource ids that Android's build generates from Resources/ (layout, drawable, string, style).
namespace ForumReg.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int icon = 0x7f020000;
		}

		public partial class Layout
		{
			public const int Toolbar = 0x7f030000;
		}

		public partial class String
		{
			public const int app_name = 0x7f040000;
		}

		public partial class Style
		{
			public const int ForumReg = 0x7f050000;
		}
	}
}
