/*
 * Pairs a group title with whether it is ticked in a selection list.
 */
namespace ZenvaLio.model
{
    /// <summary>
    /// 分组选择项
    /// </summary>
    public class GroupCheck
    {
        public string Title { get; set; }
        public bool IsCheck { get; set; }
    }
}
