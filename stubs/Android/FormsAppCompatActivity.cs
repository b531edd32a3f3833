// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and its Platform, the renderer's
// part: it shows the application's MainPage and modal pages, raises Appearing and Disappearing on what
// becomes visible or hidden, keeps the dialogs that pages open until they are answered, and handles the
// back button. What it shows is printed by the launcher's console screen.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		public static int ToolbarResource { get; set; }

		public Platform Platform { get; private set; }

		protected void LoadApplication(Application application) => Platform = new Platform(application);

		protected override void OnStart()
		{
			base.OnStart();
			Platform?.Application.SendStart();
		}

		public override void OnBackPressed()
		{
			if (Platform == null || !Platform.SendBackButtonPressed())
				base.OnBackPressed();
		}
	}

	/// <summary>A dialog a page opened (DisplayAlert, DisplayActionSheet, DisplayPromptAsync), open until answered.</summary>
	public class Dialog
	{
		readonly Platform _platform;
		readonly System.Action<string> _answer;

		internal Dialog(Platform platform, string kind, string title, string message, IEnumerable<string> buttons, System.Action<string> answer)
		{
			_platform = platform;
			Kind = kind;
			Title = title;
			Message = message;
			Buttons = buttons.Where(b => b != null).ToList();
			_answer = answer;
		}

		/// <summary>"alert", "actions" or "prompt".</summary>
		public string Kind { get; }
		public string Title { get; }
		public string Message { get; }
		/// <summary>The buttons, the cancel button last.</summary>
		public List<string> Buttons { get; }

		/// <summary>Taps a button (alerts, action sheets) or enters the text (prompts); null cancels.</summary>
		public void Answer(string answer)
		{
			_platform.Dialogs.Remove(this);
			_answer(answer);
		}
	}

	public class Platform : INavigation
	{
		readonly List<Page> _modals = new List<Page>();
		List<Page> _shown = new List<Page>();
		Page _root;

		public static Platform Current { get; private set; }
		public Application Application { get; }
		/// <summary>Open dialogs, the one on top last.</summary>
		public List<Dialog> Dialogs { get; } = new List<Dialog>();

		public Platform(Application application)
		{
			Current?.Stop();
			Current = this;
			Application = application;
			application.NavigationProxy.Inner = this;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
				Dialogs.Add(new Dialog(this, "alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }, r => a.SetResult(r != null && r == a.Accept))));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
				Dialogs.Add(new Dialog(this, "actions", a.Title, null, new[] { a.Destruction }.Concat(a.Buttons).Concat(new[] { a.Cancel }), r => a.SetResult(r ?? a.Cancel))));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
				Dialogs.Add(new Dialog(this, "prompt", a.Title, a.Message, new[] { a.Accept, a.Cancel }, a.SetResult)));
			Looper.Main.Stepping += Refresh;
			Refresh();
		}

		public void Stop()
		{
			Looper.Main.Stepping -= Refresh;
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
		}

		/// <summary>The page that is shown: the modal on top, else MainPage.</summary>
		public Page Root => _modals.Count > 0 ? _modals[_modals.Count - 1] : Application.MainPage;

		/// <summary>The innermost visible page: a container's current page, a flyout page's menu when open, else its detail.</summary>
		public Page TopPage
		{
			get
			{
				var page = Root;
				while (page is FlyoutPage || page is IPageContainer<Page>)
					page = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : ((IPageContainer<Page>)page).CurrentPage;
				return page;
			}
		}

		static void Collect(Page page, List<Page> into)
		{
			if (page == null)
				return;
			into.Add(page);
			if (page is FlyoutPage f)
			{
				Collect(f.Flyout, into);
				Collect(f.Detail, into);
			}
			else if (page is IPageContainer<Page> c)
				Collect(c.CurrentPage, into);
		}

		/// <summary>
		/// Brings what is shown up to date with the application: a new MainPage replaces the modal stack,
		/// pages that are no longer visible get Disappearing, newly visible ones are enabled and get Appearing.
		/// </summary>
		public void Refresh()
		{
			if (Application.MainPage != _root)
			{
				_root = Application.MainPage;
				_modals.Clear();
			}
			var now = new List<Page>();
			Collect(Root, now);
			foreach (var page in _shown.Where(p => !now.Contains(p)).ToList())
				page.SendDisappearing();
			var before = _shown;
			_shown = now;
			foreach (var page in now)
			{
				page.IsPlatformEnabled = true;
				if (!before.Contains(page))
					page.SendAppearing();
			}
		}

		/// <summary>Android's back button: closes the top dialog, else lets the pages handle it, else pops the top modal.</summary>
		public bool SendBackButtonPressed()
		{
			if (Dialogs.Count > 0)
			{
				Dialogs[Dialogs.Count - 1].Answer(null);
				return true;
			}
			if (_modals.Count == 0)
				return Application.MainPage?.SendBackButtonPressed() ?? false;
			if (!_modals[_modals.Count - 1].SendBackButtonPressed())
				Application.NavigationProxy.PopModalAsync();
			return true;
		}

		#region INavigation (the modal stack; Application.NavigationProxy hands modal calls to it)
		public IReadOnlyList<Page> ModalStack => _modals;
		public IReadOnlyList<Page> NavigationStack => new List<Page>();

		public Task PushModalAsync(Page page) => PushModalAsync(page, true);
		public Task PushModalAsync(Page page, bool animated)
		{
			_modals.Add(page);
			Refresh();
			return Task.CompletedTask;
		}

		public Task<Page> PopModalAsync() => PopModalAsync(true);
		public Task<Page> PopModalAsync(bool animated)
		{
			var page = _modals.LastOrDefault();
			_modals.Remove(page);
			Refresh();
			return Task.FromResult(page);
		}

		const string Global = "PushAsync is not supported globally on Android, please use a NavigationPage.";
		public void InsertPageBefore(Page page, Page before) => throw new System.InvalidOperationException(Global);
		public Task<Page> PopAsync() => throw new System.InvalidOperationException(Global);
		public Task<Page> PopAsync(bool animated) => throw new System.InvalidOperationException(Global);
		public Task PopToRootAsync() => throw new System.InvalidOperationException(Global);
		public Task PopToRootAsync(bool animated) => throw new System.InvalidOperationException(Global);
		public Task PushAsync(Page page) => throw new System.InvalidOperationException(Global);
		public Task PushAsync(Page page, bool animated) => throw new System.InvalidOperationException(Global);
		public void RemovePage(Page page) => throw new System.InvalidOperationException(Global);
		#endregion
	}
}
