/*
 * Maps the WeChat Pay order JSON, keeping only its code_url field.
 */
namespace ZenvaLio.model.pay
{
    /// <summary>
    /// 微信支付订单
    /// </summary>
    public class VXPayModel
    {
        public string code_url { get; set; }
    }
}
