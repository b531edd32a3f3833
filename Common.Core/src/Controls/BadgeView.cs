/*
 * Draws a badge: a colored box with a centered white label on top, both stretched to fill the
 * layout. Text, badge color and font size reach the children through bindings whose source is the
 * view itself, so changes made after construction still show. The view's own width and visibility
 * are bound to Text through converters.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class BadgeView : AbsoluteLayout
    {
        #region Fields

        protected CircleCorner Box;
        protected Label Label;

        #endregion

        #region Properties

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color BadgeColor
        {
            get => (Color)GetValue(BadgeColorProperty);
            set => SetValue(BadgeColorProperty, value);
        }

        public float BadgeSize
        {
            get => (float)GetValue(BadgeSizeProperty);
            set => SetValue(BadgeSizeProperty, value);
        }

        public float FontSize
        {
            get => (float)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        #endregion

        #region Bindable Properties

        public static readonly BindableProperty TextProperty =
                BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty BadgeColorProperty =
                BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Red, BindingMode.OneWay);

        public static BindableProperty BadgeSizeProperty =
                BindableProperty.Create(nameof(BadgeSize), typeof(float), typeof(BadgeView), 16f, BindingMode.OneWay);
        public static BindableProperty FontSizeProperty =
                BindableProperty.Create(nameof(FontSize), typeof(float), typeof(BadgeView), 10f, BindingMode.OneWay);

        #endregion

        #region Constructors

        public BadgeView()
        {
            // BadgeSize is read only once, here, so the badge starts at the default 16 by 16.
            // Nothing binds to BadgeSize afterwards, so setting it later does not resize the
            // badge.
            HeightRequest = BadgeSize;
            WidthRequest = HeightRequest;

            // The corner radius comes from the same initial height.
            Box = new CircleCorner { CornerRadius = HeightRequest };
            Box.SetBinding(BackgroundColorProperty, new Binding(nameof(BadgeColor), source: this));
            // The proportional rectangle (0,0,1,1) with all flags makes the child fill the layout.
            // The label is added after the box, so it draws on top.
            Children.Add(Box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Label = new Label { TextColor = Color.White, XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };

            Label.SetBinding(Label.TextProperty, new Binding(nameof(Text), BindingMode.OneWay, source: this));
            Label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), BindingMode.OneWay, source: this));
            Children.Add(Label, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The converter gets the initial width as its base value. It then derives the width
            // from each new Text, and a second converter derives visibility from Text in the same
            // way.
            SetBinding(WidthRequestProperty, new Binding(nameof(Text), BindingMode.OneWay, new BadgeWidthConverter(WidthRequest), source: this));
            SetBinding(IsVisibleProperty, new Binding(nameof(Text),  BindingMode.OneWay, new BadgeVisibleValueConverter(), source: this));
        }

        #endregion
    }
}
