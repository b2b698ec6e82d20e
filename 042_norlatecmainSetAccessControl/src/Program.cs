/*
 * Backs up the machine PATH, points a machine variable at the program's directory and puts that
 * variable at the front of PATH, then widens access to the Windows Temp directory. The old PATH is
 * saved twice before anything changes: to a GBK-encoded text file beside the executable and to the
 * machine variable PATH_BAK. PATH is rewritten only when it lacks the app directory and
 * %IKEY_PATH% and is under 1024 characters. AddDirectorySecurity then adds inheritable
 * full-control rules on Temp for three accounts.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace norlatec.main.SetAccessControl
{
    public class Program
    {
        /// <summary>
        /// Main ignores args, and its writes to HKLM and machine variables need administrative
        /// rights.
        /// </summary>
        private static void Main(string[] args)
        {
            // BaseDirectory ends with a separator, which the containment check below drops, so
            // "C:\app\" is searched as "C:\app".
            string app_path = AppDomain.CurrentDomain.BaseDirectory;

            //本机路径
            // Mono keeps no machine variables and returns null; the run then goes on with an empty PATH.
            string old_path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) ?? string.Empty;
            //备份原始变量
            File.WriteAllText(app_path + "environment_path_bak.txt", old_path, Encoding.GetEncoding("GBK"));
            // PATH_BAK is set before PATH changes, so a PATH that refers to %PATH_BAK% still
            // expands to the old value.
            Environment.SetEnvironmentVariable("PATH_BAK", old_path, EnvironmentVariableTarget.Machine);
            //修改系统变量
            Environment.SetEnvironmentVariable("IKEY_PATH", app_path, EnvironmentVariableTarget.Machine);
            //如果PATH长度在1010到1024之间，调整为%PATH_BAK%
            if (old_path.Length > 1010 && old_path.Length < 1024)
            {
                // With a PATH of 1011 to 1023 characters, PATH becomes
                // "%IKEY_PATH%;%PATH_BAK%" instead of holding a second literal copy of the old
                // value.
                old_path = "%PATH_BAK%";
            }
            //如果运行路径没有被包含在操作系统变量里
            if (old_path.IndexOf(app_path.Substring(0, app_path.Length - 1)) < 0
            && old_path.IndexOf("%IKEY_PATH%") < 0
            && old_path.Length < 1024)
            {
                // Example: "C:\a;C:\b" becomes "%IKEY_PATH%;C:\a;C:\b", so the app directory is
                // searched first.
                old_path = "%IKEY_PATH%;" + old_path;
                using (RegistryKey envKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment"))
                {
                    // ExpandString lets %IKEY_PATH% and %PATH_BAK% resolve to their values when
                    // PATH is expanded.
                    envKey.SetValue("PATH", old_path, RegistryValueKind.ExpandString);
                }
            }

            WindowsIdentity _identity = WindowsIdentity.GetCurrent();

            //临时目录位置，获取系统变量
            string parentDirectoryFullName = Environment.GetEnvironmentVariable("windir");
            //为下面这条语句可以避免以后运行程序时记得设置系统变量
            if (string.IsNullOrEmpty(parentDirectoryFullName))
            {
                // Used only when windir is unset or empty.
                parentDirectoryFullName = "c:\\windows";
            }
            //临时目录位置
            string tempDirectoryFullName = parentDirectoryFullName + "\\Temp";

            //如果临时目录存在
            if (Directory.Exists(tempDirectoryFullName))
            {
                //获取windows文件操作权限
                AddDirectorySecurity(tempDirectoryFullName, _identity.Name, "F");
                // Each call reads and rewrites the ACL on its own, so the three rules are added
                // one after another.
                AddDirectorySecurity(tempDirectoryFullName, "SYSTEM", "F");
                AddDirectorySecurity(tempDirectoryFullName, "network service", "F");
            }
            return;
        }

        /// <summary>  
        /// 增加一个目录安全规则，不会覆盖原有规则  
        /// </summary>  
        /// <param name="FileName">目录名称</param>  
        /// <param name="Account">要获得权限的帐号</param>  
        /// <param name="UserRights">要获得的权限</param>  
        public static void AddDirectorySecurity(string FileName, string Account, string UserRights)
        {
            #region 授权规则
            // Starts with no rights, and each letter ORs in one right, so "RW" gives Read|Write.
            // IndexOf is case-sensitive, so "f" adds nothing.
            FileSystemRights Rights = new FileSystemRights();
            //遍历权限集合
            if (UserRights.IndexOf("R") >= 0) Rights |= FileSystemRights.Read;
            if (UserRights.IndexOf("C") >= 0) Rights |= FileSystemRights.ChangePermissions;
            if (UserRights.IndexOf("F") >= 0) Rights |= FileSystemRights.FullControl;
            if (UserRights.IndexOf("W") >= 0) Rights |= FileSystemRights.Write;
            #endregion

            //获取指定目录信息
            DirectoryInfo dInfo = new DirectoryInfo(FileName);
            //获取文件系统访问权限
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            //设置继承标记
            InheritanceFlags InheritanceFlag = InheritanceFlags.None;
            // With PropagationFlags.None, the rule covers the directory, its subdirectories and
            // its files.
            InheritanceFlag = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            //设置new一个FileSystemAccessRule对象(表示对某个文件夹的某个账户进行相应的权限限制)
            FileSystemAccessRule _ace = new FileSystemAccessRule(Account, Rights, InheritanceFlag, PropagationFlags.None, AccessControlType.Allow);
            bool isModified;
            // Add merges the rule with any existing allow rule for the account instead of
            // replacing it.
            dSecurity.ModifyAccessRule(AccessControlModification.Add, _ace, out isModified);

            //设置访问控制
            dInfo.SetAccessControl(dSecurity);
        }
    }
}
