/*
 * Builds the song list once, at construction, from App.GetAllWebBG: each remote entry becomes a
 * MusicInfoModel marked not local, with its len turned into a display time by
 * MP3TimeReader.GetLenString.
 */
using System.Collections.ObjectModel;
using elteNia;
using elteNia.util;
using sing_broadcast.Model;

namespace sing_broadcast.ViewModel
{
    /// <summary>
    /// 网络歌曲列表（App.GetAllWebBG）
    /// </summary>
    public class AddOnlineMusicWindowVM : ViewModelBase
    {
        public ObservableCollection<MusicInfoModel> MusicInfoModels { get; set; }

        public AddOnlineMusicWindowVM()
        {
            // The collection is created before the fetch, so bindings get an empty list, not null,
            // when GetAllWebBG returns null.
            MusicInfoModels = new ObservableCollection<MusicInfoModel>();
            var list = App.GetAllWebBG();
            if (list == null)
            {
                return;
            }
            foreach (var item in list)
            {
                MusicInfoModels.Add(new MusicInfoModel { IsLocalMusic = false, Id = item.id, Name = item.name, Url = item.url, Time = MP3TimeReader.GetLenString(item.len) });
            }
        }
    }
}
