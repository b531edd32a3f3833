/*
 * Extends TimePicker with a nullable time. A null value swaps the format for the placeholder
 * "...". A non-null value restores the saved format and sets Time. Changes to Time flow back into
 * NullableTime.
 */
using System;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class NullableTimePicker : TimePicker
    {
        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set
            {
                SetValue(NullableTimeProperty, value);
                updateTime();
            }
        }

        private string _format;
        private void updateTime()
        {
            if (NullableTime != null)
            {
                if (_format != null)
                {
                    Format = _format;
                }
                Time = NullableTime.Value;
                return;
            }

            // The real format is saved only on the switch to the placeholder, so repeated null
            // updates do not overwrite it with "...".
            if (Format != "...")
            {
                _format = Format;
                Format = "...";
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            updateTime();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "Time")
            {
                // Differences under a minute are ignored. For example, with NullableTime at
                // 10:00:30 and Time at 10:00, the gap is 0.5 minutes and nothing is written back.
                if (NullableTime != null && Math.Abs((NullableTime.Value - Time).TotalMinutes) < 1)
                    return;
                NullableTime = Time;
            }
        }

        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(
            "NullableTime",
            typeof(TimeSpan?),
            typeof(NullableTimePicker)
            );
    }
}
