namespace ZenvaLio.model.pay
{
    /// <summary>
    /// 预支付返回（/pcSoftPay/prePay）
    /// </summary>
    public class PCSoftPayModel
    {
        /// <summary>
        /// 微信支付订单json
        /// </summary>
        public string vxPay { get; set; }
        /// <summary>
        /// 支付宝二维码内容
        /// </summary>
        public string aliPay { get; set; }
        public string registerCode { get; set; }
        /// <summary>
        /// 金额（分）
        /// </summary>
        public int amount { get; set; }
    }
}
