/*
 * Credentials the speech clients copy in. Huawei reads appId and token; Sogou reads appId, appKey
 * and token; Tencent reads appId, secretKey and token.
 */
namespace elteNia.model
{
    /// <summary>
    /// 服务器下发的合成/识别密钥
    /// </summary>
    class ServerKeyAndSecret
    {
        public string appId { get; set; }
        public string appKey { get; set; }
        public string secretKey { get; set; }
        public string token { get; set; }
    }
}
