/*
 * Supplies static locations for the module: a root folder cut from this assembly's own path, a
 * config folder beneath it, and a fixed secure WebSocket address.
 */
using System;
using System.IO;

namespace MITEVEX.Module.Core
{
    internal class Config
    {
         
        public static string RootFolder
        {
            get
            {
               // Cuts the path before the first "modules", ignoring case. For example,
               // C:\App\Modules\x.dll gives C:\App\. A path without that word makes IndexOf return
               // -1, and Remove then throws.
               var folder=typeof(Config).Assembly.Location;
               return folder.Remove(folder.IndexOf("modules",StringComparison.OrdinalIgnoreCase));
            }
        }

        public static string ConfigFolder
        {
            get { return Path.Combine(RootFolder, "config"); }
        }
       
        public static string ServerConfigFile
        {
            get
            {
                
                return string.Empty;
            }
        }
        public static string CardSocketAddress
        {
            get
            {
                return "wss://wss.singlewindow.cn:61231";
            }
        }

    }
}
