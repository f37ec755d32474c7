/*
 * Talks to the registration and verification services and downloads files over HTTP. Register and
 * Verification first try an API call through ApiUtil.get. When that returns null or empty, they
 * fall back to a plain GET against a fixed license page. Each request carries the RegisterCode
 * from the application settings and the machine code from getRegisterMachineCode. That machine
 * code is a hardware key's device id if there is one, else a code kept in the current user's
 * registry, else one computed from MachineCode and then stored. The remaining methods are general
 * HTTP helpers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using System.Web;
using System.Windows;
using elteNia.api;
using elteNia.util;

namespace elteNia.util
{
    class OperateHttpWeb
    {
        private const string appKey = "YOUR_APP_KEY";
        private const string appSecret = "YOUR_APP_SECRET";

        private const string host = "http://api-gateway.example";

        /// <summary>
        /// 注册接口
        /// </summary>
        /// <param name="shopName">商户名</param>
        /// <returns></returns>
        public static string Register(string shopName = "")
        {
            // Register2 runs only when the API call gives null or an empty string. Register2
            // itself turns any error into an empty string.
            string rs = Register1(shopName);
            if (String.IsNullOrEmpty(rs))
            {
                rs = Register2();
            }
            return rs;
        }
        /// <summary>
        /// 验证接口
        /// </summary>
        /// <returns>注册码错误信息。null正确</returns>
        public static string Verification()
        {
            string rs = Verification1();
            if (String.IsNullOrEmpty(rs))
            {
                rs = Verification2();
            }
            return rs;
        }

        /// <summary>
        /// 用户验证
        /// </summary>
        /// <returns></returns>
        private static String Verification1()
        {
            // Sends the machine code, stored register code, MAC address, local IP and application
            // title to the Verification path.
            String machineCodeIn = getRegisterMachineCode();
            String registerCode = elteNia.Properties.Settings.Default.RegisterCode;

            string path = "/Verification";
            Dictionary<string, string> paramers = new Dictionary<string, string>();
            paramers.Add("MachineCode", machineCodeIn);
            paramers.Add("RegisterCode", registerCode);
            paramers.Add("mac",MachineCode.GetMoAddress());
            paramers.Add("ip", ZenvaLio.util.IPAddress.GetLocalIPAddress());
            paramers.Add("version", App.GetTitle());

            bool isBackup = false;
            // The flag passed to ApiUtil.get is true whenever ApplicationServerUrl holds
            // non-whitespace text.
            if (!String.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl))
            {
                isBackup = true;
            }
            String sr = ApiUtil.get(path, paramers, isBackup);
            return sr;

        }
        /// <summary>
        /// 用户注册
        /// </summary>
        /// <returns></returns>
        private static String Register1(string shopName = "")
        {
            // Uses the same parameters as Verification1, except that the shop name replaces the
            // application title.
            String machineCodeIn = getRegisterMachineCode();
            String registerCode = elteNia.Properties.Settings.Default.RegisterCode;

            string path = "/Register";
            Dictionary<string, string> paramers = new Dictionary<string, string>();
            paramers.Add("MachineCode", machineCodeIn);
            paramers.Add("RegisterCode", registerCode);
            paramers.Add("name", shopName);
            paramers.Add("mac", MachineCode.GetMoAddress());
            paramers.Add("ip", ZenvaLio.util.IPAddress.GetLocalIPAddress());


            bool isBackup = false;
            if (!String.IsNullOrWhiteSpace(App.GetAppConfig().ApplicationServerUrl))
            {
                isBackup = true;
            }
            String sr = ApiUtil.get(path, paramers, isBackup);
            return sr;
        }

        public static String getRegisterMachineCode()
        {
            RegistryHelper rh = new RegistryHelper();
            // A non-blank device id is returned directly and is not written to the registry.
            String sk = SoftKey.YTSoftKeyUtil.GetDeviceId();
            if (!String.IsNullOrWhiteSpace(sk))
            {
                return sk;
            }

            // GetRegistryData gives an empty string when the subkey is missing and null when the
            // value cannot be read; both count as absent here.
            String machineCodeIn = rh.GetRegistryData(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TagReceiver\Params\SerialPort", "ZenvaLioMachineCode");
            if (String.IsNullOrWhiteSpace(machineCodeIn))
            {

                // The generated code, "ZenvaLio-PC." plus the hash, is stored so later calls
                // return it unchanged even if the hardware data read by MachineCode changes.
                machineCodeIn = "ZenvaLio" + "-" + MachineCode.GetMachineCodeString();
                rh.SetRegistryData(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TagReceiver\Params\SerialPort", "ZenvaLioMachineCode", machineCodeIn);
            }
            return machineCodeIn;
        }

        private static String Verification2()
        {
            try
            {
                String machineCodeIn = getRegisterMachineCode();
                String registerCode = elteNia.Properties.Settings.Default.RegisterCode;
                // The time parameter carries the current local time, formatted by the current
                // culture.
                string stringResult = GetUrltoHtml("https://www.license-service.example/Verification.aspx?RegisterCode=" + registerCode + "&MachineCode=" + machineCodeIn + "&time=" + DateTime.Now.ToString(), "utf-8");
                return stringResult;
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }

        private static String Register2()
        {
            try
            {
                String machineCodeIn = getRegisterMachineCode();
                String registerCode = elteNia.Properties.Settings.Default.RegisterCode;
                string stringResult = GetUrltoHtml("https://www.license-service.example/Register.aspx?RegisterCode=" + registerCode + "&MachineCode=" + machineCodeIn + "&time=" + DateTime.Now.ToString(), "utf-8");
                return stringResult;
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// Decodes the whole response body with the encoding named by type, for example "utf-8".
        /// Any failure, including an unknown encoding name or a network error, returns an empty
        /// string.
        /// </summary>
        public static string GetUrltoHtml(string Url, string type)
        {
            try
            {
                System.Net.WebRequest wReq = System.Net.WebRequest.Create(Url);
                System.Net.WebResponse wResp = wReq.GetResponse();
                using (StreamReader sr = new StreamReader(wResp.GetResponseStream(), System.Text.Encoding.GetEncoding(type)))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception)
            {

            }
            return "";
        }

        /// <summary>
        /// Posts strPostdata as form data encoded with Encoding.Default and reads the reply with
        /// the encoding named by strEncoding. Errors are not caught here and reach the caller.
        /// </summary>
        public static string OpenReadWithHttps(string URL, string strPostdata, string strEncoding)
        {
            Encoding endoding = Encoding.Default;
            HttpWebRequest request = HttpWebRequest.Create(URL) as HttpWebRequest;
            request.Method = "post";
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.ContentType = "application/x-www-form-urlencoded";

            byte[] buffer = endoding.GetBytes(strPostdata);
            request.ContentLength = buffer.Length;
            request.GetRequestStream().Write(buffer, 0, buffer.Length);
            using (StreamReader reader =
            new StreamReader((request.GetResponse() as HttpWebResponse).GetResponseStream(), Encoding.GetEncoding(strEncoding)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Downloads into a temp folder beside path, then moves the finished file into place, so
        /// path only appears once the whole body has been read. Any error returns false, including
        /// File.Move finding that path already exists.
        /// </summary>
        public static bool HttpDownload(string url, string path)
        {
            string tempPath = Path.GetDirectoryName(path) + @"\temp";
            Directory.CreateDirectory(tempPath);  //创建临时文件目录
            string tempFile = tempPath + @"\" + Path.GetFileName(path) + ".temp"; //临时文件
            // A leftover file from an earlier attempt is removed first, because the stream below
            // opens in Append mode and would otherwise add to it.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);    //存在则删除
            }
            FileStream fs = null;
            HttpWebResponse response = null;
            try
            {
                fs = new FileStream(tempFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                response = request.GetResponse() as HttpWebResponse;
                Stream ns = response.GetResponseStream();
                byte[] nbytes = new byte[1024];
                // Copies in 1 KB blocks until Read returns 0 at the end of the body.
                int nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                while (nReadSize > 0)
                {
                    fs.Write(nbytes, 0, nReadSize);
                    nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                }
                // The temp file is closed before the move, so this stream no longer holds it open.
                fs.Close();
                ns.Close();
                File.Move(tempFile, path);
                return true;
            }
            catch (Exception)
            { 
                return false;
            }
            finally
            {
                //出错时也关闭文件和响应，免得临时文件被占用
                if (fs != null)
                    fs.Close();
                if (response != null)
                    response.Close();
            }
        }
    }
}
