// 替代 TencentCloudSDK.Ocr（腾讯云文字识别 2018-11-19，本地源不提供）：只含表格识别 RecognizeTableAccurateOCR 及调用方读取的字段。
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Ocr.V20181119.Models;

namespace TencentCloud.Ocr.V20181119
{
    public class OcrClient : AbstractClient
    {
        public OcrClient(Credential credential, string region, ClientProfile profile)
            : base("ocr.tencentcloudapi.com", "2018-11-19", credential, region, profile)
        {
        }

        public RecognizeTableAccurateOCRResponse RecognizeTableAccurateOCRSync(RecognizeTableAccurateOCRRequest req)
        {
            return InternalRequestSync<RecognizeTableAccurateOCRResponse>(req, "RecognizeTableAccurateOCR");
        }
    }
}

namespace TencentCloud.Ocr.V20181119.Models
{
    /// <summary>
    /// Only ImageBase64 is sent; the SDK request also accepts ImageUrl.
    /// </summary>
    public class RecognizeTableAccurateOCRRequest
    {
        public string ImageBase64 { get; set; }
    }

    public class RecognizeTableAccurateOCRResponse
    {
        public TableInfo[] TableDetections { get; set; }
    }

    public class TableInfo
    {
        public TableCellInfo[] Cells { get; set; }
    }

    public class TableCellInfo
    {
        public long? ColTl { get; set; }
        public long? RowTl { get; set; }
        public string Text { get; set; }
    }
}
