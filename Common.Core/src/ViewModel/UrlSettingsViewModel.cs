/*
 * Backs the connection settings screen. It holds the list of web service addresses, writes it back
 * to Settings and marks the entry matching Settings.Url as current. The constructor loads the
 * list, seeds a default entry when it is empty and colors the entries. It then attaches handlers
 * so that adds, removes, renames and IsCurrent changes save the whole list again. Entries are
 * added and deleted through MessagingCenter: commands send messages to ApplicationBase.Current,
 * and the subscriptions here change the collection. FullWebServiceUrl is the key both for the
 * current marker and for rejecting duplicates.
 */
namespace Common.Core.ViewModel
{
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using Common.Core.Helpers;
    using Common.Core.Tools;
    using Common.EUSign.Model;

    public class UrlSettingsViewModel : BaseViewModel
    {
        private ObservableCollectionFast<WebServiceURLViewModel> _webServiceURLs;
        private bool _checkNetworkStatus;
        private Command _addNewConnection;
        private Command _addSecureConnection;

        /// <summary>
        /// Reads and writes Settings.Url directly, with no backing field; AdjustColoring compares
        /// entries against this value.
        /// </summary>
        public virtual string Url
        {
            get { return Settings.Url; }
            set { Settings.Url = value; }
        }

        public ObservableCollectionFast<WebServiceURLViewModel> WebServiceURLs
        {
            get { return _webServiceURLs; }
            set { SetPropertyChanged(ref _webServiceURLs, value); }
        }

        public virtual bool IsAddConnectionVisible => ApplicationBase.Current.ShowAddUrlButton;

        public bool IsCheckNetworkVisible => ApplicationBase.Current.CheckNetworkStatusSwitch;

        public bool NeedCheckNetworkStatus
        {
            get { return _checkNetworkStatus; }
            // Every assignment is also persisted to Settings. This includes the one in the
            // constructor, which writes back the value it just read.
            set
            {
                SetPropertyChanged(ref _checkNetworkStatus, value);
                Settings.CheckNetworkStatus = value;
            }
        }

        /// <summary>
        /// Created on first read and then reused; it only sends "UrlEdit" without an entry, while
        /// EditCommand sends the same message with one.
        /// </summary>
        public Command AddNewConnection => _addNewConnection ??
            (_addNewConnection = new Command(() => MessagingCenter.Send(ApplicationBase.Current, "UrlEdit")));

        public Command AddSecureConnection => _addSecureConnection ??
            (_addSecureConnection = new Command(() => MessagingCenter.Send(ApplicationBase.Current,
                                                                           "AddSecureConnection")));

        public UrlSettingsViewModel()
        {
            Title = Properties.Resources.Properties;

            // Goes through the property setter, so the loaded value is also raised as a change.
            NeedCheckNetworkStatus = Settings.CheckNetworkStatus;

            WebServiceURLs = Settings.Urls ?? new ObservableCollectionFast<WebServiceURLViewModel>();

            // An empty or missing saved list is seeded with one default entry. Its short and full
            // URLs are both the application's default address.
            if (!WebServiceURLs.Any())
            {
                WebServiceURLs.Add(new WebServiceURLViewModel
                {
                    FullWebServiceUrl = ApplicationBase.Current.DefaultUrl,
                    WebServiceUrl = ApplicationBase.Current.DefaultUrl,
                    Title = Properties.Resources.Default
                });
            }

            // Runs before any handlers are attached, so the IsCurrent changes made here do not
            // trigger a save of the list.
            AdjustColoring();

            // Any collection change saves the entire list and recolors it. Only added items get a
            // property handler here, and it reacts to WebServiceUrl and Title but not to
            // IsCurrent.
            WebServiceURLs.CollectionChanged += (sender, args) =>
            {
                Settings.Urls = WebServiceURLs;
                AdjustColoring();
                if (args.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    return;
                foreach (WebServiceURLViewModel webServiceURL in args.NewItems.Cast<WebServiceURLViewModel>())
                {
                    webServiceURL.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "WebServiceUrl" || e.PropertyName == "Title")
                            Settings.Urls = WebServiceURLs;
                    };
                }
            };

            // Entries present at construction save on WebServiceUrl, Title or IsCurrent changes.
            // They also rerun AdjustColoring first, so the current marker follows the edited
            // entry.
            foreach (WebServiceURLViewModel webServiceURL in WebServiceURLs)
            {
                webServiceURL.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "WebServiceUrl" || args.PropertyName == "Title" || args.PropertyName == "IsCurrent")
                    {
                        AdjustColoring();
                        Settings.Urls = WebServiceURLs;
                    }
                };
            }

            // An incoming entry is added only if no existing entry has the same FullWebServiceUrl;
            // adding it then fires the CollectionChanged handler above, which saves.
            MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(this, "UrlAdded",
                                                                               (sender, viewModel) =>
                                                                               {
                                                                                   if (
                                                                                       WebServiceURLs.All(
                                                                                           url => url.FullWebServiceUrl != viewModel.FullWebServiceUrl))
                                                                                       WebServiceURLs.Add(viewModel);
                                                                               });
            // Remove matches by the collection's equality, and the removal is saved through
            // CollectionChanged.
            MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(this, "UrlDelete",
                                                                               (sender, viewModel) =>
                                                                               {
                                                                                   WebServiceURLs.Remove(viewModel);
                                                                               });
        }

        /// <summary>
        /// Marks exactly the entries whose FullWebServiceUrl equals Settings.Url as current.
        /// Setting IsCurrent also recolors the entry and rebuilds its delete command.
        /// </summary>
        public virtual void AdjustColoring()
        {
            var url = Settings.Url;
            foreach (WebServiceURLViewModel webServiceURL in WebServiceURLs)
            {
                webServiceURL.IsCurrent = webServiceURL.FullWebServiceUrl == url;
            }
        }

        /// <summary>
        /// One saved connection. It holds the short and full service URL, the current marker and
        /// its color, and the settings of a secure connection, and it exposes scan, edit and delete
        /// commands that talk to the screen through MessagingCenter.
        /// </summary>
        public class WebServiceURLViewModel : BaseViewModel
        {
            private Command _scanCommand;
            private Command _editCommand;
            private Command _deleteCommand;
            private string _webServiceUrl;
            private Color _color;
            private bool _isCurrent;
            private bool _isSecure;
            private string _gatewayAddress;
            private int _gatewayPort;
            private int _localPort;
            private KCC _certificationCenter;
            private string _fileKeyName;
            private bool _useHardwareKey;
            private HardwareKey _hardwareKey;

            /// <summary>
            /// Sends "ScanBarcode" with a callback; Settings.ReScan is set to false for the Send
            /// call and restored as soon as Send returns.
            /// </summary>
            public Command ScanCommand =>
                _scanCommand ?? (_scanCommand = new Command(
                                                            () =>
                                                            {
                                                                var reScan = Settings.ReScan;
                                                                Settings.ReScan = false;
                                                                MessagingCenter.Send(ApplicationBase.Current,
                                                                                     "ScanBarcode",
                                                                                     new Action<string>(result =>
                                                                                                        {
                                                                                                            // An empty or null scan result leaves the entry
                                                                                                            // unchanged.
                                                                                                            if (string.
                                                                                                                IsNullOrEmpty(
                                                                                                                    result))
                                                                                                            {
                                                                                                                return;
                                                                                                            }
                                                                                                            // The scanned text becomes both the displayed URL
                                                                                                            // and the full URL, the key used for matching.
                                                                                                            WebServiceUrl
                                                                                                                = FullWebServiceUrl = result;
                                                                                                        }));
                                                                Settings.ReScan = reScan;
                                                            }));

            public Command EditCommand =>
                _editCommand ?? (_editCommand = new Command(
                                                            () =>
                                                            {
                                                                // Secure entries open a different editor than plain
                                                                // ones, and the entry itself is passed so it can be
                                                                // edited in place.
                                                                MessagingCenter.Send(ApplicationBase.Current,
                                                                                     IsSecure
                                                                                         ? "EditSecureConnection"
                                                                                         : "UrlEdit",
                                                                                     this);
                                                            }));

            public Command DeleteCommand
            {
                // The private setter raises PropertyChanged, so bindings pick up the command
                // rebuilt each time IsCurrent changes and check CanExecute again.
                get { return _deleteCommand ?? (_deleteCommand = getDeleteCommand()); }
                private set { SetPropertyChanged(ref _deleteCommand, value); }
            }

            /// <summary>
            /// The current entry and the first entry in Settings.Urls can never be deleted. The
            /// execute body checks IsCurrent again, so a stale binding cannot delete the current
            /// entry, and a null Settings.Urls leaves only the IsCurrent rule.
            /// </summary>
            private Command getDeleteCommand() => new Command(() =>
                                                              {
                                                                  if (IsCurrent)
                                                                      return;
                                                                  MessagingCenter.Send(ApplicationBase.Current,
                                                                                       "UrlDelete",
                                                                                       this);
                                                              }, () => !IsCurrent && Settings.Urls?.FirstOrDefault() != this);

            public string WebServiceUrl
            {
                get { return _webServiceUrl; }
                set { SetPropertyChanged(ref _webServiceUrl, value); }
            }

            /// <summary>
            /// Raises no change notification, and it is the value compared with Settings.Url and
            /// against duplicates, so changing it alone does not save or recolor anything.
            /// </summary>
            public string FullWebServiceUrl { get; set; }

            public Color Color
            {
                get { return _color; }
                set { SetPropertyChanged(ref _color, value); }
            }

            public bool IsCurrent
            {
                get { return _isCurrent; }
                set
                {
                    // The order matters: the new value is stored before the delete command is
                    // rebuilt, so its CanExecute sees the new IsCurrent.
                    SetPropertyChanged(ref _isCurrent, value);
                    DeleteCommand = getDeleteCommand();
                    // Green marks the active connection, and black marks every other one.
                    Color = value ? Color.Green: Color.Black;
                }
            }

            /// <summary>
            /// Selects which editor EditCommand opens; the gateway, port, certification center and
            /// key properties below hold the settings of a secure connection.
            /// </summary>
            public bool IsSecure
            {
                get { return _isSecure; }
                set { SetPropertyChanged(ref _isSecure, value); }
            }

            public string GatewayAddress
            {
                get { return _gatewayAddress; }
                set { SetPropertyChanged(ref _gatewayAddress, value); }
            }

            public int GatewayPort
            {
                get { return _gatewayPort; }
                set { SetPropertyChanged(ref _gatewayPort, value); }
            }

            public int LocalPort
            {
                get { return _localPort; }
                set { SetPropertyChanged(ref _localPort, value); }
            }

            public KCC CertificationCenter
            {
                get { return _certificationCenter; }
                set { SetPropertyChanged(ref _certificationCenter, value); }
            }

            public string FileKeyName
            {
                get { return _fileKeyName; }
                set { SetPropertyChanged(ref _fileKeyName, value); }
            }

            public bool UseHardwareKey
            {
                get { return _useHardwareKey; }
                set { SetPropertyChanged(ref _useHardwareKey, value); }
            }

            public HardwareKey HardwareKey
            {
                get { return _hardwareKey; }
                set { SetPropertyChanged(ref _hardwareKey, value); }
            }
        }
    }
}
