/*
 * Locates an installed security component DLL through the registry, loads it by reflection and
 * hands out MethodInfo objects for one class inside it. getMethod calls getLibType, which on first
 * use prepends the install folder to the process PATH, loads the assembly and caches the Type. It
 * does this under a lock and stores the Type in a volatile static field, so later calls return the
 * cached Type. getKeyInstalledPath supplies the folder by checking a sequence of registry
 * locations and then a fixed default folder.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace MITEVEX.Module.Core
{

    public static class KeyAssemblyHelper
    {
        /// <summary>
        /// Besides naming the file, this string serves as the monitor object that serializes
        /// loading in getLibType.
        /// </summary>
        private static String WSSPSecureAPIDllFileName = "TelraLia.Pub.SecurityComponent.dll";
        private static String WSSPSecureAPIClassName = "TelraLia.Pub.SecurityComponent.security.WSSPSecureAPI";
        /// <summary>
        /// Filled after the first load. It is volatile so that a thread reading it outside the
        /// lock, as getMethod does, sees the value written inside it.
        /// </summary>
        private static volatile Type libType = null;

        /// <summary>
        /// Type.GetMethod with a name alone throws AmbiguousMatchException when the class has
        /// overloads of that name. For those methods, use the overload that takes parameter types.
        /// </summary>
        public static MethodInfo getMethod(String methodName)
        {
            libType = getLibType();
            return libType.GetMethod(methodName);
        }

        /// <summary>
        /// Picks the public method whose parameter types match exactly, which resolves overloads.
        /// It returns null when no method matches.
        /// </summary>
        public static MethodInfo getMethod(String methodName, Type[] types)
        {
            libType = getLibType();
            return libType.GetMethod(methodName, types);
        }

        public static Type getLibType()
        {
            // Locking around the null check keeps two threads from both loading the assembly and
            // rewriting PATH at the same time.
            System.Threading.Monitor.Enter(WSSPSecureAPIDllFileName);
            try
            {
                if (libType == null)
                {
                    String currPath = System.Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Process);
                    if (currPath == null)
                    {
                        currPath = "";
                    }
                    String installedPath = getKeyInstalledPath();
                    // Skips the prepend when the folder already appears anywhere in PATH, so
                    // repeated attempts do not stack duplicate entries.
                    if (!currPath.Contains(installedPath))
                    {
                        //设置进程的path，使得DLL调用可以用到相关的接口
                        System.Environment.SetEnvironmentVariable("path", installedPath + ";" +
                        currPath, EnvironmentVariableTarget.Process);
                    }
                    // If getKeyInstalledPath found nothing it returns null, the load path becomes
                    // "\TelraLia.Pub.SecurityComponent.dll" and LoadFrom fails. GetType returns
                    // null if the class name is missing, and callers of getMethod would then
                    // throw.
                    libType = Assembly.LoadFrom(installedPath + "\\" + WSSPSecureAPIDllFileName).GetType(
                        WSSPSecureAPIClassName);
                }
                return libType;
            }
            finally
            {
                System.Threading.Monitor.Exit(WSSPSecureAPIDllFileName);
            }
        }

        /// <summary>
        /// Returns the first folder that actually contains the DLL. It tries the current user's
        /// vendor key, then the machine-wide key, then the 32-bit view under Wow6432Node, then a
        /// fixed default folder, and returns null if none of them has the file.
        /// </summary>
        private static String getKeyInstalledPath()
        {
            String assemblyName = "TelraLia.Pub.SecurityComponent.dll";
            String defaultPath = @"D:\中国电子口岸卡控件";
            //当前用户Eport_Ikey键
            RegistryKey parentKey =
                Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Eport");
            if (parentKey != null)
            {
                // The SubKeyCount and ValueCount checks skip keys that exist but are empty. A
                // found InstallPath is accepted only when the DLL file exists there; otherwise the
                // search moves on to the next location.
                if (parentKey.SubKeyCount > 0)
                {
                    parentKey = parentKey.OpenSubKey("Eport_Ikey");
                    if (parentKey != null && parentKey.ValueCount > 0)
                    {
                        String installPath = Convert.ToString(parentKey.GetValue("InstallPath"));
                        if (System.IO.File.Exists(installPath + @"\" + assemblyName))
                        {
                            defaultPath = installPath;
                            return defaultPath;
                        }
                    }
                }
            }
            //所有用户Eport_Ikey键
            parentKey = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Eport");
            if (parentKey != null)
            {
                if (parentKey.SubKeyCount > 0)
                {
                    parentKey = parentKey.OpenSubKey("Eport_Ikey");
                    if (parentKey != null && parentKey.ValueCount > 0)
                    {
                        String installPath = Convert.ToString(parentKey.GetValue("InstallPath"));
                        if (System.IO.File.Exists(installPath + @"\" + assemblyName))
                        {
                            defaultPath = installPath;
                            return defaultPath;
                        }
                    }
                }
            }
            //64位计算机注册表位置
            parentKey = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Wow6432Node");
            if (parentKey != null)
            {
                if (parentKey.SubKeyCount > 0)
                {
                    parentKey = parentKey.OpenSubKey("Eport");
                    if (parentKey != null && parentKey.SubKeyCount > 0)
                    {
                        parentKey = parentKey.OpenSubKey("Eport_Ikey");
                        if (parentKey != null && parentKey.ValueCount > 0)
                        {
                            String installPath = Convert.ToString(parentKey.GetValue("InstallPath"));
                            if (System.IO.File.Exists(installPath + @"\" + assemblyName))
                            {
                                defaultPath = installPath;
                                return defaultPath;
                            }
                        }
                    }
                }
            }
            // The fixed default folder is the last resort. Like the registry paths, it is accepted
            // only if the DLL exists there.
            if (System.IO.File.Exists(defaultPath + @"\" + assemblyName))
            {
                return defaultPath;
            }
            return null;
        }
    }
}
