// Stands in for Android's launcher, the renderers and the touch screen: starts the activity marked
// MainLauncher, runs the main loop, prints the page on top as text and acts on its views as a user
// would. The console program (Program.cs) and the tests drive the app through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
	public sealed class AppHost : IDisposable
	{
		readonly List<object> _targets = new List<object>();
		readonly List<string> _lines = new List<string>();
		readonly System.Threading.SynchronizationContext _previousContext = System.Threading.SynchronizationContext.Current;

		public Looper Looper { get; }
		public Activity Activity { get; }
		public Platform Platform => (Activity as FormsAppCompatActivity)?.Platform;
		public bool HasExited => Looper.HasQuit;
		/// <summary>Toasts and other texts of the dialog stand-in, opened addresses and crashes, as they come.</summary>
		public event Action<string> Notice;

		AppHost(Assembly app)
		{
			Looper = Looper.Prepare();
			UserDialogs.Shown += OnShown;
			Forms.UriOpened += OnUriOpened;
			Looper.Crashed += OnCrashed;
			var type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			Activity = (Activity)Activator.CreateInstance(type);
			Activity.PerformCreate(null);
			Activity.PerformStart();
			Activity.PerformResume();
		}

		void OnShown(string text) => Notice?.Invoke("toast: " + text);
		void OnUriOpened(Uri uri) => Notice?.Invoke("open: " + uri);
		void OnCrashed(Exception e) => Notice?.Invoke("crash: " + e);

		/// <summary>Starts the app's launcher activity (ForumReg.Droid's unless another assembly is given) and runs the loop until its MainPage is shown.</summary>
		public static AppHost Start(Assembly app = null)
		{
			var host = new AppHost(app ?? Assembly.Load("ForumReg.Droid"));
			host.Pump(() => host.Platform?.Root != null, 5000);
			return host;
		}

		public void Dispose()
		{
			UserDialogs.Shown -= OnShown;
			Forms.UriOpened -= OnUriOpened;
			Platform?.Stop();
			if (Looper.IsMainThread)
				System.Threading.SynchronizationContext.SetSynchronizationContext(_previousContext);
		}

		/// <summary>Runs the main loop until the condition holds (true) or the time passes (false).</summary>
		public bool Pump(Func<bool> until, int timeoutMs = 10000) => Looper.Loop(until, TimeSpan.FromMilliseconds(timeoutMs));

		/// <summary>Runs the main loop for the given time.</summary>
		public void Pump(int ms) => Looper.Loop(null, TimeSpan.FromMilliseconds(ms));

		public bool WaitFor(string text, int timeoutMs = 10000) => Pump(() => Screen().Contains(text), timeoutMs);

		/// <summary>Nothing queued or animating and nothing ran lately (longer while async work is pending and no dialog is open).</summary>
		public bool IsSettled => Looper.IsQuiet(TimeSpan.FromMilliseconds(Looper.PendingOperations == 0 || Platform?.Dialogs.Count > 0 ? 300 : 2000));

		/// <summary>The number of the first numbered line of the screen that holds the text.</summary>
		public int Find(string text)
		{
			Screen();
			var line = _lines.FirstOrDefault(l => l.StartsWith("[") && l.Contains(text));
			if (line == null)
				throw new InvalidOperationException($"\"{text}\" is not on the screen:\n{Screen()}");
			return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
		}

		public void Tap(string text) => Check(Do("tap " + Find(text)));
		public void Type(string text, string value) => Check(Do($"type {Find(text)} {value}"));
		public void Answer(string answer) => Check(Do("answer " + answer));

		static void Check(string error)
		{
			if (error != null)
				throw new InvalidOperationException(error);
		}

		#region The screen
		/// <summary>The page on top as text; the numbered lines are what the commands act on.</summary>
		public string Screen()
		{
			_targets.Clear();
			_lines.Clear();
			var platform = Platform;
			var top = platform?.TopPage;
			if (top == null)
				return "(nothing shown)";
			Add("== " + top.Title + " ==");
			var chain = new List<Page>();
			for (Page p = top; p != null; p = p.Parent as Page)
				chain.Add(p);
			foreach (var page in chain)
			{
				if (page is TabbedPage tabs)
					Add("tabs: " + string.Join(" | ", tabs.Children.Select((c, i) => $"{i + 1} {c.Title}{(c == tabs.CurrentPage ? "*" : "")}")));
				if (page is FlyoutPage flyout)
					Add(Number(flyout) + (flyout.IsPresented ? "close menu" : "menu"));
			}
			foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct())
				Add(Number(item) + "toolbar " + item.Text);
			Walk(top, "");
			var dialog = platform.Dialogs.LastOrDefault();
			if (dialog != null)
			{
				Add($"-- {dialog.Kind}: " + string.Join(" ", new[] { dialog.Title, dialog.Message }.Where(s => !string.IsNullOrEmpty(s))));
				Add(dialog.Kind == "prompt"
					? "   answer with: answer <text>  (answer alone cancels)"
					: "   answer: " + string.Join(" | ", dialog.Buttons.Select((b, i) => $"{i + 1} {b}")));
			}
			return string.Join(Environment.NewLine, _lines);
		}

		void Add(string line) => _lines.Add(line);

		string Number(object target)
		{
			_targets.Add(target);
			return $"[{_targets.Count}] ";
		}

		void Walk(Element element, string indent)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			var view = element as View;
			if (view != null && !(view is Button) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
				Add(indent + Number(view) + "tap:");
			switch (element)
			{
				case Label label:
					var text = label.FormattedText?.ToString() ?? label.Text;
					if (!string.IsNullOrEmpty(text))
						Add(indent + text);
					return;
				case Button button:
					Add(indent + Number(button) + "button " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
					return;
				case InputView input:
					var value = input is Entry entry && entry.IsPassword && !string.IsNullOrEmpty(input.Text) ? new string('*', input.Text.Length) : input.Text;
					var placeholder = input is Entry e ? e.Placeholder : input is SearchBar s ? s.Placeholder : (input as Editor)?.Placeholder;
					Add(indent + Number(input) + $"entry {placeholder}: {value}" + (input.IsEnabled ? "" : " (disabled)"));
					return;
				case Switch toggle:
					Add(indent + Number(toggle) + "switch " + (toggle.IsToggled ? "on" : "off"));
					return;
				case Picker picker:
					Add(indent + Number(picker) + $"picker {picker.Title}: {picker.SelectedItem} (" + string.Join(" | ", picker.Items.Select((o, i) => $"{i + 1} {o}")) + ")");
					return;
				case ActivityIndicator busy:
					if (busy.IsRunning)
						Add(indent + "(busy…)");
					return;
				case ListView list:
					var cells = list.TemplatedItems;
					for (var i = 0; i < cells.Count; i++)
						Cell(cells[i], (list, i), indent, list.SelectedItem != null && list.SelectedItem == cells[i].BindingContext);
					return;
				case TableView table:
					foreach (var cell in table.Root.SelectMany(section => section))
						Cell(cell, (table, cell), indent);
					return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
				if (!(child is Page) || element is ContentPage)
					Walk(child, indent + (view != null && view.GestureRecognizers.Count > 0 ? "  " : ""));
		}

		void Cell(Cell cell, object target, string indent, bool selected = false)
		{
			var text = cell is TextCell t ? t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " — " + t.Detail) : cell is SwitchCell sc ? sc.Text : "";
			Add(indent + Number(target) + (selected ? "row (selected) " : "row ") + text);
			if (cell is ViewCell viewCell && viewCell.View != null)
				Walk(viewCell.View, indent + "    ");
			foreach (var action in cell.ContextActions)
				Add(indent + "    " + Number(action) + "action " + action.Text);
		}
		#endregion

		#region Commands
		/// <summary>
		/// Runs one command of the console screen against the last screen printed: tap N, type N text,
		/// enter N, toggle N, pick N i, tab N, back, answer …, quit. Returns an error text, or null.
		/// </summary>
		public string Do(string command)
		{
			var words = command.Trim().Split(new[] { ' ' }, 3);
			var verb = words[0].ToLowerInvariant();
			var rest = command.Trim().Length > verb.Length ? command.Trim().Substring(verb.Length + 1) : "";
			object target = null;
			if (words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= _targets.Count)
				target = _targets[n - 1];
			var arg = words.Length > 2 ? words[2] : "";
			switch (verb)
			{
				case "":
					return null;
				case "quit":
					Activity.Finish();
					Looper.Quit(Looper.ExitCode);
					return null;
				case "back":
					Activity.OnBackPressed();
					return null;
				case "answer":
					var dialog = Platform.Dialogs.LastOrDefault();
					if (dialog == null)
						return "no dialog is open";
					if (dialog.Kind == "prompt")
						dialog.Answer(rest.Length == 0 ? null : rest);
					else if (int.TryParse(rest, out var b) && b >= 1 && b <= dialog.Buttons.Count)
						dialog.Answer(dialog.Buttons[b - 1]);
					else if (dialog.Buttons.Any(x => string.Equals(x, rest, StringComparison.OrdinalIgnoreCase)))
						dialog.Answer(dialog.Buttons.First(x => string.Equals(x, rest, StringComparison.OrdinalIgnoreCase)));
					else
						return "answer one of: " + string.Join(", ", dialog.Buttons);
					return null;
				case "tab":
					var tabs = Platform.TopPage;
					while (tabs != null && !(tabs is TabbedPage))
						tabs = tabs.Parent as Page;
					if (!(tabs is TabbedPage tabbed) || words.Length < 2 || !int.TryParse(words[1], out var t) || t < 1 || t > tabbed.Children.Count)
						return "no such tab";
					tabbed.CurrentPage = tabbed.Children[t - 1];
					return null;
			}
			if (target == null)
				return $"unknown command or number: {command} (tap N, type N text, enter N, toggle N, pick N i, tab N, back, answer …, quit)";
			if (target is VisualElement ve && !ve.IsEnabled)
				return "it is disabled";
			switch (verb)
			{
				case "tap" when target is Button button:
					// Raises Clicked alone, whereas a real touch on an Android button raises
					// Pressed and Released first.
					button.SendClicked();
					break;
				case "tap" when target is MenuItem item:
					((IMenuItemController)item).Activate();
					break;
				case "tap" when target is FlyoutPage flyout:
					flyout.IsPresented = !flyout.IsPresented;
					break;
				case "tap" when target is ValueTuple<ListView, int> row:
					row.Item1.NotifyRowTapped(row.Item2, row.Item1.TemplatedItems[row.Item2]);
					break;
				case "tap" when target is ValueTuple<TableView, Cell> cell:
					((ITableViewController)cell.Item1).Model.RowSelected(cell.Item2);
					break;
				case "tap" when target is View view:
					foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
						tap.SendTapped(view);
					break;
				case "type" when target is InputView input:
					((IElementController)input).SetValueFromRenderer(input is SearchBar ? SearchBar.TextProperty : InputView.TextProperty, arg);
					break;
				case "enter" when target is Entry entry:
					entry.SendCompleted();
					break;
				case "enter" when target is Editor editor:
					editor.SendCompleted();
					break;
				case "enter" when target is SearchBar search:
					search.OnSearchButtonPressed();
					break;
				case "toggle" when target is Switch toggle:
					((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
					break;
				case "pick" when target is Picker picker && int.TryParse(arg, out var i) && i >= 1 && i <= picker.Items.Count:
					((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, i - 1);
					break;
				default:
					return $"cannot {verb} that";
			}
			return null;
		}
		#endregion
	}
}
