/*
 * Builds a tappable image button from a borderless, shadowless Frame holding an Image, with both
 * filling the control. A tap plays a short shrink-and-restore animation, then runs Command with
 * CommandParameter and raises Clicked. A flag drops further taps until that sequence ends.
 * OnPropertyChanged copies BackgroundColor, Image and ImageAspect onto the inner frame and image
 * whenever those properties change.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class ImageButton : ContentView
    {
        private readonly Frame _frame;
        private readonly Image _image;
        /// <summary>
        /// True from the start of a tap's animation until after Command and Clicked have run; taps
        /// that arrive in between are ignored.
        /// </summary>
        private bool _isClicked;

        public ImageButton()
        {
            // BackgroundColor and Image are read here at construction; later changes reach the
            // frame and image only through OnPropertyChanged.
            _frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                BackgroundColor = BackgroundColor,
                Padding = 0
            };

            _image = new Image
            {
                Source = Image,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _frame.Content = _image;

            var gestureRecognizer = new TapGestureRecognizer();

            // The handler is async, so this flag is what stops a second tap during the two awaited
            // animations from starting another run.
            gestureRecognizer.Tapped += async (s, e) =>
            {
                var handler = Clicked;
                if (_isClicked)
                    return;

                _isClicked = true;

                // Scales to 95% over 50 ms, then back to full size over another 50 ms, so the
                // command runs roughly 100 ms after the tap.
                await this.ScaleTo(0.95, 50, Easing.CubicOut);
                await this.ScaleTo(1, 50, Easing.CubicIn);
                Command?.Execute(CommandParameter);
                handler?.Invoke(this, e);

                _isClicked = false;
            };

            _frame.GestureRecognizers.Add(gestureRecognizer);
            Content = _frame;
        }

        public event EventHandler<EventArgs> Clicked;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public FileImageSource Image
        {
            get { return (FileImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public Aspect ImageAspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        /// <summary>
        /// Mirrors the three bindable values onto the inner views. ImageAspect reaches the image
        /// only through this path, so the image keeps its own aspect until the property is set.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == BackgroundColorProperty.PropertyName)
            {
                _frame.BackgroundColor = BackgroundColor;
            }
            if (propertyName == ImageProperty.PropertyName)
            {
                _image.Source = Image;
            }
            if (propertyName == AspectProperty.PropertyName)
            {
                _image.Aspect = ImageAspect;
            }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            "Command",
            typeof (ICommand),
            typeof (CustomButton),
            default(ICommand));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            "CommandParameter",
            typeof (object),
            typeof (CustomButton),
            default(object));

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            "Image",
            typeof (FileImageSource),
            typeof (CustomButton));

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(
            "Aspect",
            typeof(Aspect),
            typeof(Aspect),
            Aspect.AspectFill);
    }
}
