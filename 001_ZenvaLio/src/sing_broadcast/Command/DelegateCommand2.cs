/*
 * Wraps an Action<object> as an ICommand. CanExecute always returns true and CanExecuteChanged is
 * never raised, so bound controls stay enabled.
 */
using System;
using System.Windows.Input;

namespace sing_broadcast.Command
{
    /// <summary>
    /// 带参数的命令
    /// </summary>
    public class DelegateCommand2 : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand2(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
