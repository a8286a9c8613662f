using Braravik.Client.DeploymentManager.Models;
using Braravik.Client.DeploymentManager.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Braravik.Client.DeploymentManager.Tests
{
    /// <summary>
    /// Runs BrothersViewModel with its BrotherLibrary driving the settingcmd stand-in, whose
    /// printers are files in a folder of each test's own.
    /// </summary>
    public class BrothersViewModelTests : IDisposable
    {
        /// <summary>
        /// Must equal BrotherLibrary's ApplicationName, because CheckECCExist compares application
        /// names to it exactly and the seeded printer uses this value.
        /// </summary>
        private const string AppName = "Braravik Cloud Capture";
        /// <summary>
        /// The URL the view model is expected to install. It is also written into the printer
        /// seeded with the application.
        /// </summary>
        private const string Url = "https://login.deployment-portal.example/Brother/Start";
        private const string Plain = "127.0.0.11";
        private const string WithApp = "127.0.0.12";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and view
        /// model.
        /// </summary>
        private readonly string _devices = Directory.CreateTempSubdirectory().FullName;
        private readonly BrothersViewModel _viewModel = new BrothersViewModel();

        public BrothersViewModelTests()
        {
            // Every test of this class runs in turn, and settingcmd inherits this variable.
            Environment.SetEnvironmentVariable("SETTINGCMD_DEVICES", _devices);
            _viewModel.ToolPath = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "settingcmd.exe" : "settingcmd");
            // A subfolder of the devices folder, so Dispose removes it too. It starts empty, and
            // the missing-certificate check depends on that.
            _viewModel.CertPath = Directory.CreateDirectory(Path.Combine(_devices, "Cert")).FullName;
            AddPrinter(Plain, installed: false);
            AddPrinter(WithApp, installed: true);
        }

        /// <summary>
        /// The recursive delete also removes the certificate folder and any CSV a test wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_devices, true);

        private void AddPrinter(string ip, bool installed)
        {
            // With installed false the applications array is empty. With true it holds one object
            // with AppName and Url, the same shape settingcmd writes for an add.
            var applications = installed ? $"{{\"name\":\"{AppName}\",\"url\":\"{Url}\"}}" : "";
            File.WriteAllText(Path.Combine(_devices, ip + ".json"), $"{{\"password\":\"secret\",\"applications\":[{applications}],\"certificates\":[]}}");
        }

        private JsonNode Printer(string ip) => JsonNode.Parse(File.ReadAllText(Path.Combine(_devices, ip + ".json")));

        /// <summary>
        /// Sets the single-device fields, then waits for the async command through CommandRunner.
        /// The task faults with a timeout after 60 seconds.
        /// </summary>
        private Task Single(string ip, string password, System.Windows.Input.ICommand command)
        {
            _viewModel.IpAddress = ip;
            _viewModel.Password = password;
            return CommandRunner.Run(command);
        }

        /// <summary>
        /// Goes through AddDeviceCommand, so the same validation as in the UI applies. Its outcome
        /// is read from ImportError.
        /// </summary>
        private void AddRow(string ip, string password)
        {
            _viewModel.NewIp = ip;
            _viewModel.NewPassword = password;
            _viewModel.AddDeviceCommand.Execute(null);
        }

        /// <summary>
        /// Appends the printer without the application, then the one with it, and queries both, so
        /// a batch step starts from rows already marked by the query.
        /// </summary>
        private async Task<BrothersViewModel.BrotherClientDetails[]> QueriedBatch()
        {
            AddRow(Plain, "secret");
            AddRow(WithApp, "secret");
            await _viewModel.BatchQuery();
            return _viewModel.BrotherClients.ToArray();
        }

        [Fact]
        public async Task Query_FindsTheInstalledApp()
        {
            await Single(WithApp, "secret", _viewModel.QueryApplicationCommand);

            Assert.Equal("Braravik Cloud Capture is already installed.", _viewModel.StatusMessage);
            Assert.True(_viewModel.CanUninstall);
            Assert.True(_viewModel.CanInstallCert);
        }

        [Fact]
        public async Task Query_OfAnotherPrinter_ResetsTheFlagsOfTheFirst()
        {
            // Querying the printer without the application enables deploy. The second query must
            // clear that flag, not only set CanUninstall.
            await Single(Plain, "secret", _viewModel.QueryApplicationCommand);
            Assert.True(_viewModel.CanDeploy);

            await Single(WithApp, "secret", _viewModel.QueryApplicationCommand);

            Assert.False(_viewModel.CanDeploy);
            Assert.True(_viewModel.CanUninstall);
        }

        [Fact]
        public async Task Deploy_InstallsTheAppAtTheBraravikUrl()
        {
            // No query runs first. The install is expected to go through directly.
            await Single(Plain, "secret", _viewModel.InstallApplicationCommand);

            Assert.Equal("Braravik Cloud Capture has been installed successfully.", _viewModel.StatusMessage);
            var application = Assert.Single(Printer(Plain)["applications"].AsArray());
            Assert.Equal(AppName, (string)application["name"]);
            Assert.Equal(Url, (string)application["url"]);
            Assert.True(_viewModel.CanUninstall);
            Assert.False(_viewModel.CanDeploy);
        }

        [Fact]
        public async Task Uninstall_RemovesTheApp()
        {
            await Single(WithApp, "secret", _viewModel.UninstallApplicationCommand);

            Assert.Equal("Braravik Cloud Capture has been uninstalled successfully.", _viewModel.StatusMessage);
            Assert.Empty(Printer(WithApp)["applications"].AsArray());
            Assert.True(_viewModel.CanDeploy);
        }

        [Fact]
        public async Task InstallCertificate_SendsEachCertificateFileOfTheFolder()
        {
            File.WriteAllText(Path.Combine(_viewModel.CertPath, "braravik.cer"), "cert");
            // Only the .cer file may reach the printer, because ManageCert keeps .cer and .crt
            // files only.
            File.WriteAllText(Path.Combine(_viewModel.CertPath, "readme.txt"), "not a cert");

            await Single(WithApp, "secret", _viewModel.InstallCertificateCommand);

            Assert.Equal("SSL Certificate has been installed successfully.", _viewModel.StatusMessage);
            Assert.Equal("braravik.cer", (string)Assert.Single(Printer(WithApp)["certificates"].AsArray()));
        }

        [Fact]
        public async Task SingleDevice_ReportsMissingTool_WrongPassword_AndMissingCertificate()
        {
            // A new view model has no ToolPath, so the expected status is the message of the
            // FileNotFoundException from BrotherLibrary.InitializeAsync.
            var withoutTool = new BrothersViewModel { IpAddress = WithApp, Password = "secret" };
            await CommandRunner.Run(withoutTool.QueryApplicationCommand);
            Assert.Equal("settingcmd.exe not found. Please download and configure it in Brother Remote Deployment Tool section.", withoutTool.StatusMessage);

            await Single(WithApp, "wrong", _viewModel.QueryApplicationCommand);
            Assert.StartsWith("Error querying device: ", _viewModel.StatusMessage);
            Assert.Contains("wrong password", _viewModel.StatusMessage);
            Assert.False(_viewModel.CanUninstall);

            // The certificate folder is empty in this test, so the expected status reports that no
            // certificate file was found.
            await Single(WithApp, "secret", _viewModel.InstallCertificateCommand);
            Assert.Equal("Installer error: No .cer/.crt file found in cert folder.", _viewModel.StatusMessage);

            await Single(Plain, "", _viewModel.InstallApplicationCommand);
            Assert.Equal("Please provide valid IP address, and password.", _viewModel.StatusMessage);
        }

        [Fact]
        public async Task WithoutTheTool_DeployAndCertificateStopAtTheMissingTool()
        {
            const string NotFound = "settingcmd.exe not found. Please download and configure it in Brother Remote Deployment Tool section.";
            var withoutTool = new BrothersViewModel { IpAddress = Plain, Password = "secret" };

            await CommandRunner.Run(withoutTool.InstallApplicationCommand);
            Assert.Equal(NotFound, withoutTool.StatusMessage);
            await CommandRunner.Run(withoutTool.InstallCertificateCommand);
            Assert.Equal(NotFound, withoutTool.StatusMessage);

            // The row is created already marked NotInstalled, so no query is needed. The missing
            // tool must then fail it with the not-found message.
            var row = new BrothersViewModel.BrotherClientDetails { IpAddress = Plain, Password = "secret", QueryStatus = Status.NotInstalled };
            withoutTool.BrotherClients.Add(row);
            await withoutTool.BatchInstall();
            Assert.Equal(NotFound, row.StatusMessage);
            Assert.Equal(Status.Failed, row.InstallStatus);
        }

        [Fact]
        public void BatchList_RefusesBadEntries_AndImportsCsvWithoutDuplicates()
        {
            // A blank address, then an out-of-range octet, then a valid row that clears
            // ImportError to an empty string.
            AddRow(" ", "secret");
            Assert.Equal("Enter valid IP Address and Password", _viewModel.ImportError);
            AddRow("999.1.1.1", "secret");
            Assert.Equal("Invalid IP address format", _viewModel.ImportError);
            AddRow(Plain, "secret");
            Assert.Equal("", _viewModel.ImportError);

            var csv = Path.Combine(_devices, "devices.csv");
            // A header, a quoted row for the printer with the application, a bad address and a
            // duplicate of the row already added. The expected result is one import and two skips,
            // with quotes stripped from both fields.
            File.WriteAllLines(csv, new[] { "IP,Password", $"\"{WithApp}\",\"secret\"", "not-an-ip,secret", $"{Plain},secret" });
            _viewModel.ImportFromCsv(csv);

            Assert.Equal("1 imported, 2 skipped.", _viewModel.ImportError);
            // The manually added row comes first, then the imported one.
            Assert.Equal(new[] { Plain, WithApp }, _viewModel.BrotherClients.Select(c => c.IpAddress));
            Assert.Equal("secret", _viewModel.BrotherClients[1].Password);
        }

        [Fact]
        public async Task BatchQuery_MarksInstalledAndFailedRows()
        {
            AddRow(WithApp, "secret");
            // The wrong password makes this row's query fail through settingcmd's exit code.
            AddRow(Plain, "wrong");

            await _viewModel.BatchQuery();

            var rows = _viewModel.BrotherClients;
            Assert.Equal(Status.Installed, rows[0].QueryStatus);
            Assert.Equal("Braravik Cloud Capture is already installed.", rows[0].StatusMessage);
            Assert.Equal(Status.Failed, rows[1].QueryStatus);
            Assert.StartsWith("Error querying device: ", rows[1].StatusMessage);
            // IsProcessing must be back to false after the batch, even though one row failed.
            Assert.False(_viewModel.IsProcessing);
        }

        [Fact]
        public async Task BatchQuery_TellsARowWithoutTheAppThatItIsNotInstalled()
        {
            AddRow(Plain, "secret");

            await _viewModel.BatchQuery();

            Assert.Equal(Status.NotInstalled, _viewModel.BrotherClients[0].QueryStatus);
            Assert.Equal("Braravik Cloud Capture is not installed.", _viewModel.BrotherClients[0].StatusMessage);
        }

        [Fact]
        public async Task BatchDeploy_InstallsOnlyWhereTheAppIsMissing()
        {
            var rows = await QueriedBatch();

            await _viewModel.BatchInstall();

            // The first row's printer lacked the application and gets it. The second row's printer
            // already had it, so that row is expected to be marked Failed.
            Assert.Equal(Status.Installed, rows[0].InstallStatus);
            Assert.Equal(Url, (string)Assert.Single(Printer(Plain)["applications"].AsArray())["url"]);
            Assert.Equal(Status.Failed, rows[1].InstallStatus);
            Assert.Single(Printer(WithApp)["applications"].AsArray());
        }

        [Fact]
        public async Task BatchUninstall_RemovesOnlyWhereTheAppIsInstalled()
        {
            var rows = await QueriedBatch();

            await _viewModel.BatchUninstall();

            // For the printer without the application, the test expects exactly this message
            // rather than a removal.
            Assert.Equal("Failed to uninstall, Need to query the device first.", rows[0].StatusMessage);
            Assert.Equal(Status.NotInstalled, rows[1].InstallStatus);
            Assert.Empty(Printer(WithApp)["applications"].AsArray());
        }

        [Fact]
        public async Task BatchCertificates_GoEachToItsOwnPrinter()
        {
            File.WriteAllText(Path.Combine(_viewModel.CertPath, "braravik.crt"), "cert");
            // This printer is added first, so the rows are: this printer with the application, the
            // one without it, then the seeded one with it.
            AddPrinter("127.0.0.13", installed: true);
            AddRow("127.0.0.13", "secret");
            var rows = await QueriedBatch();

            await _viewModel.BatchInstallCert();

            // Certificates are expected to go only to rows queried as Installed. The printer
            // without the application gets none, and its row is Failed.
            Assert.Equal(Status.Installed, rows[0].CertStatus);
            Assert.Single(Printer("127.0.0.13")["certificates"].AsArray());
            Assert.Equal(Status.Failed, rows[1].CertStatus);
            Assert.Empty(Printer(Plain)["certificates"].AsArray());
            Assert.Equal(Status.Installed, rows[2].CertStatus);
            Assert.Single(Printer(WithApp)["certificates"].AsArray());
        }
    }
}
