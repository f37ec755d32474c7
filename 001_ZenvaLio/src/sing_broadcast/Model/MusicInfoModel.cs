/*
 * Holds one song's details for data binding. Setting IsChecked raises PropertyChanged through
 * ViewModelBase and then CheckChanged with the new value, on every set even when the value is
 * unchanged.
 */
using System;

namespace sing_broadcast.Model
{
    /// <summary>
    /// 歌曲信息
    /// </summary>
    public class MusicInfoModel : sing_broadcast.ViewModel.ViewModelBase
    {
        private bool _isChecked;

        public event Action<bool> CheckChanged;

        public bool IsLocalMusic { get; set; }
        public string FilePath { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// 时长 hh:mm:ss
        /// </summary>
        public string Time { get; set; }
        public TimeSpan Ts { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
                // The event fires after the binding notice, and the null-conditional call means no
                // subscriber is required.
                CheckChanged?.Invoke(value);
            }
        }
    }
}
