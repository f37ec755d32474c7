/*
 * Thin wrappers over RegistryKey for reading and writing string values under a root and subkey
 * path, and for finding or deleting child keys.
 */
using Microsoft.Win32;

namespace elteNia.util
{
    /// <summary>
    /// 读写注册表的帮助类
    /// </summary>
    class RegistryHelper
    {
        /// <param name="root">RegistryKey 对象</param>
        /// <param name="subkey">请求访问的项的名称或路径。</param>
        /// <param name="name">想要验证的名称。</param>
        /// <returns></returns>
        #region 获取注册表的值
        public string GetRegistryData(RegistryKey root, string subkey, string name)
        {
            // Returns an empty string when the subkey does not exist. Returns null when the value
            // is missing, because ToString on the missing value throws into the catch, and also
            // when anything else throws.
            try
            {
                string registData = "";
                RegistryKey aimdir = root.OpenSubKey(subkey, true);
                if (aimdir != null)
                {
                    registData = aimdir.GetValue(name).ToString();

                }

                return registData;
            }
            catch { }
            return null;
        }
        #endregion

        /// <summary>
        /// 给注册表绑定值
        /// </summary>
        /// <param name="root"></param>
        /// <param name="subkey"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        #region 注册表赋值
        public void SetRegistryData(RegistryKey root, string subkey, string name, string value)
        {


            // CreateSubKey opens the path or creates every missing part of it, so the value can be
            // written on first use.
            root.CreateSubKey(subkey).SetValue(name, value);

        }
        #endregion

        /// <summary>
        /// 删除文件名和值
        /// </summary>
        /// <param name="root"></param>
        /// <param name="subkey"></param>
        /// <param name="name"></param>
        #region 删除注册表
        public void DeleteRegist(RegistryKey root, string subkey, string name)
        {
            // name is matched against child key names, not value names. The matching child key is
            // removed with everything under it.
            RegistryKey aimdir = root.OpenSubKey(subkey, true);
            string[] keyNames = aimdir.GetSubKeyNames();
            foreach (string keyName in keyNames)
            {
                if (keyName == name)
                {
                    aimdir.DeleteSubKeyTree(name);
                }
            }

        }
        #endregion

        /// <param name="subkey">请求访问的项的名称或路径。</param>
        /// <param name="name">想要验证的名称。</param>
        /// <returns></returns>
        #region 判断注册表是否存在
        public bool IsRegistryExist(RegistryKey root, string subkey, string name)
        {
            bool _exit = false;
            // Looks for a child key called name under subkey, not for a value. The comparison is
            // exact and case-sensitive.
            string[] keyNames = root.OpenSubKey(subkey, true).GetSubKeyNames();
            foreach (string keyName in keyNames)
            {
                if (keyName == name)
                {
                    _exit = true;
                    return _exit;
                }
            }



            return _exit;
        }
        #endregion
    }
}
