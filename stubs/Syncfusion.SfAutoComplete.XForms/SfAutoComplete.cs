// Stands in for Syncfusion's SfAutoComplete: an Entry whose text raises ValueChanged (the page does the
// filtering) above the selected items shown as tokens; tapping a token removes it and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
	public enum AutoCompleteMode { Suggest }
	public enum MultiSelectMode { Token }
	public enum TokensWrapMode { Wrap }
	public enum SuggestionMode { Contains }
	public enum SuggestionBoxPlacement { None }

	public class TokenSettings
	{
		public double FontSize { get; set; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(string value) => Value = value;
		public string Value { get; }
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(object value) => Value = value;
		public object Value { get; }
	}

	public class SfAutoComplete : ContentView
	{
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete),
			propertyChanged: (b, o, n) => ((SfAutoComplete)b).showTokens());
		public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfAutoComplete),
			propertyChanged: (b, o, n) => ((SfAutoComplete)b)._entry.Placeholder = (string)n);
		/// <summary>
		/// DataSource is only stored in this stub and no suggestion list is ever drawn from it,
		/// unlike Syncfusion's control, which shows matching items from it in a drop-down.
		/// </summary>
		public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete));

		private readonly Entry _entry = new Entry();
		private readonly StackLayout _tokens = new StackLayout { Orientation = StackOrientation.Horizontal };

		public event EventHandler<ValueChangedEventArgs> ValueChanged;
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		public SfAutoComplete()
		{
			_entry.TextChanged += (s, e) => ValueChanged?.Invoke(this, new ValueChangedEventArgs(e.NewTextValue ?? string.Empty));
			Content = new StackLayout { Children = { _tokens, _entry } };
		}

		/// <summary>The selected items (a collection when MultiSelectMode is Token).</summary>
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
		public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }
		public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
		public string Text { get => _entry.Text; set => _entry.Text = value; }
		public TokenSettings TokenSettings { get; set; } = new TokenSettings();
		/// <summary>
		/// DropDownItemHeight through WatermarkColor are only stored in this stub, whereas in
		/// Syncfusion's control they change how the drop-down, border, clear button and watermark
		/// look.
		/// </summary>
		public double DropDownItemHeight { get; set; }
		public string DisplayMemberPath { get; set; }
		public bool IsSelectedItemsVisibleInDropDown { get; set; }
		public AutoCompleteMode AutoCompleteMode { get; set; }
		public MultiSelectMode MultiSelectMode { get; set; }
		public TokensWrapMode TokensWrapMode { get; set; }
		public SuggestionMode SuggestionMode { get; set; }
		public SuggestionBoxPlacement SuggestionBoxPlacement { get; set; }
		public bool ShowBorder { get; set; }
		public bool ShowClearButton { get; set; }
		public Color WatermarkColor { get; set; }
		public Color TextColor { get => _entry.TextColor; set => _entry.TextColor = value; }
		public double TextSize { get => _entry.FontSize; set => _entry.FontSize = value; }
		public FontAttributes FontAttributes { get => _entry.FontAttributes; set => _entry.FontAttributes = value; }
		public DataTemplate ItemTemplate { get; set; }

		private List<object> selected() => SelectedItem is IEnumerable items && !(SelectedItem is string) ? items.Cast<object>().ToList()
			: SelectedItem == null ? new List<object>() : new List<object> { SelectedItem };

		private string display(object item)
			=> (string.IsNullOrEmpty(DisplayMemberPath) ? item : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item))?.ToString();

		/// <summary>One button per selected item; tapping it removes the item.</summary>
		private void showTokens()
		{
			_tokens.Children.Clear();
			foreach (var item in selected())
			{
				var token = new Button { Text = display(item) + " ×", FontSize = TokenSettings.FontSize > 0 ? TokenSettings.FontSize : 12 };
				token.Clicked += (s, e) =>
				{
					var rest = selected();
					rest.Remove(item);
					SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(rest));
				};
				_tokens.Children.Add(token);
			}
		}
	}
}
