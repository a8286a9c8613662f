using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Braravik.Client.DeploymentManager.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the page in a window of its own and hides this one until that window closes.
        /// A page can only be hosted by a frame, so the window is a NavigationWindow.
        /// </summary>
        public void NavigateToPage(Page page)
        {
            var pageWindow = new NavigationWindow
            {
                Title = page.Title,
                Content = page,
                ShowsNavigationUI = false,
                Width = 900,
                Height = 700
            };
            pageWindow.Closed += (sender, e) => Show();
            Hide();
            pageWindow.Show();
        }
    }
}
