/*
 * Signs the user in with a digital signature: the page picks a certification center and a private
 * key, then runs the view model's SignIn command. On iOS the key comes from the signature storage
 * folder through pkPicker. On other platforms it comes from a file picked after storage permission
 * is granted, or from the first hardware key when the hardware toggle is on. A SignedIn event from
 * the view model closes the page, broadcasts "AuthenticationComplete" and switches to the main
 * page. Hardware key change notifications reach the page only between OnAppearing and
 * OnDisappearing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.Properties;
using Common.Core.ViewModel;
using Common.EUSign;
using Common.EUSign.Model;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using Xamarin.Forms;
using ToggledEventArgs = Xamarin.Forms.ToggledEventArgs;

namespace Common.Core.View
{
    public partial class SignatureLoginPage : SignatureLoginPageXaml
    {
        public SignatureLoginPage()
        {
            InitializeComponent();
            Title = $"{Properties.Resources.SignInBy} {Properties.Resources.DS}";
            
            centerPicker.SelectedIndexChanged += onCenterChanged;
            pkPicker.SelectedIndexChanged += onKeyChanged;
            
            // On success the page is popped without awaiting, subscribers get the message, and
            // then the main page is shown.
            ViewModel.SignedIn += (sender, args) =>
            {
                Navigation.PopAsync();
                MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
                ApplicationBase.Current.GotoMainPage();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.Android)
            {
                // Hardware key change notifications are subscribed only on Android, while the page
                // is shown.
                SignatureManager.HardwareKeysChanged += onHardwareKeysChanged;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every platform, undoing the Android-only subscription so a hidden page no
            // longer re-reads keys.
            SignatureManager.HardwareKeysChanged -= onHardwareKeysChanged;
        }

        void onHardwareKeyOnToggled(object sender, ToggledEventArgs e)
        {
            // Switching on starts USB before reading keys; switching off clears Key and resets the
            // label to the "not specified" text.
            if (e.Value)
            {
                SignatureManager.InitUsb();
                setHardwareKey();
            }
            else
            {
                ViewModel.Key = null;
                ViewModel.KeyName = Properties.Resources.Key + " " + Properties.Resources.NotSpecifiedLower;
            }
        }

        private async void onSpecifyKeyClicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The iOS path only fills KeysFiles and opens the picker; the chosen file reaches
                // KeyFile through onKeyChanged, not Key.
                var folder = await FileSystem.Current.GetFolderFromPathAsync(SignatureManager.GetStorageDirectory());
                var files = await folder.GetFilesAsync();
                ViewModel.KeysFiles = files.ToList();
                pkPicker.Focus();
            }
            else
            {
                var permissionResult =
                    await PermissionsHelper.CheckAndSetPermission(Permission.Storage);
                // A refused permission ends the handler and leaves any current key unchanged.
                if (!permissionResult)
                {
                    return;
                }

                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    await Task.Delay(200);
                    
                    ViewModel.KeyName = file.FileName;
                    
                    // The key is built from the picked file's bytes and name, after KeyName is
                    // set.
                    ViewModel.Key = new PrivateKey
                    {
                        KeyData = file.DataArray,
                        Name = file.FileName
                    };
                }
            }
        }
        
        private void onPasswordCompleted(object sender, EventArgs e)
        {
            // Completing the password entry signs in with a null command parameter, the same as
            // the sign-in action.
            ViewModel.SignIn.Execute(null);
        }

        private void onHardwareKeysChanged(object sender, EventArgs eventArgs)
        {
            setHardwareKey();
        }

        private async void setHardwareKey()
        {
            // Keys are read while a loading indicator shows the ReadingHardwareKeys text.
            var hardwareKeys =
                await SignatureManager.GetHardwareKeys().ExecuteWithLoading(Properties.Resources.ReadingHardwareKeys);
            // Null or empty results clear the key and reset the label.
            if (hardwareKeys == null || hardwareKeys.Count == 0)
            {
                ViewModel.Key = null;
                ViewModel.KeyName = Properties.Resources.Key + " " + Properties.Resources.NotSpecifiedLower;
            }
            else
            {
                // Only the first key is used: with two tokens attached, the one at index 0 becomes
                // Key.
                var hardwareKey = hardwareKeys[0];
                ViewModel.KeyName = hardwareKey.Name;
                ViewModel.Key = hardwareKey;
            }
        }

        private void onKeyChanged(object o, EventArgs eventArgs)
        {
            var index = pkPicker.SelectedIndex;

            // An index of -1 means nothing is selected and leaves the view model as it is.
            if (index < 0)
            {
                return;
            }
            
            // The picker index maps straight into KeysFiles, so both must list the files in the
            // same order.
            ViewModel.KeyFile = ViewModel.KeysFiles[index];
        }
        
        private void onCenterChanged(object o, EventArgs eventArgs)
        {
            var index = centerPicker.SelectedIndex;

            if (index < 0)
            {
                return;
            }
            
            // Index 2 selects KCCs[2], so the picker items must follow the KCCs order.
            ViewModel.CertificationCenter = ViewModel.KCCs[index];
        }
    }

    /// <summary>
    /// Closes BaseContentPage over SignatureLoginViewModel, giving the partial page a non-generic
    /// base.
    /// </summary>
    public class SignatureLoginPageXaml : BaseContentPage<SignatureLoginViewModel>
    {
    }
}
