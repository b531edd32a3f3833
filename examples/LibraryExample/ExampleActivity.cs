// The library as another app uses it: an activity on Common.CoreDroid's MainActivityBase whose app offers
// ChooseUsersPage and the two viewers on the files given on the command line. Run it on the host stand-in:
//   dotnet build examples/LibraryExample
//   dotnet run --project stubs/AndroidHost -- examples/LibraryExample/bin/Debug/net10.0/LibraryExample.dll photo.jpg doc.pdf
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Android.App;
using Common.Core;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.View;
using Common.CoreDroid;
using Xamarin.Forms;

namespace LibraryExample
{
	[Activity(Label = "Library example", MainLauncher = true)]
	public class ExampleActivity : MainActivityBase
	{
		public override ApplicationBase CreateApplication() => new ExampleApp(Environment.GetCommandLineArgs().Skip(2).Where(File.Exists).ToArray());
	}

	public class ExampleApp : ApplicationBase
	{
		private readonly ObservableCollection<User> _chosen = new ObservableCollection<User>();

		public ExampleApp(string[] files)
		{
			var image = files.FirstOrDefault(f => !f.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
			var pdf = files.FirstOrDefault(f => f.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
			var chosen = new Label { Text = "Chosen: none" };
			var users = new ObservableCollectionFast<User>(new[] { "Anna Smith", "Boris Ivanov", "Carla Diaz" }
				.Select((name, i) => new User { Id = (i + 1).ToString(), Name = name }));

			var choose = new Button { Text = "Choose users" };
			choose.Clicked += (s, e) =>
			{
				var page = new ChooseUsersPage(users, _chosen);
				page.OnUsersChoosed += (p, args) =>
				{
					_chosen.Clear();
					foreach (var user in args.Users)
						_chosen.Add(user);
					chosen.Text = "Chosen: " + string.Join(", ", args.Users.Select(u => u.Name));
				};
				MainPage.Navigation.PushAsync(page);
			};
			var showImage = new Button { Text = "View image", IsEnabled = image != null };
			showImage.Clicked += (s, e) => MainPage.Navigation.PushModalAsync(new ImageViewerPage(Path.GetFileName(image), "edited-" + Path.GetFileName(image), Path.GetFullPath(image)));
			var showPdf = new Button { Text = "View PDF", IsEnabled = pdf != null };
			showPdf.Clicked += (s, e) => MainPage.Navigation.PushModalAsync(new PdfViewerPage(Path.GetFileName(pdf), "edited-" + Path.GetFileName(pdf), Path.GetFullPath(pdf)));

			MainPage = new NavigationPage(new ContentPage
			{
				Title = AppName,
				Content = new StackLayout { Children = { chosen, choose, showImage, showPdf } }
			});
		}

		public override string SystemModule => "EXAMPLE";
		public override string CurrentObject => "EXAMPLE";
		public override string AppId => "library.example";
		public override string AppName => "Library example";
		public override string DefaultUrl => "http://127.0.0.1:5080/webservice.asmx";
		public override Color MainAppColor => Color.FromHex("#1565C0");

		/// <summary>
		/// The example signs nobody in, so it skips the server check that ApplicationBase starts with.
		/// </summary>
		protected override void OnStart()
		{
		}

		protected override Page CreateMainPage() => MainPage;
	}
}
