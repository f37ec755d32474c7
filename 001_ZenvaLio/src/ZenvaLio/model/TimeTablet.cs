/*
 * Stores a list of schedule entries, each with a start and end time, together with the index of
 * the selected entry; the observable list lets bound UI refresh when entries are added or removed.
 */
using System;
using System.Collections.ObjectModel;

namespace ZenvaLio.model
{
    /// <summary>
    /// 作息时间表列表及当前选中项
    /// </summary>
    public class TimeTablet
    {
        public int index { get; set; }
        public ObservableCollection<TimeTabletDetail> li { get; set; }
    }

    /// <summary>
    /// 作息时间表
    /// </summary>
    public class TimeTabletDetail
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public DateTime start { get; set; }
        public DateTime end { get; set; }
    }
}
