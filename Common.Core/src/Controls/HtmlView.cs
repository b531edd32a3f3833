/*
 * Exposes HTML text, text colour, font, font family and a style flag as bindable properties on a
 * plain view. Each text assignment passes through textValueChanged. That callback runs the text
 * through any ILinkReplacer registered with DependencyService and writes the result back into
 * Text. The view fills and expands vertically by default and reports a fixed word-wrap line break
 * mode.
 */
using System;
using Common.Core.Interfaces;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class HtmlView : Xamarin.Forms.View
    {
        public string Text
        {
            // Convert.ToString turns a null stored value into an empty string, so readers of Text
            // never get null.
            get { return Convert.ToString(GetValue(TextProperty)); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Font Font
        {
            get { return (Font) GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public bool HasHtmlStyle
        {
            get { return (bool) GetValue(HasHtmlStyleProperty); }
            set { SetValue(HasHtmlStyleProperty, value); }
        }

        /// <summary>
        /// Static and read-only, so it is not bindable and reports WordWrap for every instance.
        /// </summary>
        public static LineBreakMode LineBreakMode
        {
            get { return LineBreakMode.WordWrap; }
        }

        public HtmlView()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
        }


        /// <summary>
        /// Receives the raw new value and rewrites it with the globally registered link replacer
        /// when one is found. It stores the result back through Text. When the replacer changes the
        /// string, that write raises this callback again with the rewritten value as the new one.
        /// Without a registered replacer, the value is written back unchanged.
        /// </summary>
        private static void textValueChanged(BindableObject obj, object oldTextValue, object newTextValue)
        {
            HtmlView view = obj as HtmlView;

            // The check compares object references, so two equal strings held as distinct
            // instances still go on to the replacer.
            if (view == null || oldTextValue == newTextValue)
                return;

            var replacer = DependencyService.Get<ILinkReplacer>(DependencyFetchTarget.GlobalInstance);

            if (replacer != null)
                newTextValue = replacer.Exec(newTextValue as string);

            view.Text = (newTextValue as string);
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(HtmlView),
            string.Empty,
            BindingMode.TwoWay,
            propertyChanged: textValueChanged);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor",
            typeof(Color),
            typeof(Editor),
            Color.Default);

        /// <summary>
        /// The default font is the system font at Small size on iOS and at Default size elsewhere.
        /// It is chosen once, when the class is first initialised.
        /// </summary>
        public static readonly BindableProperty FontProperty = BindableProperty.Create(
            "Font",
            typeof(Font),
            typeof(HtmlView),
            Font.SystemFontOfSize(Device.RuntimePlatform == Device.iOS ? NamedSize.Small : NamedSize.Default));

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            "FontFamily",
            typeof(string),
            typeof(HtmlView));

        public static readonly BindableProperty HasHtmlStyleProperty = BindableProperty.Create(
            "HasHtmlStyle",
            typeof(bool),
            typeof(HtmlView),
            false);
    }
}
