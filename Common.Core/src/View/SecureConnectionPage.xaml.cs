/*
 * Lets the user choose a certification center and a private key, then connect through the view
 * model. The key comes from a picked file, from a file listed from the iOS storage folder, or from
 * a hardware token. Picker selections are copied into view model properties by index. A sign-in
 * pops the page, sends "AuthenticationComplete" and opens the main page. On Android, hardware key
 * changes are listened to only while the page is shown.
 */
using System;
using System.Linq;
using Common.Core.Helpers;
using Common.Core.Properties;
using Common.Core.ViewModel;
using Common.EUSign;
using PCLStorage;
using Plugin.FilePicker;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Common.Core.View
{
	public partial class SecureConnectionPage : SecureConnectionPageXaml
	{
		public SecureConnectionPage ()
		{
			InitializeComponent();
			Title = Properties.Resources.SecureConnection;
			// These handlers are attached before the second constructor sets
			// centerPicker.SelectedIndex, so that assignment reaches onCenterChanged and copies
			// the center into the view model.
			centerPicker.SelectedIndexChanged += onCenterChanged;
			pkPicker.SelectedIndexChanged += onKeyChanged;
			ViewModel.SignedIn += (sender, args) =>
			{
				Navigation.PopAsync();
				MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
				ApplicationBase.Current.GotoMainPage();
			};
		}

		public SecureConnectionPage (UrlSettingsViewModel.WebServiceURLViewModel webServiceVM) : this()
		{
			ViewModel.FillData (webServiceVM);
			centerPicker.SelectedIndex = ViewModel.GetCurrentCenterIndex ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (Device.RuntimePlatform == Device.Android)
			{
				// Hardware key change notifications are handled only on Android, while the page is shown.
				SignatureManager.HardwareKeysChanged += onHardwareKeysChanged;
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// Runs on every platform; removing a handler that was never added does nothing.
			SignatureManager.HardwareKeysChanged -= onHardwareKeysChanged;
		}

		void onHardwareKeyOnToggled (object sender, ToggledEventArgs e)
		{
			if (e.Value)
			{
				SignatureManager.InitUsb ();
				setHardwareKey ();
			}
			else
			{
				ViewModel.Key = null;
				ViewModel.KeyName = Properties.Resources.Key + " " + Properties.Resources.NotSpecifiedLower;
			}
		}

		async void onSpecifyKeyClicked (object sender, EventArgs e)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				var folder = await FileSystem.Current.GetFolderFromPathAsync (SignatureManager.GetStorageDirectory ());
				var files = await folder.GetFilesAsync ();
				ViewModel.KeysFiles = files.ToList ();
				// The picker lists the folder's files, and the user's choice arrives later through
				// onKeyChanged.
				pkPicker.Focus ();
				return;
			}
			if (!await PermissionsHelper.CheckAndSetPermission (Permission.Storage))
			{
				return;
			}
			var file = await CrossFilePicker.Current.PickFile ();
			if (file != null)
			{
				await System.Threading.Tasks.Task.Delay(200);
                ViewModel.KeyName = file.FileName;
				ViewModel.Key = new Common.EUSign.Model.PrivateKey { KeyData = file.DataArray, Name = file.FileName };
			}
		}

		void onPasswordCompleted (object sender, EventArgs e)
		{
			connect();
		}

		void onHardwareKeysChanged (object sender, EventArgs eventArgs)
		{
			setHardwareKey ();
		}

		async void setHardwareKey()
		{
			// A null or empty list resets the key to the "not specified" label; otherwise the
			// first token is used, so with two tokens keys[0] wins.
			var keys = await SignatureManager.GetHardwareKeys().ExecuteWithLoading(Properties.Resources.ReadingHardwareKeys);
			if (keys == null || keys.Count == 0)
			{
				ViewModel.Key = null;
				ViewModel.KeyName = Properties.Resources.Key + " " + Properties.Resources.NotSpecifiedLower;
				return;
			}
			var key = keys[0];
			ViewModel.KeyName = key.Name;
			ViewModel.Key = key;
		}

		void onKeyChanged(object o, EventArgs eventArgs)
		{
			var index = pkPicker.SelectedIndex;
			// SelectedIndex is -1 when nothing is selected.
			if (index < 0) return;

			// Relies on the picker items being in the same order as KeysFiles.
			ViewModel.KeyFile = ViewModel.KeysFiles [index];
		}

		void onCenterChanged(object o, EventArgs eventArgs)
		{
			var index = centerPicker.SelectedIndex;
			if (index < 0)
				return;
			
			ViewModel.CertificationCenter = ViewModel.KCCs[index];
		}

		void connectClicked (object sender, EventArgs e)
		{
			connect();
		}

		async void connect ()
		{
			// On a false result the page stays open so the user can retry.
			if (!await ViewModel.Connect())
		    {
		        return;
		    }
            // Pops only when the stack holds a page.
            if (Navigation.NavigationStack.Any())
            {
                await Navigation.PopAsync();
            }
		}
	}
}
