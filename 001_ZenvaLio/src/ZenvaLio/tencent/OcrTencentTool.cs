/*
 * Runs table recognition on an image with Tencent Cloud OCR. The single static method posts the
 * registration code to the app's own server to ask for a key set of type
 * RecognizeTableAccurateOCR. It decrypts that reply into a Tencent credential, sends the image
 * bytes as Base64 to the ocr.tencentcloudapi.com endpoint in ap-beijing, and returns the raw
 * response for the caller to parse.
 */
using System;
using System.Collections.Generic;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Ocr.V20181119;
using TencentCloud.Ocr.V20181119.Models;
using elteNia.api;
using elteNia.Properties;
using elteNia.util;

namespace ZenvaLio.tencent
{
    class OcrTencentTool
    {

        


        public static RecognizeTableAccurateOCRResponse ocr(byte[] buff)
        {

            elteNia.model.ServerKeyAndSecret serverKeyAndSecret1 = null;
            String url = "/getKeyAndSecretPublic";
            Dictionary<string, String> ss = new Dictionary<string, string>();
            ss.Add("registerCode", Settings.Default.RegisterCode);
            ss.Add("seconds", "1");
            ss.Add("type", "RecognizeTableAccurateOCR");
            // The server reply is expected to be JSON; if it does not deserialize, the empty catch
            // leaves serverKeyAndSecret1 null.
            String aa = ApiUtil.post(url, ss, false);
            try
            {
                serverKeyAndSecret1 = Newtonsoft.Json.JsonConvert.DeserializeObject<elteNia.model.ServerKeyAndSecret>(aa);

            }
            catch { }
            Credential cred = new Credential { SecretId = "YOUR_SECRET_ID", SecretKey = "YOUR_SECRET_KEY" };
            // The id and key are AES-decrypted and the server-issued token attached only when a
            // reply was parsed; otherwise the literal credential above is sent unchanged.
            if (serverKeyAndSecret1 != null)
            {
                cred = new Credential { SecretId = AESUtil.AesDecrypt(serverKeyAndSecret1.appId, AESUtil.AESPW), SecretKey = AESUtil.AesDecrypt(serverKeyAndSecret1.secretKey, AESUtil.AESPW), Token = serverKeyAndSecret1.token };
            }
            // 实例化一个client选项，可选的，没有特殊需求可以跳过
            ClientProfile clientProfile = new ClientProfile();
            HttpProfile httpProfile = new HttpProfile();

            httpProfile.Endpoint = ("ocr.tencentcloudapi.com");
            clientProfile.HttpProfile = httpProfile;
            // 实例化要请求产品的client对象,clientProfile是可选的
            OcrClient client = new OcrClient(cred, "ap-beijing", clientProfile);
            RecognizeTableAccurateOCRRequest req = new RecognizeTableAccurateOCRRequest();

            req.ImageBase64 = System.Convert.ToBase64String(buff);
            // The call is synchronous, so it blocks the calling thread until the service answers;
            // nothing here catches SDK errors, so they reach the caller.
            var resp = client.RecognizeTableAccurateOCRSync(req);
            return resp;
        }


    }
}
