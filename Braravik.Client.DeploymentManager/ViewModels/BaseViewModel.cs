using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// Base for the view models and the batch rows, raising PropertyChanged for bound properties.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged; the ToolPath setter relies
        /// on that to push only real changes to the library.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
