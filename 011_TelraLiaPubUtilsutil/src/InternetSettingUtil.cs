/*
 * Reads and changes the current user's proxy settings in the Internet Settings registry key,
 * opened through RegUtil.OpenSubKey and disposed by each method on its own. The read methods
 * return null or false when the key cannot be opened. ProxyOverride, the proxy bypass list, is
 * handled as semicolon-separated entries: checks match whole entries, and additions put the new
 * entry first and skip entries already present.
 */
using System;

using Microsoft.Win32;
using System.Windows.Forms;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// 访问IE internet选项中内容的工具，仅仅支持到代理相关的操作
    /// </summary>
    public class InternetSettingUtil
    {
        /// <summary>
        /// 获取自动配置脚本的URL地址
        /// </summary>
        /// <returns></returns>
        public static string GetProxyAutoConfigURL()
        {
            using (RegistryKey rk = RegUtil.OpenSubKey("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", false))
            {
                // Convert.ToString turns a missing value into an empty string, so null comes back
                // only when the key cannot be opened.
                if (rk != null) { return Convert.ToString(rk.GetValue("AutoConfigURL")); }
            }
            return null;
        }

        /// <summary>
        /// 判断代理是否启用
        /// </summary>
        /// <returns></returns>
        public static bool IsProxyEnable()
        {
            using (RegistryKey rk = RegUtil.OpenSubKey("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", false))
            {
                // A missing ProxyEnable converts to 0 and reads as disabled; any nonzero value
                // means enabled.
                if (rk != null) { return Convert.ToInt32(rk.GetValue("ProxyEnable")) != 0; }
            }
            return false;
        }

        /// <summary>
        /// 获取代理服务器地址
        /// </summary>
        /// <returns></returns>
        public static string GetProxyServer()
        {
            using (RegistryKey rk = RegUtil.OpenSubKey("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", false))
            {
                if (rk != null) { return Convert.ToString(rk.GetValue("ProxyServer")); }
            }
            return null;
        }

        /// <summary>
        /// 检查某个地址是否被代理白名单所包括
        /// </summary>
        /// <returns></returns>
        public static bool CheckProxyLocalInWhiteList()
        {
            // <local> is the entry Internet Settings uses to bypass the proxy for local addresses.
            return CheckProxyWhiteList("<local>");
        }

        /// <summary>
        /// 检查某个地址是否被代理白名单所包括
        /// </summary>
        /// <returns></returns>
        public static bool CheckProxyWhiteList(string checkInfo)
        {
            using (RegistryKey rk = RegUtil.OpenSubKey("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", false))
            {
                if (rk != null)
                {
                    string ovrList = Convert.ToString(rk.GetValue("ProxyOverride"));
                    // Wrapping both list and entry in ';' matches whole entries only:
                    // ";10.*;<local>;" contains ";<local>;", but checking "local" finds nothing.
                    if (ovrList != null) { return (";" + ovrList + ";").Contains(";" + checkInfo + ";"); }
                }
            }
            return false;
        }

        /// <summary>
        /// 添加特定地址到代理白名单 详细说明请查看 http://support.microsoft.com/kb/819961/zh-cn        
        /// </summary>
        /// <returns></returns>
        public static bool AddLocalToProxyWhiteList()
        {
            return AddToProxyWhiteList("<local>");
        }

        /// <summary>
        /// 添加特定地址到代理白名单 详细说明请查看 http://support.microsoft.com/kb/819961/zh-cn        
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static bool AddToProxyWhiteList(string addr)
        {
            if (addr == null || string.IsNullOrEmpty(addr)) { return false; }
            // Opened writable for the update below.
            using (RegistryKey rk = RegUtil.OpenSubKey("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true))
            {
                if (rk != null)
                {
                    string ovrList = Convert.ToString(rk.GetValue("ProxyOverride"));
                    // An entry already present returns false without writing.
                    if ((";" + ovrList + ";").Contains(";" + addr + ";")) { return false; }

                    if (ovrList == null) { ovrList = addr; }
                    else { ovrList = addr + ";" + ovrList; }
                    // The new entry goes first: adding <local> to "10.*;192.168.*" stores
                    // "<local>;10.*;192.168.*".
                    rk.SetValue("ProxyOverride", ovrList);
                    // Flush pushes the change to the registry before true is returned.
                    rk.Flush();
                    return true;
                }
            }
            return false;
        }
    }
}
