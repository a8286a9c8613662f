using Braravik.Client.DeploymentManager.Views;
using System.Windows;
using System.Windows.Input;


namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// View model for the start page, which lets the user pick a device brand and opens that
    /// brand's deployment page in a window of its own while the main window is hidden.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel()
        {
            SelectBrothersCommand = new RelayCommand(NavigateToBrothers);
            SelectRicohCommand = new RelayCommand(NavigateToRicoh);
        }

        public ICommand SelectBrothersCommand { get; }
        public ICommand SelectRicohCommand { get; }

        private void NavigateToBrothers()
        {
            // Navigation happens only when the application's main window is a MainWindow.
            // Otherwise the command does nothing.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is MainWindow mywindow)
                {
                    mywindow.NavigateToPage(new Brothers_Dep());
                }
            });
        }

        private void NavigateToRicoh()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is MainWindow mywindow)
                {
                    mywindow.NavigateToPage(new Ricoh_Dep());
                }
            });
        }
    }
}
