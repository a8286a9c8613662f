/*
 * Page code-behind that only loads its XAML and adds no logic.
 */
using System.Windows.Controls;

namespace Braravik.Client.DeploymentManager.Views
{
    public partial class Brothers_Dep : Page
    {
        public Brothers_Dep()
        {
            InitializeComponent();
        }
    }
}
