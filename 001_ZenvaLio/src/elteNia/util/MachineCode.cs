/*
 * Builds a per-machine identifier from hardware data read through WMI. CPU, BIOS and disk property
 * strings are concatenated, hashed with MD5 and written as dashed uppercase hex after a "PC."
 * prefix. Every lookup goes through identifier, which turns a WMI failure into an empty string, so
 * missing data shortens the hash input instead of stopping it. A separate static method reads a
 * network adapter's MAC address.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace elteNia.util
{
    /// <summary>
    /// 机器码生成类
    /// </summary>
    public class MachineCode
    {
        /// <summary>
        /// 机器码对象
        /// </summary>
        static MachineCode machineCode;

        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <returns></returns>
        public static string GetMachineCodeString()
        {
            try
            {
                string baseCode = String.Empty;
                // machineCode is created on the first call and reused afterwards.
                if (machineCode == null)
                {
                    machineCode = new MachineCode();
                }
                // The result looks like "PC." followed by 32 hex digits in eight groups of four.
                // It depends only on the hardware strings, so it repeats across runs on unchanged
                // hardware.
                return ("PC." + machineCode.GetHash(machineCode.GetCpuInfo() + machineCode.getBiosSN() + machineCode.GetHDid() + machineCode.videoId())).Replace(" ", "");
            }
            catch (Exception)
            {
                // Any exception gives this fixed string, so every machine that fails here gets the
                // same code.
                return "MachineCode110";
            }
        }

        /// <summary>
        /// 获取CPU硬件信息
        /// </summary>
        /// <returns></returns>
        public string GetCpuInfo()
        {

            // Falls back step by step: UniqueId, then ProcessorId, then Name (or Manufacturer when
            // Name is empty) with MaxClockSpeed appended. MaxClockSpeed is only added on that last
            // path.
            string cpuInfo = identifier("Win32_Processor", "UniqueId");
            if (cpuInfo == "")
            {
                cpuInfo = identifier("Win32_Processor", "ProcessorId");
                if (cpuInfo == "")
                {
                    cpuInfo = identifier("Win32_Processor", "Name");
                    if (cpuInfo == "")
                    {
                        cpuInfo = identifier("Win32_Processor", "Manufacturer");
                    }
                    cpuInfo += identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return cpuInfo;
        }


        /// <summary>
        /// 硬盘序列号
        /// </summary>
        /// <returns></returns>
        public string GetHDid()
        {
            // Each property is looked up separately, so with several disks the values may come
            // from different drives.
            string HDid = identifier("Win32_DiskDrive", "Model");
            HDid += identifier("Win32_DiskDrive", "Manufacturer");
            HDid += identifier("Win32_DiskDrive", "Signature");
            HDid += identifier("Win32_DiskDrive", "TotalHeads");
            return HDid;
        }
        /// <summary>
        /// BIOS机器码
        /// </summary>
        /// <returns></returns>
        public string getBiosSN()
        {
            string SN = identifier("Win32_BIOS", "Manufacturer");
            SN += identifier("Win32_BIOS", "SMBIOSBIOSVersion");
            SN += identifier("Win32_BIOS", "IdentificationCode");
            SN += identifier("Win32_BIOS", "SerialNumber");
            SN += identifier("Win32_BIOS", "ReleaseDate");
            SN += identifier("Win32_BIOS", "Version");
            return SN;
        }
        /// <summary>
        /// 获取mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMoAddress()
        {
            // Every IP-enabled adapter overwrites mac, so the last one enumerated wins. With none,
            // an empty string is returned.
            string mac = "";
            try
            {
                using (var mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    //获取网卡硬件地址  
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        if ((bool)mo["IPEnabled"])
                        {
                            mac = mo["MacAddress"].ToString();
                        }
                        mo.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return mac.ToString();
        }
        /// <summary>
        /// 显卡
        /// </summary>
        public string videoId()
        {
            string PID = identifier("Win32_VideoController", "DriverVersion");
            PID += identifier("Win32_VideoController", "Name");
            return null;
        }

        /// <summary>
        /// 机器码方式
        /// </summary>
        /// <param name="wmiClass"></param>
        /// <param name="wmiProperty"></param>
        /// <returns></returns>
        string identifier(string wmiClass, string wmiProperty)
        {
            // A null property value throws on ToString and moves the loop to the next instance.
            // The loop stops at the first value read, even an empty one, and any WMI error returns
            // an empty string.
            try
            {
                String result = "";
                ManagementClass query = new ManagementClass(wmiClass);
                foreach (ManagementObject info in query.GetInstances())
                {
                    if (result == "")
                    {
                        try
                        {
                            result = info[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// 生成MD5码
        /// </summary>
        private string GetHash(string s)
        {
            MD5CryptoServiceProvider sec = new MD5CryptoServiceProvider();

            // ASCIIEncoding turns each non-ASCII character into '?', so hardware strings differing
            // only in such characters hash alike.
            ASCIIEncoding enc = new ASCIIEncoding();
            byte[] bt = enc.GetBytes(s);
            return GetHexString(sec.ComputeHash(bt));
        }
        /// <summary>
        /// 生成字符串
        /// </summary>
        private static string GetHexString(byte[] bt)
        {
            // Writes each byte as two uppercase hex digits, high nibble first, and a dash after
            // every second byte except the last. Example: 0xAB gives n2 = 10 -> 'A' and n1 = 11 ->
            // 'B'. The 16 MD5 bytes give 32 digits and 7 dashes.
            string s = string.Empty;
            for (int i = 0; i < bt.Length; i++)
            {
                byte b = bt[i];
                int n, n1, n2;
                n = (int)b;
                n1 = n & 15;
                n2 = (n >> 4) & 15;
                if (n2 > 9)
                    s += ((char)(n2 - 10 + (int)'A')).ToString();
                else
                    s += n2.ToString();
                if (n1 > 9)
                    s += ((char)(n1 - 10 + (int)'A')).ToString();
                else
                    s += n1.ToString();
                if ((i + 1) != bt.Length && (i + 1) % 2 == 0)
                    s += "-";
            }
            return s;
        }
    }
}
