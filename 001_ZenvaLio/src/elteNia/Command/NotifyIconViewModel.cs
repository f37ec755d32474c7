using System.Windows;
using System.Windows.Input;
using elteNia;

namespace elteNia.Command
{
    /// <summary>
    /// Provides bindable properties and commands for the NotifyIcon.
    /// </summary>
    public class NotifyIconViewModel
    {
        /// <summary>
        /// Shows a window, if none is already open.
        /// </summary>
        public ICommand ShowWindowCommand
        {
            // Each read builds a new command. Enablement is read from App.IsVisible when queried,
            // so showing is offered only while the window is hidden.
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => !App.IsVisible,
                    CommandAction = () => {
						App.show();
					}
                };
            }
        }

        /// <summary>
        /// Hides the main window. This command is only enabled if a window is open.
        /// </summary>
        public ICommand HideWindowCommand
        {
            // This is the reverse of the show command: it is enabled only while App.IsVisible is
            // true.
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>  App.hide(),
                    CanExecuteFunc = () => App.IsVisible
                };
            }
        }

        /// <summary>
        /// 关闭应用程序命令
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => Application.Current.Shutdown()
                };
            }
        }

    }
}
