/*
 * Extends ListView with a bindable Scrollable flag that defaults to true; nothing in this class
 * uses the flag beyond storing it.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class NoScrollableListView : ListView
    {
        public bool Scrollable
        {
            get
            {
                return System.Convert.ToBoolean(GetValue(ScrollableProperty));
            }
            set
            {
                SetValue(ScrollableProperty, value);
            }
        }

        public static readonly BindableProperty ScrollableProperty = BindableProperty.Create(
            "Scrollable",
            typeof(bool),
            typeof(NoScrollableListView),
            true,
                                 propertyChanged: onScrollablePropetyChanged);

        /// <summary>
        /// Writes the new value back into Scrollable, which already holds it, so the assignment
        /// changes nothing and raises no further change.
        /// </summary>
        private static void onScrollablePropetyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var target = bindable as NoScrollableListView;
            if (target == null)
                return;

            target.Scrollable = System.Convert.ToBoolean(newvalue);
        }

        public NoScrollableListView()
        {
        }
    }
}
