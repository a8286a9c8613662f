/*
 * Page code-behind that only loads its XAML and adds no logic.
 */
using System.Windows.Controls;

namespace Braravik.Client.DeploymentManager.Views
{
    public partial class Ricoh_Dep : Page
    {
        public Ricoh_Dep()
        {
            InitializeComponent();
        }
    }
}
