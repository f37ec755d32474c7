/*
 * Adapts a parameterless action to the WPF ICommand interface; the command parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace elteNia.Command
{
    /// <summary>
    /// 简单命令，执行CommandAction，可否执行由CanExecuteFunc决定
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // CommandAction must be set before the command runs; a null action throws
            // NullReferenceException.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // Without a CanExecuteFunc the command is always enabled.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are handed to CommandManager.RequerySuggested, so WPF re-checks CanExecute
            // on its own input events rather than on an explicit raise from this class.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
