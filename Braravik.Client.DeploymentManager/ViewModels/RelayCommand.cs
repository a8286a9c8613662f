using System;
using System.Windows.Input;

namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// Command made from a delegate. The parameter form serves commands that receive a row, such
    /// as RemoveDeviceCommand.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action execute) : this(_ => execute())
        {
        }

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        // No caller gives a condition, so a command can always run and its state never changes;
        // the views enable buttons through properties such as CanDeploy instead.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
