using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Braravik.Client.DeploymentManager.Tests
{
    /// <summary>
    /// The view models' commands run async void methods, which report their end to the
    /// synchronization context that was current when they started; this one turns that report
    /// into a task a test can await.
    /// </summary>
    internal sealed class CommandRunner : SynchronizationContext
    {
        private readonly TaskCompletionSource _done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        public override void OperationCompleted() => _done.TrySetResult();

        public static Task Run(ICommand command, object parameter = null)
        {
            var runner = new CommandRunner();
            var previous = Current;
            SetSynchronizationContext(runner);
            try
            {
                command.Execute(parameter);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
            return runner._done.Task.WaitAsync(System.TimeSpan.FromSeconds(60));
        }
    }
}
