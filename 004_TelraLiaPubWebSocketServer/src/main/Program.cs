/*
 * Prepares the process and starts the hidden main window. The static constructor extends the
 * library search paths before Main runs. Main then writes a PID file with this process's id and
 * owner, reads a debug flag from the arguments and raises the WebSocket connection limit. After
 * that it runs MainForm's message loop. Failures in the PID and connection steps are logged and
 * startup continues. Reg and UnReg add and remove the norlatec URL scheme.
 */
using System;
using System.Management;// 用到System.Management.dll
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.Utils.helper;
using System.Reflection;
using TelraLia.Pub.Utils.cache;

namespace TelraLia.Pub.WebSocketServer.main
{
    public class Program
    {
        /// <summary>
        /// Runs before Main, so libraries under the libs folders can be found before any type from
        /// them loads. Each folder is prepended to PATH, so the last one listed ends up first, e.g.
        /// "&lt;base&gt;libs/txrn;...;&lt;base&gt;libs;&lt;old PATH&gt;". The private bin path is
        /// pushed into the loader through non-public framework members; where the runtime lacks them
        /// (Mono), that step is skipped.
        /// </summary>
        static Program()
        {
            string paths = "libs;libs/others;libs/pdf;libs/pdfes;libs/cus;libs/GARNEZO;libs/txrn";
            string curPath = AppDomain.CurrentDomain.BaseDirectory;

            // Only the process-level PATH is read and written, so the user and machine environment
            // stay unchanged.
            string newpath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
            string[] ps = paths.Split(';');
            foreach (string p in ps)
            {
                newpath = curPath + p + ";" + newpath;
            }

            Environment.SetEnvironmentVariable("PATH", newpath, EnvironmentVariableTarget.Process);
            // Both loader keys get the relative folder list, which is resolved against the
            // application base directory.
            AppDomain.CurrentDomain.SetData("PRIVATE_BINPATH", paths);
            AppDomain.CurrentDomain.SetData("BINPATH_PROBE_ONLY", paths);
            // 重新加载bin 目录下的配置文件.
            {
                MethodInfo m1 = typeof(AppDomainSetup).GetMethod("UpdateContextProperty", BindingFlags.NonPublic | BindingFlags.Static);
                if (m1 != null)
                {
                    // GetFusionContext is looked up only once UpdateContextProperty exists.
                    MethodInfo m2 = typeof(AppDomain).GetMethod("GetFusionContext", BindingFlags.Instance | BindingFlags.NonPublic);
                    m1.Invoke(null, new object[] { m2.Invoke(AppDomain.CurrentDomain, null), "PRIVATE_BINPATH", paths });
                }
            }
        }

        [STAThreadAttribute]
        static void Main(string[] args)
        {
            LoggerHelper logger = new LoggerHelper("WebSocket");
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "主程序启动...");

            string programPath = AppDomain.CurrentDomain.BaseDirectory;
            // 写PID文件
            try
            {
                if (!Directory.Exists(FileUtils.FormatPath(programPath, "pid")))
                {
                    Directory.CreateDirectory(FileUtils.FormatPath(programPath, "pid"));
                }

                // An old PID file is deleted first, so the file holds only this run's id.
                if (File.Exists(FileUtils.FormatPath(programPath, "pid", "WebSocketServer.pid")))
                {
                    File.Delete(FileUtils.FormatPath(programPath, "pid", "WebSocketServer.pid"));
                }

                int id;
                // The using block releases the Process object right after its Id is read.
                using (Process aProcess = Process.GetCurrentProcess())
                {
                    id = aProcess.Id;
                }

                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "进程PID为" + id);

                File.WriteAllText(FileUtils.FormatPath(programPath, "pid", "WebSocketServer.pid"), Convert.ToString(id));

                // 开启WMI
                ManagementClass mgClass = new ManagementClass("Win32_Process");
                // WMI lists every Win32_Process instance, and only the one whose processid equals
                // this id is queried.
                foreach (ManagementObject obj in mgClass.GetInstances())
                {
                    if (Convert.ToInt32(obj["processid"]) == id)
                    {
                        object[] param = new object[2];
                        obj.InvokeMethod("GetOwner", param);
                        File.AppendAllText(FileUtils.FormatPath(programPath, "pid", "WebSocketServer.pid"), String.Format("\r\n{0}\\{1}", param[1], param[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "发生错误.", ex);
            }

            if (null != args)
            {
                if (args.Length > 0)
                {
                    foreach (string arg in args)
                    {
                        if (null != arg)
                        {
                            // The check trims and lowercases each argument, so "-D" or " --debug "
                            // also turns debug mode on.
                            if ("-d".Equals(arg.Trim().ToLower()) || "--debug".Equals(arg.Trim().ToLower()))
                            {
                                FormStaticCache.Debug = true;
                            }
                        }
                    }
                }
            }

            // 设置WebSocketClient可并发的最大连接数.
            try
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "准备设置WebSocket Maximum Server Connections.");
                RegUtil.SetWebSocketMaxConn();
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "设置WebSocket Maximum Server Connections完成.");
            }
            catch (Exception e)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "设置WebSocket Maximum Server Connections出错.", e);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "创建主进程隐藏窗口...");
            MainForm form = new MainForm();
            form.Hide();
            // Blocks until the form's message loop ends, which is when the process exits.
            Application.Run(form);
        }
        
        /// <summary>
        /// Registers the "norlatec" URL scheme under HKEY_CLASSES_ROOT. The empty "URL Protocol"
        /// value marks it as a protocol. The command starts this executable with the full URL as a
        /// quoted argument.
        /// </summary>
        public static void Reg()
        {
            //创建第一层分支
            RegistryKey rl1 = Registry.ClassesRoot.CreateSubKey("norlatec");
            //创建第二层分支
            RegistryKey rl2 = rl1.CreateSubKey("shell");
            //创建第三层分支
            RegistryKey rl3 = rl2.CreateSubKey("open");
            //创建第四层分支
            RegistryKey rl4 = rl3.CreateSubKey("command");  //这个分支是用来启动软件的
            //设置snsoft(刚刚创建的分支)的属性
            rl1.SetValue("URL Protocol", "");
            //设置command分支开启的路径
            String str = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            rl4.SetValue("", "\"" + str + "\" \"%1\"");
        }

        /// <summary>
        /// Removes norlatec together with its shell, open and command subkeys. DeleteSubKeyTree
        /// throws when the key does not exist.
        /// </summary>
        public static void UnReg() 
        {
            Registry.ClassesRoot.DeleteSubKeyTree("norlatec");
        }
    }
}
