/*
 * Reads string values from the registry, trying the current user hive before the machine hive and,
 * within each, the given path before a copy with Wow6432Node inserted after its first segment. It
 * also finds, lists and deletes entries under the four Uninstall keys (current user and machine,
 * each in its plain and Wow6432Node form), opens keys from full paths that begin with a hive name,
 * and writes a WebSocket connection limit under the current user's Internet Explorer feature
 * controls. Keys returned in lists or by OpenSubKey stay open and the caller must close them.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using Microsoft.Win32;

using TelraLia.Pub.Config;

namespace TelraLia.Pub.Utils.util
{
    public static class RegUtil
    {

        public static String GetInstallerVer()
        {
            // Returns null when the configured key name is missing or empty; otherwise reads
            // InstallerVer under a fixed Software subpath joined with that name.
            String displayKey = ConfigHelper.GetConfig(ConfigItem.Branding_Desc, "App/Registry/RegSoftwareKey");
            if (displayKey == null || string.IsNullOrEmpty(displayKey))
            {
                return null;
            }
            string ver = Get_HKCU_HKLM_Value("Software\\Renlera\\" + displayKey, "InstallerVer");
            return ver;
        }

        public static string Get_HKCU_HKLM_Value(String path, String name)
        {
            string v = GetHKCUValue(path, name);
            // An empty string counts as missing, so a value that exists but is empty under the
            // current user still falls through to the machine hive.
            if(v==null || string.IsNullOrEmpty(v)){
                v = GetHKLMValue(path, name);
            }
            return v;
        }

        public static string GetHKCUValue(string path, string name)
        {
            using (RegistryKey root = Registry.CurrentUser)
            using (RegistryKey folder = root.OpenSubKey(path))
            {
                if (folder != null)
                {
                    // Convert.ToString turns a missing value into an empty string, so once the key
                    // exists this returns "" rather than null and the Wow6432Node path is not
                    // tried.
                    String s = Convert.ToString(folder.GetValue(name));
                    return s;
                }
            }
            //try 32bit
            int idx = path.IndexOf("\\");
            if (idx > 0)
            {
                // For example "Software\App" becomes "Software\Wow6432Node\App"; a path with no
                // backslash, or one starting with it, is left unchanged and the same path is
                // simply opened again.
                path = path.Substring(0, idx) + "\\Wow6432Node" + path.Substring(idx);
            }
            using (RegistryKey root = Registry.CurrentUser)
            using (RegistryKey folder = root.OpenSubKey(path))
            {
                if (folder != null)
                {
                    String s = Convert.ToString(folder.GetValue(name));
                    return s;
                }
            }
            return null;

        }

        /// <summary>
        /// Same two-step lookup as GetHKCUValue, against the local machine hive.
        /// </summary>
        public static string GetHKLMValue(string path, string name)
        {
            using (RegistryKey root = Registry.LocalMachine)
            using (RegistryKey folder = root.OpenSubKey(path))
            {
                if (folder != null)
                {
                    String s = Convert.ToString(folder.GetValue(name));
                    return s;
                }
            }
            //try 32bit
            int idx = path.IndexOf("\\");
            if (idx > 0)
            {
                path = path.Substring(0, idx) + "\\Wow6432Node" + path.Substring(idx);
            }
            using (RegistryKey root = Registry.LocalMachine)
            using (RegistryKey folder = root.OpenSubKey(path))
            {
                if (folder != null)
                {
                    String s = Convert.ToString(folder.GetValue(name));
                    return s;
                }
            }
            return null;

        }

        /// <summary>
        /// Collects each Uninstall subkey whose DisplayName equals displayName exactly
        /// (case-sensitive), in the order current user plain, current user Wow6432Node, machine
        /// plain, machine Wow6432Node.
        /// </summary>
        public static List<RegistryKey> FindUninstallByDisplayName(string displayName)
		{
			List<RegistryKey> subKeys = new List<RegistryKey>();
			using (RegistryKey root = Registry.CurrentUser)
			{
				using (RegistryKey mycu = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysByDisplayName(subKeys, mycu, displayName);
					}
				}
				using (RegistryKey mycu = root.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysByDisplayName(subKeys, mycu, displayName);
					}
				}
			}
			using (RegistryKey root = Registry.LocalMachine)
			{
				using (RegistryKey mycu = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysByDisplayName(subKeys, mycu, displayName);
					}
				}
				using (RegistryKey mycu = root.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysByDisplayName(subKeys, mycu, displayName);
					}
				}
			}
			return subKeys;
		}

		private static void addKeysByDisplayName(List<RegistryKey> list, RegistryKey parentKey, string displayName) {
			string[] subKeyNames = parentKey.GetSubKeyNames();
			foreach(string keyName in subKeyNames)
			{
				RegistryKey key = parentKey.OpenSubKey(keyName, false);
				// Matching keys are handed back open in the list, so only keys that did not match
				// are closed in finally.
				bool needClose = true;
				try
				{
					// A missing DisplayName becomes an empty string, so an empty displayName
					// matches every subkey that has none.
					string dis = Convert.ToString(key.GetValue("DisplayName"));
					if (dis != null && dis.Equals(displayName) || dis == displayName)
					{
						list.Add(key);
						needClose = false;
					}
				}
				finally
				{
					if (needClose)
					{
						key.Close();
					}
				}
			}
			}

		//hkcu & hklm
		public static List<RegistryKey> GetUninstallKeys(string subKeyName) { 
			// Unlike FindUninstallByDisplayName this matches on the subkey's own name as a
			// case-sensitive substring, so "App" also picks up "MyApp2", and an empty subKeyName
			// matches every subkey.
			List<RegistryKey> subKeys = new List<RegistryKey>();
			using (RegistryKey root = Registry.CurrentUser)
			{
				using (RegistryKey mycu = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysLike(subKeys, mycu, subKeyName);

					}
				}
				using (RegistryKey mycu = root.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysLike(subKeys, mycu, subKeyName);

					}
				}
			}
			using (RegistryKey root = Registry.LocalMachine)
			{
				using (RegistryKey mycu = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if(mycu != null){
						addKeysLike(subKeys, mycu, subKeyName);

					}
				}
				using (RegistryKey mycu = root.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
				{
					if (mycu != null)
					{
						addKeysLike(subKeys, mycu, subKeyName);

					}
				}
			}
			return subKeys;
		}

		private static void addKeysLike(List<RegistryKey> list, RegistryKey parentKey, string keyName) {
			string[] subKeyNames = parentKey.GetSubKeyNames();
			foreach (string kn in subKeyNames)
			{
				if (kn.IndexOf(keyName) >= 0)
				{
					// Opened read-only and left open for the caller to close.
					list.Add(parentKey.OpenSubKey(kn));
				}
			}
			}

		/// <summary>
		/// Tries to delete subKeyName and all its children under each of the four Uninstall keys
		/// opened writable; an exception in one location, such as a missing subkey or denied
		/// access, is swallowed so the rest are still tried, and the result is true if at least one
		/// delete succeeded.
		/// </summary>
		public static bool DelUninstallKey(string subKeyName){
			bool result = false;
			using (RegistryKey root = Registry.CurrentUser)
			{
				using (RegistryKey mycu = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall",true))
				{
					if (mycu != null)
					{
						try
						{
							mycu.DeleteSubKeyTree(subKeyName);
							result = true;
						}
						catch { 
						}
					}
				}
				using (RegistryKey mycu = root.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", true))
				{
					if (mycu != null)
					{
						try
						{
							mycu.DeleteSubKeyTree(subKeyName);
							result = true;
						}
						catch { 
						}
					}
				}
			}
			using (RegistryKey root = Registry.LocalMachine)
			{
				using (RegistryKey mycu = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true))
				{
					if (mycu != null)
					{
						try
						{
							mycu.DeleteSubKeyTree(subKeyName);
							result = true;
						}
						catch { 
						}
					}
				}
				using (RegistryKey mycu = root.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", true))
				{
					if (mycu != null)
					{
						try
						{
							mycu.DeleteSubKeyTree(subKeyName);
							result = true;
						}
						catch
						{
						}
					}
				}
			}
			return result;
		}

		//hkcu
		public static bool SetWebSocketMaxConn()
		{
			// Creates FeatureControl and FEATURE_WEBSOCKET_MAXCONNECTIONSPERSERVER under the Main
			// key when absent and sets 128 as a DWord for two executable names; returns false when
			// the hive or Main key cannot be opened, while other failures throw.
			using (RegistryKey root = Registry.CurrentUser){
				if(root==null){
					return false;
				}
				using(var iem = root.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main",true)){
					if(iem==null){
						return false;
					}
					RegistryKey feature = null;
					RegistryKey feature1 = null;
					try
					{
                        feature = iem.OpenSubKey(@"FeatureControl", true);
						if (feature == null)
						{
							feature = iem.CreateSubKey("FeatureControl");
						}

                        feature1 = feature.OpenSubKey(@"FEATURE_WEBSOCKET_MAXCONNECTIONSPERSERVER", true);
						if (feature1 == null)
						{
							feature1 = feature.CreateSubKey(@"FEATURE_WEBSOCKET_MAXCONNECTIONSPERSERVER");
						}

						feature1.SetValue("iexplore.exe", 128, RegistryValueKind.DWord);
						feature1.SetValue("SW.ClientApp.exe", 128, RegistryValueKind.DWord);
						return true;
					}
					finally
					{
						// Only the two subkeys opened here are closed in finally; the outer keys
						// are disposed by the using blocks.
						if (feature1 != null)
						{
							feature1.Close();
						}
						if (feature != null)
						{
							feature.Close();
						}
					}
				}
			}
		}

		public static bool DelSubKey(string subKeyFullName) {
			// Splits at the last backslash, so "HKEY_CURRENT_USER\Software\A\B" deletes B under
			// "HKEY_CURRENT_USER\Software\A"; a name with no backslash returns false.
			int idx = subKeyFullName.LastIndexOf("\\");
			if (idx < 0) {
				return false;
			}
			string parent = subKeyFullName.Substring(0, idx);
			string subKeyName = subKeyFullName.Substring(idx + 1);
			return DelSubKey(parent, subKeyName);
		}

		public static bool DelSubKey(string parent, string subKey) {
			// Returns true only when the parent opens writable and the tree delete succeeds; an
			// exception from the delete gives false, and the parent is closed either way.
			RegistryKey parentKey = OpenSubKey(parent, true);
			try { 
				if(parentKey!=null){
					parentKey.DeleteSubKeyTree(subKey);
					return true;
				}
			}catch(Exception){
				return false;
			}finally{
				if(parentKey!=null){
					parentKey.Close();
				}
			}
			return false;
			}

		public static RegistryKey OpenSubKey(string fullPath, bool writeable) {
			// The first segment must be a full hive name such as HKEY_LOCAL_MACHINE; an
			// abbreviation like HKLM, any other name, or a path whose first backslash is at the
			// start or missing gives null.
			int idx = fullPath.IndexOf("\\");
			if (idx > 0) {
				string subRoot = fullPath.Substring(0, idx);
				RegistryKey rootKey = null;
				try { 
					switch(subRoot){
						case "HKEY_CLASSES_ROOT":
							rootKey = Registry.ClassesRoot;
							break;
						case "HKEY_CURRENT_CONFIG":
							rootKey = Registry.CurrentConfig;
							break;
						case "HKEY_CURRENT_USER":
							rootKey = Registry.CurrentUser;
							break;
						case "HKEY_DYN_DATA":
							rootKey = Registry.DynData;
							break;
						case "HKEY_LOCAL_MACHINE":
							rootKey = Registry.LocalMachine;
							break;
						case "HKEY_PERFORMANCE_DATA":
							rootKey = Registry.PerformanceData;
							break;
						case "HKEY_USERS":
							rootKey = Registry.Users;
							break;
					}
					if (rootKey != null) {
						// The remainder is opened with the requested write access and is null if
						// it does not exist; the returned key is separate from the hive key closed
						// below and the caller must close it.
						RegistryKey result = rootKey.OpenSubKey(fullPath.Substring(idx + 1),writeable);
						return result;
					}
				}finally{
					if(rootKey!=null){
						rootKey.Close();
					}
				}
			}
			return null;
		}
    }
}
