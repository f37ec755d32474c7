/*
 * Holds one store group, with its title and creation time as text.
 */
namespace ZenvaLio.model
{
    /// <summary>
    /// 门店分组（group.json）
    /// </summary>
    public class Group
    {
        public string Title { get; set; }
        public string CreateTime { get; set; }
    }
}
