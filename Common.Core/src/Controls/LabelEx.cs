/*
 * Extends Label with two bindable doubles: LineSpacing, which defaults to 0, and
 * LineHeightMultiple, which defaults to 1.0. Nothing in this class reads them, so their effect
 * depends on the code that consumes these properties.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class LabelEx : Label
    {
        public double LineSpacing
        {
            get { return (double)GetValue(LineSpacingProperty); }
            set { SetValue(LineSpacingProperty, value); }
        }

        public double LineHeightMultiple
        {
            get { return (double)GetValue(LineHeightMultipleProperty); }
            set { SetValue(LineHeightMultipleProperty, value); }
        }

        public static readonly BindableProperty LineSpacingProperty =
            BindableProperty.Create("LineSpacing", typeof(double), typeof(LabelEx), default(double));

        public static readonly BindableProperty LineHeightMultipleProperty =
            BindableProperty.Create("LineHeightMultiple", typeof(double), typeof(LabelEx), 1.0);
    }
}
