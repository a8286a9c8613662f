using Braravik.Client.DeploymentManager.ViewModels;
using Braravik.Stubs.RicohDevice;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Braravik.Client.DeploymentManager.Tests
{
    /// <summary>
    /// Runs RicohViewModel, with DeviceRegistration as it joins it, against the Ricoh device
    /// stand-in on a free loopback port.
    /// </summary>
    public class RicohViewModelTests : IDisposable
    {
        private readonly RicohDeviceServer _device;
        private readonly RicohViewModel _viewModel;

        public RicohViewModelTests()
        {
            // Port 0 lets the system choose a free port. The probe is stopped so that the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _device = new RicohDeviceServer(port, "admin", "secret");
            // IpAddress includes the port, and DeviceRegistration receives it that way. UseSsl
            // keeps its default of false.
            _viewModel = new RicohViewModel { IpAddress = $"127.0.0.1:{port}", UserName = "admin", Password = "secret" };
        }

        public void Dispose() => _device.Dispose();

        private async Task<string> Run(System.Windows.Input.ICommand command)
        {
            await CommandRunner.Run(command);
            return _viewModel.StatusMessage;
        }

        [Fact]
        public async Task Deploy_AndUninstall_ChangeWhatQueryFinds()
        {
            Assert.Equal("Braravik Cloud is not registered.", await Run(_viewModel.QueryCommand));

            Assert.Equal("Braravik Cloud has been registered successfully.", await Run(_viewModel.DeployCommand));
            var shortcut = Assert.Single(_device.Shortcuts);
            Assert.Equal("Braravik Cloud", (string)shortcut["name"]);
            Assert.Equal("https://login.deployment-portal.example/Ricoh/Start", (string)shortcut["url"]);
            var logo = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets", "BraravikLogo.png"));
            // The shortcut must carry the logo bytes base64-encoded, the same encoding RunOnDevice
            // applies before building the registration.
            Assert.Equal(Convert.ToBase64String(logo), (string)shortcut["iconResource"]);
            // Deploy also posts the browser settings, and this checks the initial page they set.
            Assert.Equal("https://login.printportal.example/Ricoh/Login", (string)_device.Settings["initialPage"]);
            Assert.Equal("Braravik Cloud is already registered.", await Run(_viewModel.QueryCommand));

            Assert.Equal("Braravik Cloud has been removed successfully.", await Run(_viewModel.UninstallCommand));
            Assert.Empty(_device.Shortcuts);
            Assert.Equal("Braravik Cloud is not registered.", await Run(_viewModel.QueryCommand));
        }

        [Fact]
        public async Task Commands_ReportAWrongPassword_AndRefuseABlankField()
        {
            _viewModel.Password = "wrong";
            // The server answers 401 with an empty body, and the expected status is the exception
            // message "Unauthorized".
            Assert.Equal("Unauthorized", await Run(_viewModel.DeployCommand));

            _viewModel.Password = "secret";
            // A user name that is only whitespace fails validation before any request, so no
            // shortcut is created.
            _viewModel.UserName = " ";
            Assert.Equal("Please provide valid IP address, username, and password.", await Run(_viewModel.DeployCommand));
            Assert.Empty(_device.Shortcuts);
        }
    }
}
