/*
 * Builds a signed WebSocket URL for the xfyun text-to-speech service. getAuthUrl signs a host,
 * date and request line with HMAC-SHA256 through EncryptUtil.CreateToken and wraps the signature
 * in an authorization string. It then Base64-encodes that string and appends it, with the date and
 * host, as escaped query parameters; any exception yields null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZenvaLio.util
{
    public class IFlyAuth
    {

        public static string getAuthUrl(string hostUrl, string apiSecret, string apiKey, string host)
        {
            try
            {
                DateTime t = DateTime.Now;
                t = t.ToUniversalTime();
                // The "r" format gives an RFC 1123 GMT date; the same string is both signed and
                // sent in the query, so the two must match exactly.
                string date = t.ToString("r");

                StringBuilder builder = new StringBuilder(200);
                // Lines are joined with \n and the request line is fixed to GET /v2/tts, so the
                // signature only covers that path.
                builder.Append("host: ").Append("tts-api.xfyun.cn").Append("\n").
                Append("date: ").Append(date).Append("\n").
                Append("GET ").Append("/v2/tts").Append(" HTTP/1.1");
                string sha = EncryptUtil.CreateToken(builder.ToString(), apiSecret);
                string authorization = "hmac username=\"" + apiKey + "\", algorithm=\"hmac-sha256\", headers=\"host date request-line\", signature=\"" + sha + "\"";
                string authStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(authorization));
                return hostUrl + "?authorization=" + Uri.EscapeDataString(authStr) + "&date=" + Uri.EscapeDataString(date) + "&host=" + Uri.EscapeDataString(host);
            }
            catch (Exception e)
            {
            }

            return null;
        }

    }
   
}
