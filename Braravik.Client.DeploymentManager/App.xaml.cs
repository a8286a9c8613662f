using Braravik.Client.DeploymentManager.Views;
using System.Windows;

namespace Braravik.Client.DeploymentManager
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The first window shown becomes Application.MainWindow, which MainViewModel needs to
            // be a MainWindow before it navigates.
            new MainWindow().Show();
        }
    }
}
