/*
 * Base for bindable classes: OnPropertyChanged raises PropertyChanged with the given name and does
 * nothing when no handler is attached.
 */
using System.ComponentModel;

namespace sing_broadcast.ViewModel
{
    /// <summary>
    /// 视图模型基类
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
