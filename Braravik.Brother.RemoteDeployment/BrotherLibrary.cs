using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Braravik.Brother.RemoteDeployment
{
    /// <summary>
    /// Deploys the Braravik Cloud Capture application to Brother devices by running Brother's
    /// settingcmd.exe, one run for each call.
    /// </summary>
    public class BrotherLibrary
    {
        private const string ApplicationName = "Braravik Cloud Capture";
        private readonly bool _showToolWindow;

        public BrotherLibrary(bool showToolWindow)
        {
            _showToolWindow = showToolWindow;
        }

        /// <summary>
        /// Full path of settingcmd.exe.
        /// </summary>
        public string ToolPath { get; set; }

        public Task InitializeAsync()
        {
            if (string.IsNullOrWhiteSpace(ToolPath) || !File.Exists(ToolPath))
            {
                throw new FileNotFoundException("settingcmd.exe not found. Please download and configure it in Brother Remote Deployment Tool section.");
            }
            return Task.CompletedTask;
        }

        public async Task<bool> CheckECCExist(string ipAddress, string password)
        {
            var output = await RunTool("get", ipAddress, password);
            using var device = JsonDocument.Parse(output);
            return device.RootElement.GetProperty("applications").EnumerateArray()
                         .Any(application => application.GetProperty("name").GetString() == ApplicationName);
        }

        public Task Register(string ipAddress, string password, string url)
        {
            return ApplySettings(ipAddress, password, new { action = "add", name = ApplicationName, url });
        }

        public Task Deregister(string ipAddress, string password)
        {
            return ApplySettings(ipAddress, password, new { action = "remove", name = ApplicationName });
        }

        /// <summary>
        /// Sends every .cer and .crt file at the top level of the folder to the device.
        /// </summary>
        public async Task ManageCert(string ipAddress, string password, string certPath)
        {
            foreach (var file in Directory.EnumerateFiles(certPath, "*.*", SearchOption.TopDirectoryOnly)
                                          .Where(f => f.EndsWith(".cer", StringComparison.OrdinalIgnoreCase)
                                                   || f.EndsWith(".crt", StringComparison.OrdinalIgnoreCase)))
            {
                await RunTool("cert", ipAddress, password, file);
            }
        }

        /// <summary>
        /// The tool reads the change to make from a settings file, which lives only for the run.
        /// </summary>
        private async Task ApplySettings(string ipAddress, string password, object settings)
        {
            var settingsFile = Path.GetTempFileName();
            try
            {
                await File.WriteAllTextAsync(settingsFile, JsonSerializer.Serialize(settings));
                await RunTool("set", ipAddress, password, settingsFile);
            }
            finally
            {
                File.Delete(settingsFile);
            }
        }

        /// <summary>
        /// Runs the tool to its end and returns what it printed; a non-zero exit code becomes an
        /// exception carrying the tool's error text.
        /// </summary>
        private async Task<string> RunTool(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(ToolPath)
            {
                UseShellExecute = false,
                CreateNoWindow = !_showToolWindow,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            using var process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"settingcmd exited with code {process.ExitCode}: {(await error).Trim()}");
            }
            return await output;
        }
    }
}
