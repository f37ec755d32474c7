namespace elteNia.model
{
    /// <summary>
    /// 会员信息
    /// </summary>
    public class Vip
    {
        public string subVersion { get; set; }
    }
}
