/*
 * Plain settings record for one voice, with speed and pitch starting at 50 and no change
 * notification.
 */
namespace sing_broadcast.Model
{
    /// <summary>
    /// 发音人设置
    /// </summary>
    public class PronounceSettingModel
    {
        public string Id { get; set; }
        public string PronouncePeroson { get; set; }
        public int speed { get; set; } = 50;
        public int pitch { get; set; } = 50;
        public int index { get; set; }
        public bool IsUseable { get; set; }
    }
}
