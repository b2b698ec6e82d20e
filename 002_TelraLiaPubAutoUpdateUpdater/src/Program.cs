using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;

namespace TelraLia.Pub.AutoUpdate.Updater
{
    static class Program
    {
        /// <summary>
        /// 自动更新程序入口. 控件以"-name 控件exe"启动本程序, 更新完成后重新启动该控件.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //Updater中AutoUpdate.xml、Update目录和要删除的文件都是相对路径, 以程序目录为准.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Stays null when no "-name" pair is given; then there is no waiting before the update
            // and no restart after it.
            string name = null;
            // The bound i + 1 < args.Length ignores a trailing "-name" with no value. If "-name"
            // appears twice, the last one wins.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if ("-name".Equals(args[i], StringComparison.OrdinalIgnoreCase))
                {
                    name = args[i + 1];
                }
            }

            if (name != null)
            {//等控件退出、端口释放后(最多30秒)再更新和重启, 以免文件被占用、端口未释放.
             //Mono下按进程名找不到其他托管进程, 所以也看控件的端口.
                for (int i = 0; i < 300 && (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).Length > 0 || PortsInUse()); i++)
                {
                    // 300 polls of 100 ms give the 30-second cap. After that the update goes ahead
                    // even if the process or a port is still busy.
                    System.Threading.Thread.Sleep(100);
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UpdateForm(GetServerURL(), name));
        }

        /// <summary>
        /// 控件的wss、ws端口(conf\Setting.xml, 默认61231、61232)是否仍被占用.
        /// </summary>
        private static bool PortsInUse()
        {
            // A missing conf file or node falls back to the default port. A non-numeric value
            // makes Convert.ToInt32 throw, and that is not caught here.
            foreach (string port in new[] { ReadConf("Setting", "App/WebSocket/WssPort") ?? "61231", ReadConf("Setting", "App/WebSocket/WsPort") ?? "61232" })
            {
                try
                {
                    // Binding the port on loopback is the test, and only loopback is probed.
                    TcpListener listener = new TcpListener(IPAddress.Loopback, Convert.ToInt32(port));
                    listener.Start();
                    listener.Stop();
                }
                catch (SocketException)
                {
                    // Returns true at the first busy port; the remaining port is not probed.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 更新地址: 与控件相同的设置 conf\UserBundle.xml 的 App/Update/UpdateUrlNew.
        /// 直接读XML, 不加载TelraLia.Pub.Config.dll, 以免更新时该文件被占用.
        /// </summary>
        private static string GetServerURL()
        {
            // Null when the file or node is missing; UpdateForm receives it as is.
            return ReadConf("UserBundle", "App/Update/UpdateUrlNew");
        }

        private static string ReadConf(string name, string path)
        {
            // Relies on BaseDirectory ending with a separator, giving e.g. <dir>conf\Setting.xml.
            string file = AppDomain.CurrentDomain.BaseDirectory + "conf\\" + name + ".xml";
            if (!File.Exists(file))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws XmlException, which is not caught here.
            doc.Load(file);
            XmlNode node = doc.DocumentElement.SelectSingleNode(path);
            return node == null ? null : node.InnerText;
        }
    }
}
