/*
 * A circular avatar control that stacks a cached, circle-clipped image and a bold white label in
 * one grid. Each bindable property has a change callback that pushes the new value straight into
 * those child views. The name becomes one or two initials, the size sets the grid and image
 * dimensions and picks a font size, and the command becomes a tap gesture on both children.
 * ImageCode chooses between a plain image and an initials badge drawn over a tinted background,
 * and color tinting is skipped on UWP.
 */
using System;

using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using System.Windows.Input;
using FFImageLoading.Transformations;
using Common.Core.Tools;
using System.IO;
using Acr.UserDialogs;

namespace Common.Core.Controls
{
    public class AvatarCircle : ContentView
    {
        private Label _label;
        private Grid _controlGrid;
        /// <summary>
        /// This one image view shows both real pictures and the initials background; the circle
        /// clip added in the constructor stays in place because later updates remove only
        /// TintTransformation entries.
        /// </summary>
        private CachedImage _catchedImage;

        public static readonly BindableProperty AvatarNameProperty =
    BindableProperty.Create(
        propertyName: "AvatarName",
        returnType: typeof(string),
        declaringType: typeof(AvatarCircle),
        defaultValue: "AvatarName",
        defaultBindingMode: BindingMode.TwoWay,
        validateValue: null,
        propertyChanged: AvatarNameChanged);
        public static readonly BindableProperty AvatarSizeProperty =
            BindableProperty.Create(
                propertyName: "AvatarSize",
                returnType: typeof(string),
                declaringType: typeof(AvatarCircle),
                defaultValue: "AvatarSize",
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: AvatarSizeChanged);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(
                propertyName: "TapCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(AvatarCircle),
                defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: TapCommandChanged);

        /// <summary>
        /// The default #007AFF also acts as a marker: chooseView adds no tint while AvatarColor
        /// still equals it, leaving the background image untinted.
        /// </summary>
        public static readonly BindableProperty AvatarColorProperty =
            BindableProperty.Create(
                propertyName: "AvatarColor",
                returnType: typeof(string),
                declaringType: typeof(AvatarCircle),
                defaultValue: "#007AFF",
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: AvatarColorChanged);

        /// <summary>
        /// The value profile.png selects the initials badge; any other non-blank value is loaded
        /// directly as the image source.
        /// </summary>
        public static readonly BindableProperty ImageCodeProperty =
            BindableProperty.Create(
                propertyName: "ImageCode",
                returnType: typeof(string),
                declaringType: typeof(AvatarCircle),
                defaultValue: "ImageCode",
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: ImageCodeChanged);

        public string AvatarSize
        {
            get { return (string)GetValue(AvatarSizeProperty); }
            set { SetValue(AvatarSizeProperty, value); }
        }

        public ICommand TapCommand
        {
            get { return GetValue(TapCommandProperty) as ICommand; }
            set { SetValue(TapCommandProperty, value); }
        }

        public string AvatarName
        {
            get { return (string)GetValue(AvatarNameProperty); }
            set { SetValue(AvatarNameProperty, value); }
        }

        public string AvatarColor
        {
            get { return (string)GetValue(AvatarColorProperty); }
            set { SetValue(AvatarColorProperty, value); }
        }

        public string ImageCode
        {
            get { return (string)GetValue(ImageCodeProperty); }
            set { SetValue(ImageCodeProperty, value); }
        }

        /// <summary>
        /// Rewrites the label with initials whenever the name changes; a null name leaves the label
        /// untouched, while a blank one clears it.
        /// </summary>
        private static void AvatarNameChanged(BindableObject obj, object oldValue, object newValue)
        {
            AvatarCircle control = obj as AvatarCircle;
            if (control != null)
            {
                if (oldValue != newValue)
                {
                    if (newValue != null)
                    {
                        if (!string.IsNullOrWhiteSpace((string)newValue))
                        {
                            // For example, "John Smith" becomes "JS".
                            control._label.Text = convertToLabel((string)newValue);
                        }
                        else
                        {
                            control._label.Text = "";
                        }
                    }
                }
            }
        }

        private static void TapCommandChanged(BindableObject obj, object oldValue, object newValue)
        {
            AvatarCircle control = obj as AvatarCircle;
            if (control != null)
            {
                if (oldValue != newValue)
                {
                    if (newValue != null)
                    {
                        // Both children get a recognizer, so a tap on either the image or the
                        // label laid over it runs the command. Clearing first keeps repeated
                        // command changes from stacking recognizers.
                        var list = control._catchedImage.GestureRecognizers;
                        list.Clear();
                        list.Add(new TapGestureRecognizer()
                        {
                            Command = (ICommand)newValue
                        });
                        var listText = control._label.GestureRecognizers;
                        listText.Clear();
                        listText.Add(new TapGestureRecognizer()
                        {
                            Command = (ICommand)newValue
                        });
                    }
                }
            }
        }

        private static void AvatarSizeChanged(BindableObject obj, object oldValue, object newValue)
        {
            AvatarCircle control = obj as AvatarCircle;
            if (control != null)
            {
                if (oldValue != newValue)
                {
                    if (newValue != null)
                    {
                        // The grid only gets a height, while the image gets both width and height,
                        // which keeps the clipped circle square.
                        double newAvatarSize = Convert.ToDouble(newValue);
                        control._controlGrid.HeightRequest = newAvatarSize;
                        control._catchedImage.HeightRequest = newAvatarSize;
                        control._catchedImage.WidthRequest = newAvatarSize;

                        // The font only changes at the extremes: "120" gives 32 and "24" gives 14.
                        // A value such as "60" keeps the current size, which is 16 from the
                        // constructor or whatever an earlier size change set.
                        if (newAvatarSize > 99)
                            control._label.FontSize = 32;

                        if (newAvatarSize <= 30)
                            control._label.FontSize = 14;
                    }
                }
            }
        }

        private static void ImageCodeChanged(BindableObject obj, object oldValue, object newValue)
        {
            AvatarCircle control = obj as AvatarCircle;
            if (control != null)
            {
                if (oldValue != newValue)
                {
                    if (newValue != null)
                    {
                        control.chooseView((string)newValue);
                    }
                }
            }
        }

        private static void AvatarColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            AvatarCircle control = obj as AvatarCircle;
            if (control != null)
            {
                if (oldValue != newValue)
                {
                    // Tinting is skipped on UWP, the same as in chooseView.
                    if (!Equals(Device.RuntimePlatform, "UWP"))
                    {
                        string avatarColor = (string)newValue;
                        if (string.IsNullOrEmpty(avatarColor))
                            avatarColor = "#326DA8";

                        // The tint is reapplied only while the initials badge is showing. Existing
                        // tints are removed first so colors do not accumulate on the image.
                        if (control._label.IsVisible && string.Equals(control.ImageCode, "profile.png"))
                        {
                            control._catchedImage.Transformations.RemoveAll(m => m.GetType() == typeof(TintTransformation));
                            control._catchedImage.Transformations.Add(new TintTransformation(avatarColor) { EnableSolidColor = true });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches between two modes. In initials mode the background image is shown with the
        /// visible label and an optional tint; in image mode the label is hidden and the path is
        /// loaded untinted.
        /// </summary>
        private void chooseView(string iconPath)
        {
            // Because this reads _label.Text, the initials badge appears only if AvatarName has
            // already produced non-blank initials by the time ImageCode changes.
            if (string.Equals(iconPath, "profile.png") && !Equals(Device.RuntimePlatform, "UWP") && !string.IsNullOrWhiteSpace(_label.Text))
            {
                _catchedImage.Source = "profile_background.png";
                _label.IsVisible = true;
                _catchedImage.Transformations.RemoveAll(m => m.GetType() == typeof(TintTransformation));
                if (!Equals(AvatarColor, "#007AFF"))
                {
                    if (string.IsNullOrEmpty(AvatarColor))
                    {
                        // Assigning AvatarColor here also fires AvatarColorChanged, which runs its
                        // own remove-and-add of the tint.
                        AvatarColor = "#326DA8";
                    }
                    _catchedImage.Transformations.Add(new TintTransformation(AvatarColor) { EnableSolidColor = true });
                }

            }
            else
            {
                _label.IsVisible = false;

                // A blank path hides the label but keeps the previous image source.
                if (!string.IsNullOrWhiteSpace(iconPath))
                {
                    _catchedImage.Transformations.RemoveAll(m => m.GetType() == typeof(TintTransformation));
                    _catchedImage.Source = iconPath;
                }
            }
        }

        /// <summary>
        /// Builds up to two uppercase initials after the Text helpers process the name. For
        /// example, "mary ann lee" gives "MA", because only the first two words count, and "alice"
        /// gives "A".
        /// </summary>
        private static string convertToLabel(string name)
        {
            name = Text.RemoveExtraSpaces(Text.Replace(name, ".", "", true)).Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
            var result = string.Empty;
            // Split() with no arguments splits on whitespace characters.
            string[] splittedNames = name.Split();

            if (splittedNames.Length == 1)
            {
                result = result + name.ToUpper()[0];
            }
            else if (splittedNames.Length > 1)
            {
                result = splittedNames[0].ToUpper()[0] + "" + splittedNames[1].ToUpper()[0];
            }
            return result;
        }

        /// <summary>
        /// Builds the child views once; the property callbacks later only modify them and never
        /// replace them.
        /// </summary>
        public AvatarCircle()
        {
            _controlGrid = new Grid
            {
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center
            };

            // The starting text comes from the default AvatarName value, so the label already has
            // content before any binding applies.
            _label = new Label()
            {
                Text = convertToLabel(AvatarName),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
            };
            // The loading and error placeholders use the same profile.png, so failed or pending
            // loads show the generic avatar. Downloads are cached for 30 days.
            _catchedImage = new CachedImage()
            {
                IsVisible = true,
                Source = "profile.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                Aspect = Aspect.AspectFill,
                LoadingPlaceholder = "profile.png",
                ErrorPlaceholder = "profile.png",
                CacheDuration = TimeSpan.FromDays(30)
            };

            _catchedImage.Transformations.Add(new CircleTransformation());

            // The label is added after the image so that it draws on top of it in the shared grid
            // cell.
            _controlGrid.Children.Add(_catchedImage);
            _controlGrid.Children.Add(_label);

            this.Content = _controlGrid;
        }
    }
}
