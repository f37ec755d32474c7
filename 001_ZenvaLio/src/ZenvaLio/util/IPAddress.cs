/*
 * Returns the first IPv4 address listed for the local host name, or null when none is found or the
 * DNS lookup throws.
 */
using System.Net;
using System.Net.Sockets;

namespace ZenvaLio.util
{
    /// <summary>
    /// Ip操作类
    /// </summary>
    public class IPAddress
    {

        /// <summary>
        /// 得到IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIPAddress()
        {
            try
            {
                // The fully qualified System.Net.IPAddress is needed because this class's own name
                // hides it inside the namespace.
                foreach (System.Net.IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
