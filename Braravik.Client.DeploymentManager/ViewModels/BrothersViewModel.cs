/*
 * Drives a deployment page that works either on one device, entered as IpAddress and Password, or
 * on a batch list held in BrotherClients. Each command runs an async method that initializes the
 * one shared BrotherLibrary and then calls CheckECCExist, Register, Deregister or ManageCert,
 * reporting results through bound status strings and flags. The single-device methods steer the
 * next step through CanDeploy, CanUninstall and CanInstallCert. The batch methods instead decide
 * per device from the QueryStatus that BatchQuery or an earlier batch run left on that row. Batch
 * runs share one cancellation source, and devices enter the list by hand or from a CSV file.
 */
using Braravik.Brother.RemoteDeployment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Color = System.Windows.Media.Color;


namespace Braravik.Client.DeploymentManager.ViewModels
{
    public class BrothersViewModel : BaseViewModel
    {
        /// <summary>
        /// Each batch method sets this true at its start and false in its finally block, so it
        /// drops back even when the run is cancelled.
        /// </summary>
        private bool _isProcessing;
        private string _currentOperation;
        public bool IsProcessing { get => _isProcessing; set => SetProperty(ref _isProcessing, value); }
        /// <summary>
        /// Holds the text a batch method sets when it starts; only a cancellation replaces it
        /// afterwards, so a run that completes normally leaves its start text showing.
        /// </summary>
        public string CurrentOperation { get => _currentOperation; set => SetProperty(ref _currentOperation, value); }

        /// <summary>
        /// Carries all feedback from adding, clearing and importing devices, including the success
        /// and skip counts of a CSV import.
        /// </summary>
        private string _importError;
        public string ImportError
        {
            get => _importError;
            set => SetProperty(ref _importError, value);
        }

        /// <summary>
        /// Each batch method creates a new source at its start, so CancelCommand reaches only the
        /// run started most recently; before the first batch run the field is null, hence the
        /// null-conditional call.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;

        /// <summary>
        /// Cancelling only takes effect at the next ThrowIfCancellationRequested check at the top
        /// of a batch loop, so the device in progress finishes first and CurrentOperation then
        /// switches to the cancelled text.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(() =>
        {
            CurrentOperation = "Canceling ...";
            _cts?.Cancel();
        });

        private bool _isBatchMode;
        public bool IsBatchMode
        {
            get { return _isBatchMode; }
            set { _isBatchMode = value; OnPropertyChanged("IsBatchMode"); }
        }

        /// <summary>
        /// Register calls in this class pass this constant directly, so editing URL through the
        /// view does not change what they send.
        /// </summary>
        private static readonly string ECCUrl = "https://login.deployment-portal.example/Brother/Start";
        /// <summary>
        /// One row of the batch list; every property raises change notification, so the view
        /// updates row by row while a batch loop runs. QueryStatus decides whether the install,
        /// uninstall and certificate loops act on the row, while InstallStatus and CertStatus only
        /// record outcomes.
        /// </summary>
        public class BrotherClientDetails : BaseViewModel
        {
            private string _ipAddress;
            private string _password;
            private Models.Status _queryStatus;
            private Models.Status _installStatus;
            private Models.Status _certStatus;
            private string _statusMessage;

            public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
            public string Password { get => _password; set => SetProperty(ref _password, value); }
            public Models.Status QueryStatus { get => _queryStatus; set => SetProperty(ref _queryStatus, value); }
            public Models.Status InstallStatus { get => _installStatus; set => SetProperty(ref _installStatus, value); }
            public Models.Status CertStatus { get => _certStatus; set => SetProperty(ref _certStatus, value); }

            public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }
        }

        /// <summary>
        /// Commands in this class only add, remove and clear items on this one instance; they never
        /// replace it.
        /// </summary>
        public ObservableCollection<BrotherClientDetails> BrotherClients { get; set; } = new ObservableCollection<BrotherClientDetails>();

        private readonly BrotherLibrary _brotherLibrary;
        /// <summary>
        /// The commands below are created once here, while the browse and device-list commands
        /// further down are expression-bodied and build a new RelayCommand each time they are read.
        /// </summary>
        public BrothersViewModel()
        {
            InstallApplicationCommand = new RelayCommand(async () => await InstallApplicationAsync());
            QueryApplicationCommand = new RelayCommand(async () => await QueryDevice());
            UninstallApplicationCommand = new RelayCommand(async () => await Uninstall());
            InstallCertificateCommand = new RelayCommand(async () => await InstallCert());
            BatchQueryCommand = new RelayCommand(async () => await BatchQuery());
            BatchDeployCommand = new RelayCommand(async () => await BatchInstall());
            BatchUninstallCommand = new RelayCommand(async () => await BatchUninstall());
            BatchCertCommand = new RelayCommand(async () => await BatchInstallCert());
            HelpCommand = new RelayCommand(ShowHelp);
            BackCommand = new RelayCommand(NavigateBack);
            // This single instance serves every single-device and batch operation, and the
            // ToolPath setter writes through to it.
            _brotherLibrary = new BrotherLibrary(false);
        }

        private string _ipAddress = "";
        private string _url = ECCUrl;
        private string _password = "";
        /// <summary>
        /// Shown until the first single-device operation overwrites it.
        /// </summary>
        private string _statusMessage = "Not Connected - Please Query the device first";
        private bool _canDeploy = false;
        private bool _canUninstall = false;
        private string _toolPath = "";
        private bool _canInstallCert = false;
        /// <summary>
        /// Starts true; EnableEditCommand is the only code here that changes it, and it only sets
        /// it to false.
        /// </summary>
        private bool _isReadOnly = true;
        /// <summary>
        /// Defaults to a Cert folder under the application's base directory; the certificate
        /// methods look for .cer or .crt files in this folder.
        /// </summary>
        private string _certPath = Path.Combine(AppContext.BaseDirectory, "Cert");

        public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
        public string CertPath { get => _certPath; set => SetProperty(ref _certPath, value); }
        public string URL { get => _url; set => SetProperty(ref _url, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }
        public bool CanDeploy { get => _canDeploy; set => SetProperty(ref _canDeploy, value); }
        public bool CanUninstall { get => _canUninstall; set => SetProperty(ref _canUninstall, value); }
        public bool CanInstallCert { get => _canInstallCert; set => SetProperty(ref _canInstallCert, value); }
        public string ToolPath
        {
            get => _toolPath;
            set
            {
                // The library's ToolPath is updated only when SetProperty reports a change, so
                // assigning the same path again leaves the library untouched.
                if (SetProperty(ref _toolPath, value))
                {
                    _brotherLibrary.ToolPath = value;
                }
            }
        }

        public ICommand InstallApplicationCommand { get; }
        public ICommand QueryApplicationCommand { get; }
        public ICommand UninstallApplicationCommand { get; }
        public ICommand InstallCertificateCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand BackCommand { get; }

        public ICommand BatchQueryCommand { get; }
        public ICommand BatchDeployCommand { get; }
        public ICommand BatchUninstallCommand { get; }
        public ICommand BatchCertCommand { get; }

        public bool IsReadOnly { get => _isReadOnly; set { _isReadOnly = value; OnPropertyChanged(nameof(IsReadOnly)); } }

        public ICommand EnableEditCommand => new RelayCommand(() =>
        {
            IsReadOnly = false;
        });

        /// <summary>
        /// CertPath changes only when the dialog returns OK; cancelling keeps the previous folder.
        /// </summary>
        public ICommand BrowseFolder => new RelayCommand(() =>
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select a folder",
                ShowNewFolderButton = true
            };

            var result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                CertPath = dialog.SelectedPath;
            }
        });

        /// <summary>
        /// Accepts a selection only when its file name is settingcmd.exe in any letter case:
        /// SettingCmd.EXE is taken as ToolPath, while other.exe leaves ToolPath unchanged and sets
        /// a status message instead.
        /// </summary>
        public ICommand BrowseToolFolder => new RelayCommand(() =>
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*",
                Title = "Select settingcmd.exe",
                CheckFileExists = true,
                Multiselect = false
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancelled dialog.
            if (dialog.ShowDialog() == true)
            {
                var fileName = Path.GetFileName(dialog.FileName);
                if (fileName.Equals("settingcmd.exe", StringComparison.OrdinalIgnoreCase))
                {
                    ToolPath = dialog.FileName;
                }
                else
                {
                    StatusMessage = "settingcmd.exe not found. Please download and configure it in Brother Remote Deployment Tool section.";
                }
            }
        });

        /// <summary>
        /// Walks the rows in list order, one at a time. A blank IP or password, a failed
        /// initialization or an error from CheckECCExist marks that row Failed and moves on, so one
        /// bad device does not stop the run; only a cancellation leaves the loop early.
        /// InitializeAsync is awaited again for every row that passes the blank check.
        /// </summary>
        public async Task BatchQuery()
        {
            _cts = new System.Threading.CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Querying devices...";
            try
            {
                foreach (var device in BrotherClients)
                {
                    // Checked once before each device, which is the only point where cancellation
                    // can end the run.
                    _cts.Token.ThrowIfCancellationRequested();
                    device.StatusMessage = "Querying the device...";
                    if (string.IsNullOrWhiteSpace(device.IpAddress) || string.IsNullOrWhiteSpace(device.Password))
                    {
                        device.StatusMessage = "Please provide valid IP address, and password.";
                        device.QueryStatus = Models.Status.Failed;
                        continue;
                    }
                    try
                    {
                        await _brotherLibrary.InitializeAsync();
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = ex.Message;
                        device.QueryStatus = Models.Status.Failed;
                        continue;
                    }
                    try
                    {
                        bool check = await _brotherLibrary.CheckECCExist(device.IpAddress, device.Password);
                        if (check)
                        {
                            device.StatusMessage = "Braravik Cloud Capture is already installed.";
                            // An already-installed device also gets InstallStatus Installed, while
                            // the not-installed branch leaves InstallStatus as it was.
                            device.QueryStatus = Models.Status.Installed;
                            device.InstallStatus = Models.Status.Installed;
                        }
                        else
                        {
                            device.StatusMessage = "Braravik Cloud Capture is not installed.";
                            // NotInstalled makes BatchInstall act on this row, while
                            // BatchUninstall and BatchInstallCert skip it.
                            device.QueryStatus = Models.Status.NotInstalled;
                        }
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = $"Error querying device: {ex.Message}";
                        device.QueryStatus = Models.Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Initialization runs before the blank-input check here, so an initialization failure
        /// returns with the three Can flags unchanged. A successful query enables exactly one of
        /// deploy and uninstall, plus certificate install; any query error clears all three.
        /// </summary>
        protected async Task QueryDevice()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception err)
            {
                StatusMessage = err.Message;
                return;
            }
            StatusMessage = "Querying the device...";
            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, and password.";
                CanDeploy = false;
                CanUninstall = false;
                CanInstallCert = false;
                return;
            }
            try
            {
                bool check = await _brotherLibrary.CheckECCExist(IpAddress, Password);
                if (check)
                {
                    StatusMessage = "Braravik Cloud Capture is already installed.";
                    CanUninstall = true;
                    CanDeploy = false;
                }
                else
                {
                    StatusMessage = "Braravik Cloud Capture is not installed.";
                    CanDeploy = true;
                    CanUninstall = false;
                }
                // Certificate install is allowed after any successful query, whether or not the
                // application was found.
                CanInstallCert = true;
            }
            catch (Exception er)
            {
                StatusMessage = $"Error querying device: {er.Message}";
                CanDeploy = false;
                CanUninstall = false;
                CanInstallCert = false;
            }
        }

        /// <summary>
        /// Acts only on rows whose QueryStatus is not Unknown, Failed or NotInstalled, such as
        /// Installed after a query. Unlike BatchQuery, initialization is awaited before the
        /// blank-credential check for each such row.
        /// </summary>
        public async Task BatchUninstall()
        {
            _cts = new System.Threading.CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Uninstalling...";
            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();
                    device.StatusMessage = "Uninstalling the application...";
                    // Unknown is the only skip case that also marks InstallStatus Failed; the
                    // Failed and NotInstalled branch below sets only the message and leaves
                    // InstallStatus as it was.
                    if (device.QueryStatus == Models.Status.Unknown)
                    {
                        device.StatusMessage = "Failed to uninstall, Need to query the device first.";
                        device.InstallStatus = Models.Status.Failed;
                        continue;
                    }
                    else if (device.QueryStatus == Models.Status.Failed || device.QueryStatus == Models.Status.NotInstalled)
                    {
                        device.StatusMessage = "Failed to uninstall, Need to query the device first.";
                        continue;
                    }
                    try
                    {
                        await _brotherLibrary.InitializeAsync();
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = ex.Message;
                        device.InstallStatus = Models.Status.Failed;
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(device.IpAddress) || string.IsNullOrWhiteSpace(device.Password))
                    {
                        device.StatusMessage = "Please provide valid IP address, username, and password.";
                        device.InstallStatus = Models.Status.Failed;
                        continue;
                    }
                    try
                    {
                        await _brotherLibrary.Deregister(device.IpAddress, device.Password);
                        device.StatusMessage = "Braravik Cloud Capture has been uninstalled successfully.";
                        device.InstallStatus = Models.Status.NotInstalled;
                        // Both statuses become NotInstalled, so a second BatchUninstall skips this
                        // row and BatchInstall can act on it without a new query.
                        device.QueryStatus = Models.Status.NotInstalled;
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = "Failed to uninstall: " + ex.Message;
                        device.InstallStatus = Models.Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// A successful uninstall switches the view to deploy, while a failure keeps uninstall
        /// enabled so it can be retried; CanInstallCert is not changed on any path.
        /// </summary>
        protected async Task Uninstall()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception err)
            {
                StatusMessage = err.Message;
                return;
            }
            StatusMessage = "Uninstalling the application...";
            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, username, and password.";
                CanDeploy = false;
                CanUninstall = false;
                return;
            }
            try
            {
                await _brotherLibrary.Deregister(IpAddress, Password);
                StatusMessage = "Braravik Cloud Capture has been uninstalled successfully.";
                CanUninstall = false;
                CanDeploy = true;
            }
            catch (Exception er)
            {
                StatusMessage = "Failed to uninstall: " + er.Message;
                CanDeploy = false;
                CanUninstall = true;
            }
        }
        /// <summary>
        /// Returns false for a blank or missing folder instead of throwing, and looks only at the
        /// folder's top level for a name ending in .cer or .crt in any case: root.CRT directly
        /// inside counts, while sub\root.cer does not. Enumeration errors such as denied access
        /// still throw, which the callers' catch blocks turn into status messages.
        /// </summary>
        static bool ContainsCerFile(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath)) return false;
            if (!Directory.Exists(folderPath)) return false;

            return Directory.EnumerateFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly)
                            .Any(f => f.EndsWith(".cer", StringComparison.OrdinalIgnoreCase)
                                   || f.EndsWith(".crt", StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Acts only on rows whose QueryStatus is not Unknown, Failed or NotInstalled. The two skip
        /// branches mark CertStatus Failed and fall through to the next row through if/else rather
        /// than continue.
        /// </summary>
        public async Task BatchInstallCert()
        {
            _cts = new System.Threading.CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Installing Certificates...";
            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();
                    device.StatusMessage = "Installing SSL certificate...";
                    if (device.QueryStatus == Models.Status.Unknown)
                    {
                        device.StatusMessage = "Failed to Install Certificate, Need to query the device first.";
                        device.CertStatus = Models.Status.Failed;
                    }
                    else if (device.QueryStatus == Models.Status.Failed || device.QueryStatus == Models.Status.NotInstalled)
                    {
                        device.StatusMessage = "Failed to Install Certificate, The application is not installed.";
                        device.CertStatus = Models.Status.Failed;
                    }
                    else
                    {
                        try
                        {
                            // The folder check repeats for every eligible device; when no
                            // certificate file is there, the thrown exception lands in the catch
                            // below, so each such row is marked Failed with the same message and
                            // the loop goes on.
                            if (!ContainsCerFile(_certPath))
                            {
                                throw new InvalidOperationException("No .cer/.crt file found in cert folder.");
                            }
                            await _brotherLibrary.ManageCert(device.IpAddress, device.Password, CertPath);
                            device.StatusMessage = "SSL Certificate has been installed successfully.";
                            device.CertStatus = Models.Status.Installed;
                        }
                        catch (Exception ex)
                        {
                            device.StatusMessage = $"Installer error: {ex.Message}";
                            device.CertStatus = Models.Status.Failed;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Reports its outcome only through StatusMessage and changes none of the Can flags.
        /// </summary>
        private async Task InstallCert()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception err)
            {
                StatusMessage = err.Message;
                return;
            }
            StatusMessage = "Installing SSL certificate...";
            try
            {
                if (!ContainsCerFile(_certPath))
                {
                    throw new InvalidOperationException("No .cer/.crt file found in cert folder.");
                }
                await _brotherLibrary.ManageCert(IpAddress, Password, CertPath);
                StatusMessage = "SSL Certificate has been installed successfully.";
            }
            catch (Exception er)
            {
                StatusMessage = $"Installer error: {er.Message}";
            }
        }

        /// <summary>
        /// Acts only on rows whose QueryStatus is not Unknown, Failed or Installed, in practice
        /// NotInstalled after a query or an uninstall. Both skip branches mark InstallStatus
        /// Failed.
        /// </summary>
        public async Task BatchInstall()
        {
            _cts = new System.Threading.CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Deploying application...";
            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();
                    device.StatusMessage = "Deploying application...";
                    if (device.QueryStatus == Models.Status.Unknown)
                    {
                        device.StatusMessage = "Failed to install, Need to query the device first.";
                        device.InstallStatus = Models.Status.Failed;
                        continue;
                    }
                    else if (device.QueryStatus == Models.Status.Failed || device.QueryStatus == Models.Status.Installed)
                    {
                        device.StatusMessage = "Failed to install, Need to query the device first.";
                        device.InstallStatus = Models.Status.Failed;
                        continue;
                    }
                    try
                    {
                        await _brotherLibrary.InitializeAsync();
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = ex.Message;
                        device.InstallStatus = Models.Status.Failed;
                        continue;
                    }
                    try
                    {
                        // After success both statuses become Installed, so a repeated BatchInstall
                        // skips the row while BatchUninstall and BatchInstallCert accept it.
                        await _brotherLibrary.Register(device.IpAddress, device.Password, ECCUrl);
                        device.StatusMessage = "Braravik Cloud Capture has been installed successfully.";
                        device.InstallStatus = Models.Status.Installed;
                        device.QueryStatus = Models.Status.Installed;
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = $"Deployment error: {ex.Message}";
                        device.InstallStatus = Models.Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Does not read CanDeploy, so it runs whenever the command fires. Blank input returns
        /// without touching the flags; a failed Register keeps deploy enabled and uninstall
        /// disabled.
        /// </summary>
        private async Task InstallApplicationAsync()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception err)
            {
                StatusMessage = err.Message;
                return;
            }
            StatusMessage = "Deploying application...";
            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, and password.";
                return;
            }
            try
            {
                await _brotherLibrary.Register(IpAddress, Password, ECCUrl);
                StatusMessage = "Braravik Cloud Capture has been installed successfully.";
                CanUninstall = true;
                CanDeploy = false;
            }
            catch (Exception er)
            {
                StatusMessage = $"Deployment error: {er.Message}";
                CanUninstall = false;
                CanDeploy = true;
            }
        }

        /// <summary>
        /// Plain auto-properties without change notification, so the commands that clear them raise
        /// OnPropertyChanged themselves to empty the bound fields.
        /// </summary>
        public string NewIp { get; set; }
        public string NewPassword { get; set; }

        /// <summary>
        /// Accepts any address IPAddress.TryParse accepts, IPv6 and short forms like 10.1 included,
        /// stores the text as typed and does not check for duplicates. The password only has to be
        /// non-empty here, so a space-only password is accepted, whereas CSV import rejects it.
        /// </summary>
        public ICommand AddDeviceCommand => new RelayCommand(() =>
        {
            ImportError = string.Empty;
            if (string.IsNullOrWhiteSpace(NewIp) || string.IsNullOrEmpty(NewPassword))
            {
                ImportError = "Enter valid IP Address and Password";
                return;
            }
            if (!IPAddress.TryParse(NewIp, out _))
            {
                ImportError = "Invalid IP address format";
                return;
            }
            BrotherClients.Add(new BrotherClientDetails { IpAddress = NewIp, Password = NewPassword });
            // Clearing both inputs after a successful add leaves the form ready for the next
            // device; failed attempts keep the typed values.
            NewIp = ""; NewPassword = "";
            OnPropertyChanged(nameof(NewIp));
            OnPropertyChanged(nameof(NewPassword));
        });

        /// <summary>
        /// Empties the whole batch list and the entry fields; ImportError is reset so no earlier
        /// message stays visible.
        /// </summary>
        public ICommand RemoveAllCommand => new RelayCommand(() =>
        {
            ImportError = "";
            BrotherClients.Clear(); NewIp = ""; NewPassword = "";
            OnPropertyChanged(nameof(NewIp));
            OnPropertyChanged(nameof(NewPassword));
        });

        /// <summary>
        /// Only an OK result from the dialog starts an import; cancelling leaves ImportError empty.
        /// </summary>
        public ICommand ImportFromCsvCommand => new RelayCommand(() =>
        {
            ImportError = "";
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv",
                Title = "Select CSV file"
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ImportFromCsv(dialog.FileName);
            }
        });

        /// <summary>
        /// Reads the whole file at once and adds each valid row straight to BrotherClients as it
        /// goes. The result is reported only through ImportError, which holds the counts on
        /// success, or the message of any exception thrown while reading or importing.
        /// </summary>
        public void ImportFromCsv(string filePath)
        {
            if (!File.Exists(filePath))
            {
                ImportError = "File not found.";
                return;
            }

            try
            {
                var lines = File.ReadAllLines(filePath);
                if (lines.Length == 0)
                {
                    ImportError = "CSV file is empty.";
                    return;
                }

                int successCount = 0, failCount = 0;
                // The first line counts as a header if its first column contains "ip" in any
                // letter case, and it is then skipped.
                int startIndex = lines[0].Split(',')[0].ToLower().Contains("ip") ? 1 : 0;

                for (int i = startIndex; i < lines.Length; i++)
                {
                    var line = lines[i]?.Trim();
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    // Splitting is on every comma with no quote handling, so only the text up to a
                    // password's first comma reaches column 1, and columns after the second are
                    // ignored.
                    var columns = line.Split(',');
                    if (columns.Length < 2)
                    {
                        failCount++;
                        continue;
                    }

                    var ipRaw = Clean(columns[0]);
                    var passwordRaw = Clean(columns[1]);

                    // Only IPv4 passes; an IPv6 address, or text TryParse rejects, counts as
                    // skipped.
                    if (!IPAddress.TryParse(ipRaw, out var parsedIp) || parsedIp.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        failCount++;
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(passwordRaw))
                    {
                        failCount++;
                        continue;
                    }

                    // Duplicates are matched by exact string against every row already listed,
                    // including rows added earlier from the same file.
                    if (BrotherClients.Any(x => x.IpAddress == ipRaw))
                    {
                        failCount++;
                        continue;
                    }

                    BrotherClients.Add(new BrotherClientDetails { IpAddress = ipRaw, Password = passwordRaw });
                    successCount++;
                }
                ImportError = $"{successCount} imported, {failCount} skipped.";
            }
            catch (Exception ex)
            {
                ImportError = $"Import failed: {ex.Message}";
            }
        }
        /// <summary>
        /// Removes one pair of single or double quotes around the value, so a quote character
        /// inside a password is kept.
        /// </summary>
        private string Clean(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;
            var value = input.Trim();
            // The quote pair must match at both ends: "pa'ss" becomes pa'ss, 'x" stays unchanged
            // because its ends differ, and a lone quote stays as it is because the length must
            // exceed 1.
            return value.Length > 1 && (value[0] == '"' || value[0] == '\'') && value[^1] == value[0] ? value[1..^1] : value;
        }

        /// <summary>
        /// The command parameter is the row to remove; null or any other type is ignored, and a row
        /// not in the list leaves it unchanged.
        /// </summary>
        public ICommand RemoveDeviceCommand => new RelayCommand((object device) =>
        {
            if (device is BrotherClientDetails selectedDevice)
                BrotherClients.Remove(selectedDevice);
        });

        private void ShowHelp()
        {
            // Shown as a modal box, so the page waits until the user closes it.
            MessageBox.Show(
                "Brothers MFP Deployment Help:\n\n" +
                "1. Device Information:\n" +
                "   • IP Address: Enter the IP address of your Brother MFP device\n" +
                "   • Password: Device login credentials\n" +
                "   • Certificate Folder: File path containing braravik-solutions certification\n\n" +
                "2. Brother Remote Deployment Tool:\n" +
                "   • Download Mass Deployment Tool from Brother website and locate SettingCommand folder\n" +
                "   • Settingcmd.exe: Please provide the full path for settingcmd.exe\n\n" +
                "3. Application Status:\n" +
                "   • Click 'Query the Device' to Connect to the MFP\n" +
                "   • Check the installation status from 'Status Bar'\n\n" +
                "4. Application Installation/Uninstallation:\n" +
                "   • After getting the application status you can install/uninstall the application\n\n" +
                "   • If Braravik Cloud Capture is not installed Click 'Deploy the Application' to install it to the device\n\n" +
                "   • If Braravik Cloud Capture is installed you can Click 'Uninstall the Application' to install it to the device\n\n" +
                "   • Wait for the Installation/Uninstallation to complete\n\n\n" +
                "Status Bar: Shows current deployment status\n" +
                "Braravik URL: Do not change it",
                "Brother Deployment Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void NavigateBack()
        {
            // Closes whichever window is currently active; if none is active, nothing is closed,
            // but the main window is still shown again.
            var currentWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w.IsActive);
            currentWindow?.Close();
            Application.Current.MainWindow?.Show();
        }
    }
}
