/*
 * Manages a registration on one Ricoh device through three commands: query, deploy and uninstall.
 * Each command checks the address and credentials, then on a worker thread reads the logo from the
 * Assets folder, base64-encodes it, builds a new DeviceRegistration from the current fields and
 * runs one job on it. Query reports whether the registration exists. Deploy registers the shortcut
 * and then applies the browser setting. Uninstall deregisters it. Every outcome, including an
 * exception's message, ends up in StatusMessage, the only result the page sees.
 */
using Braravik.Ricoh.RemoteDeployment;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;


namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// View model for the Ricoh device page: adds, checks and removes the Braravik Cloud shortcut
    /// in the web browser of one device.
    /// </summary>
    public class RicohViewModel : BaseViewModel
    {
        private static readonly string ECCUrl = "https://login.deployment-portal.example/Ricoh/Start";
        private static readonly string LogoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "BraravikLogo.png");

        public RicohViewModel()
        {
            // Each command is an async lambda, so Execute returns at the first await. Errors never
            // reach the command, because RunOnDevice catches them around the worker call.
            QueryCommand = new RelayCommand(async () => await RunOnDevice(device => device.CheckDeviceRegistrationStatus()
                ? "Braravik Cloud is already registered."
                : "Braravik Cloud is not registered."));
            DeployCommand = new RelayCommand(async () => await RunOnDevice(device =>
            {
                // If RegisterShortcut throws, SetBrowserSetting is skipped and the exception
                // message becomes the status.
                device.RegisterShortcut();
                device.SetBrowserSetting();
                return "Braravik Cloud has been registered successfully.";
            }));
            UninstallCommand = new RelayCommand(async () => await RunOnDevice(device =>
            {
                device.DeregisterShortcut();
                return "Braravik Cloud has been removed successfully.";
            }));
        }

        private string _ipAddress = "";
        private string _userName = "";
        private string _password = "";
        /// <summary>
        /// Nullable and passed to DeviceRegistration as it is, null included. RunOnDevice checks
        /// only the three string fields.
        /// </summary>
        private bool? _useSsl = false;
        private string _statusMessage = "Not Connected - Please Query the device first";

        public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
        public string UserName { get => _userName; set => SetProperty(ref _userName, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public bool? UseSsl { get => _useSsl; set => SetProperty(ref _useSsl, value); }
        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

        public ICommand QueryCommand { get; }
        public ICommand DeployCommand { get; }
        public ICommand UninstallCommand { get; }

        /// <summary>
        /// A DeviceRegistration fixes its Basic header for its whole life, so every command makes
        /// one from the current fields. Its calls block, so they run off the UI thread.
        /// </summary>
        private async Task RunOnDevice(Func<DeviceRegistration, string> job)
        {
            // Values that are only whitespace count as missing. In that case nothing is read or
            // sent.
            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, username, and password.";
                return;
            }
            // Shown while the job runs. The await resumes on the caller's context, so the result
            // or error message replaces it on the UI thread.
            StatusMessage = "Connecting to the device...";
            try
            {
                StatusMessage = await Task.Run(() =>
                {
                    // The logo is read again for every command, so a missing or unreadable file
                    // fails each command with its exception message rather than failing
                    // construction.
                    var logo = Convert.ToBase64String(File.ReadAllBytes(LogoPath));
                    // The fields are read here, on the worker thread when it starts, not when the
                    // button was pressed.
                    return job(new DeviceRegistration(logo, ECCUrl, IpAddress, UseSsl, UserName, Password));
                });
            }
            catch (Exception ex)
            {
                // The message is shown unchanged. For a rejected login the tests expect the text
                // "Unauthorized".
                StatusMessage = ex.Message;
            }
        }
    }
}
