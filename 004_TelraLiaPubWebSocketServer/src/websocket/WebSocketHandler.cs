/*
 * Runs a local WebSocket service for a desktop client and answers its JSON requests. Start checks
 * beta or test builds for a 30-day trial, probes the configured addresses on port 80, then starts
 * the wss and ws servers, tests each over loopback, and runs a watchdog thread. Each connection
 * either receives whole JSON text or "BLOCKTXT" chunks, which it collects per key in blocksMap
 * until they pass Check. HandleMessage routes a request by its "_method" prefix, first to public
 * static methods in assemblies listed by HandlerSetting and then to built-in commands. Every reply
 * passes through createInfo. Start must run first, because it sets popupWindow and
 * FormStaticCache.mainForm.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TelraLia.Pub.Config;
using TelraLia.Pub.Utils.attr;
using TelraLia.Pub.Utils.cache;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.WebSocketLib.net;
using TelraLia.Pub.WebSocketLib.websocket;
using TelraLia.Pub.WebSocketServer.entity;
using TelraLia.Pub.WebSocketServer.main;
using TelraLia.Pub.WebSocketServer.update;
using Newtonsoft.Json;

#endregion

namespace TelraLia.Pub.WebSocketServer.websocket
{
    /// <summary>
    /// Overrides OnOpen, OnClose and OnTextMessage of WebSocketConnection. blocksMap is per
    /// instance, while the loggers and popupWindow are static and shared by every instance.
    /// </summary>
    public class WebSocketHandler : WebSocketConnection
    {
        private static LoggerHelper logger = new LoggerHelper("WebSocket");

        /// <summary>
        /// Holds the chunk collector for each key from DataBlocks.GetKey. An entry is removed only
        /// when the final Check returns 0; after a failed final check, the entry for that key stays
        /// in the map.
        /// </summary>
        private Dictionary<string, DataBlocks> blocksMap = new Dictionary<string, DataBlocks>();

        /// <summary>
        /// A log kept apart from logger; only the built-in "log" command writes to it.
        /// </summary>
        private static LoggerHelper cliLog = new LoggerHelper("ClientLog");

        /// <summary>
        /// Set by Start and read by Info; Info depends on Start having run first.
        /// </summary>
        private static PopupWindow popupWindow;

        /// <summary>
        /// bWss is passed to the base connection; Start hands this type to TCPServer for both
        /// Protocol.Wss and Protocol.Ws.
        /// </summary>
        public WebSocketHandler(bool bWss)
            : base(bWss)
        {
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "对象初始化,bWss={0}",bWss);
        }

        /// <summary>
        /// Steps run in a fixed order: cache the forms, check the trial, check the network, then
        /// start wss and ws. It ends the whole process when the trial has expired, when a
        /// private-network build can reach any probe address, or when CheckProcesses decides to
        /// exit.
        /// </summary>
        public static void Start(MainForm mf, PopupWindow pw)
        {
            // Used only as the title prefix of the message boxes below.
            var displayName = ConfigHelper.GetConfig(ConfigItem.App, "App/DisplayName");

            // Must be set before any request reaches an InitialFormAttr method, since form
            // creation and display run through mainForm.Invoke.
            FormStaticCache.mainForm = mf;
            popupWindow = pw;

            // A null or empty version is shown as an abnormal install, and it skips the trial
            // check.
            string version = RegUtil.GetInstallerVer();

            pw.AddInfo(string.Format("组件版本:{0}", string.IsNullOrEmpty(version) ? "非正常安装版." : version), false);

            // Only versions containing "beta" or "test" in any case are limited. If install.log is
            // missing from the base directory, no limit applies.
            if (version != null && !string.IsNullOrEmpty(version)
                && (version.ToLower().Contains("beta") || version.ToLower().Contains("test")))
            {
                FileInfo file = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.log"));
                if (file.Exists)
                {
                    // Days left is 30 minus the days since install.log was last written, rounded
                    // to the nearest whole number. For example, 12.4 days ago gives 17.6, rounded
                    // to 18. At 30.4 days the result is -0.4, rounded to 0, so the build still
                    // runs; at 30.6 days it is -1, so it exits.
                    int days = Convert.ToInt32(30.0 - (DateTime.Now - file.LastWriteTime).TotalDays);

                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "测试版控件,测试时间30天,剩余" + days + "天.");

                    if (days >= 0)
                    {
                        pw.AddInfo(string.Format("测试版本,剩余使用天数:{0}天.", days));
                    }
                    else
                    {
                        pw.AddInfo("测试版本,已经过期,无法继续使用");
                        pw.AddInfo("自动退出.",true);

                        MessageBox.Show("测试版本,已经过期,无法继续使用\r\n程序将自动退出!!!",
                            displayName + " 测试过期:",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1,
                            MessageBoxOptions.DefaultDesktopOnly);
                        Environment.Exit(0);
                        return;
                    }
                }


            }

            // Any exception during the network check, including bad boolean text in the config, is
            // logged, and startup goes on to the servers.
            try
            {
                // A missing setting counts as a private-network user.
                var privateUser = Convert.ToBoolean(ConfigHelper.GetConfigWithDefaultValue(ConfigItem.Setting,
                    "App/Security/PrivateNetwork",
                    "true"));
                pw.AddInfo("适用用户:" + ((privateUser) ? "专网用户" : "公网用户") + ",开始检测网络环境.");
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "专网用户标志:" + privateUser);
                var testAddrs = ConfigHelper.GetConfig(ConfigItem.Setting, "App/Security/SymantecCrl");
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "安全验证地址列表:" + testAddrs);
                // With no address list configured, no probing or verdict happens.
                if (testAddrs != null && !string.IsNullOrEmpty(testAddrs))
                {
                    var arr = testAddrs.Split(';');

                    var testSuccessAll = false;

                    var testFailList = new List<string>(15);

                    foreach (var tmp in arr)
                    {
                        // Each semicolon-separated entry is probed on port 80, with 8000 as the
                        // third Telnet argument. Each Telnet is disposed before the next probe.
                        using (var telnet = new Telnet(tmp, 80, 8000))
                        {
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                                "测试连接[" + telnet.address + "]的[" + telnet.port + "]端口...");
                            var testSuccess = telnet.Connect();
                            // Becomes true as soon as any one address connects, not only when
                            // every address does.
                            testSuccessAll = testSuccessAll || testSuccess;
                            if (!testSuccess)
                            {
                                testFailList.Add(telnet.address);
                            }

                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "连接" + ((testSuccess) ? "OK." : "连接失败!"));
                        }
                    }

                    // A private-network build must not reach any address. For example, with three
                    // addresses of which one connects, the process exits and lists the two that
                    // failed. If none connect, the check passes.
                    if (privateUser)
                    {
                        if (testSuccessAll)
                        {
                            var warnMsg = new StringBuilder("检测到您的环境可以访问公网.\r\n");
                            warnMsg.Append("请您更换使用标准版本的\"通用客户端控件\".\r\n");

                            // Failed addresses are listed only as extra advice; a single reachable
                            // address is enough to exit.
                            if (testFailList.Count > 0)
                            {
                                warnMsg.Append("\r\n但是您仍然有下列安全认证相关地址无法访问:\r\n");

                                foreach (var s in testFailList)
                                {
                                    warnMsg.Append(s + "的80端口\r\n");
                                }

                                warnMsg.Append("请您联系您网络部门的工作人员,开放对上述地址的访问.\r\n");
                            }

                            warnMsg.Append("当前控件为仅能连接专网的用户专用的版本\r\n控件程序即将退出.");

                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), warnMsg.ToString());

                            pw.AddInfo("环境检测未能通过,即将退出.",true);
                            MessageBox.Show(warnMsg.ToString(),
                                displayName + " 网络环境问题:",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly);
                            Environment.Exit(0);
                            return;
                        }
                        else
                        {
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "环境初步检测通过");
                            pw.AddInfo("环境初步检测通过.");
                        }
                    }
                    else
                    {
                        // A public-network user is only warned about unreachable addresses, and
                        // startup continues after the dialog is closed.
                        if (testFailList.Count > 0)
                        {
                            var warnMsg = new StringBuilder("下列安全认证相关地址无法访问:\r\n");

                            foreach (var s in testFailList)
                            {
                                warnMsg.Append(s + "的80端口\r\n");
                            }

                            warnMsg.Append("请您联系您网络部门的工作人员,开放对上述地址的访问.");

                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), warnMsg.ToString());

                            pw.AddInfo("环境检测未能通过,目前可继续运行.");
                            MessageBox.Show(warnMsg.ToString(),
                                displayName + " 网络访问受限:",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly);
                        }
                        else
                        {
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "环境初步检测通过");
                            pw.AddInfo("环境初步检测通过.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "网络环境检测出错.", ex);
            }

            {
                // UseWss defaults to true, and WssPort overrides the default port 61231.
                // Non-numeric port text throws out of Start here, because this block has no try.
                var wssSwitch = Convert.ToBoolean(ConfigHelper.GetConfigWithDefaultValue(ConfigItem.Setting, "App/WebSocket/UseWss", "true"));
                if (wssSwitch)
                {
                    var port = 61231;

                    var tmp = ConfigHelper.GetConfig(ConfigItem.Setting, "App/WebSocket/WssPort");

                    if (tmp != null)
                    {
                        port = Convert.ToInt32(tmp);
                    }

                    try
                    {
                        // If the server fails to start, for example because the port is busy,
                        // CheckProcesses may end the process. When nothing is configured for it,
                        // the loopback test below still runs.
                        var ts = new TCPServer(Protocol.Wss, port, typeof(WebSocketHandler));
                        ts.Start();
                        pw.AddInfo(string.Format("正在{0}端口开启wss服务...", port));

                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "WebSocket服务(wss协议)启动中,正在启动" + port + "端口...");
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "WebSocket服务(wss协议)启动中,正在启动" + port + "端口,启动出错...", ex);

                        CheckProcesses(port, displayName);
                    }

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "测试连接情况:");
                    // The half-second pause gives the new server time to listen before the
                    // loopback tester connects.
                    Thread.Sleep(500);

                    WebSocketTester ws = null;

                    try
                    {
                        ws = new WebSocketTester(pw, "127.0.0.1", port, true);
                        ws.Start();

                    }
                    catch (Exception ex1)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "检测失败" + ex1.Message, ex1);
                        pw.AddInfo("检测失败!" + ex1.Message, true);

                        if (ws != null)
                        {
                            ws.Close();
                        }
                    }

                    // As a background thread, the watchdog does not keep the process alive. It
                    // only reports failure if the popup's success flag stays false.
                    var th = new Thread(WebSocketTestFall) { IsBackground = true };

                    th.Start(pw);
                }

                // The ws server is independent of wss: both can run, and each starts its own
                // watchdog on the same popup window.
                var wsSwitch = Convert.ToBoolean(ConfigHelper.GetConfigWithDefaultValue(ConfigItem.Setting, "App/WebSocket/UseWs", "true"));
                if (wsSwitch)
                {
                    // The default is 61232, overridden by WsPort; this follows the same steps as
                    // the wss block.
                    var port = 61232;

                    var tmp = ConfigHelper.GetConfig(ConfigItem.Setting, "App/WebSocket/WsPort");

                    if (tmp != null)
                    {
                        port = Convert.ToInt32(tmp);
                    }

                    try
                    {
                        var ts = new TCPServer(Protocol.Ws, port, typeof(WebSocketHandler));
                        ts.Start();
                        pw.AddInfo(string.Format("正在{0}端口开启ws服务...", port));

                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "WebSocket服务(ws协议)启动中,正在启动" + port + "端口...");
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "WebSocket服务(ws协议)启动中,正在启动" + port + "端口,启动出错...", ex);

                        CheckProcesses(port, displayName);
                    }

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "测试连接情况:");
                    Thread.Sleep(500);

                    WebSocketTester ws = null;

                    try
                    {
                        ws = new WebSocketTester(pw, "127.0.0.1", port, false);
                        ws.Start();
                    }
                    catch (Exception ex1)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "检测失败" + ex1.Message, ex1);
                        pw.AddInfo("检测失败!" + ex1.Message, true);

                        if (ws != null)
                        {
                            ws.Close();
                        }
                    }

                    var th = new Thread(WebSocketTestFall) { IsBackground = true };

                    th.Start(pw);
                }
            }
        }

        /// <summary>
        /// Runs only after a server failed to start. If CheckMainProcesses is empty, it returns and
        /// startup continues. Otherwise it always exits, silently or after a message box.
        /// </summary>
        private static void CheckProcesses(int port, string displayName)
        {
            string checkMainProcess = ConfigHelper.GetConfig(ConfigItem.None,
                "CheckMainProcesses");
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                "获取配置CheckMainProcesses=" + checkMainProcess);
            if(!string.IsNullOrEmpty(checkMainProcess))
            {
                string[] arr = checkMainProcess.Split(',');
                int len = arr.Length;
                // Doubles the list so every name is also checked with ".vshost" added. For
                // example, "A,B" becomes A, B, A.vshost and B.vshost.
                Array.Resize(ref arr, len * 2);
                for (int i = 0; i < len; i++)
                    arr[len + i] = arr[i] + ".vshost";
                int count = 0;
                foreach (var checkProcessName in arr)
                {
                    Process[] pp =
                        Process.GetProcessesByName(checkProcessName);
                    if(pp != null && pp.Length > 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "找到进程checkMainProcess=" +
                            checkProcessName +
                            " ,进程数目=" + pp.Length + " ,退出.");
                        count += pp.Length;
                    }
                }

                // Two or more matching processes count as a duplicate start and exit silently. For
                // example, one A plus one A.vshost makes 2. Fewer than two shows a busy-port
                // message before exiting.
                if (count >= 2)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "端口" + port +
                            "被占用,并且存在" + count +"个进程,应该是进程启重复了,或者内外公网版本控件安装重复了,直接退出运行.");
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    MessageBox.Show("端口" + port + "被占用,可能是服务重复运行,否则请联系系统管理员.",
                        displayName + " 错误:");
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Polls bSuccess once a second, at most 30 times, and stops early once it becomes true.
        /// bSuccess is set outside this code.
        /// </summary>
        private static void WebSocketTestFall(object o)
        {
            var pw = (PopupWindow)o;

            for (var k = 0; k < 30 && !pw.bSuccess; k++)
            {
                Thread.Sleep(1000);
            }

            if (!pw.bSuccess)
            {
                pw.AddInfo("启动失败!", true);
            }
        }

        /// <summary>
        /// With null args and no error, createInfo puts the greeting under "infos". The reply is
        /// {_id:0, _method:"open", _status:"00", _args:{Result:true, Data:[{infos:[...]}],
        /// Error:[]}}.
        /// </summary>
        protected override void OnOpen()
        {
            var data = createInfo(0, "open", "00", null, false, "握手成功");
            var returnJson = JsonConvert.SerializeObject(data);
            SendMessage(returnJson);

            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "返回:" + returnJson);
        }

        protected override void OnClose()
        {
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "连接关闭.");
        }

        protected override void OnTextMessage(string message)
        {
            // Messages longer than 8182 characters are logged without their text; this limit
            // affects logging only.
            if (message != null && message.Length > 8182)
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "收到消息:消息太大,暂不输出...");
            }
            else
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "收到消息:" + message);
            }

            // Routing is by prefix only: "{" is a whole request and "BLOCKTXT" is one chunk. Any
            // other text is logged and gets no reply.
            if (message.StartsWith("{")) //未分块
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "数据不分块.");
                HandleMessage(message);
            }
            else if (message.StartsWith("BLOCKTXT"))//分块了
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "数据分块.");
                // Chunks with the same key go to one collector, and a new key creates one.
                var key = DataBlocks.GetKey(message);

                DataBlocks blocks = null;

                if (blocksMap.ContainsKey(key))
                {
                    blocks = blocksMap[key];
                }
                else
                {
                    blocks = new DataBlocks();
                    blocksMap.Add(key, blocks);
                }

                // 0 means this block passed validation; any other value marks the reply for this
                // block as an error and goes into _status.
                var validResult = blocks.AddData(message);

                var nextNum = blocks.NextBlockNum();

                var infoMap = new Dictionary<string, object>();
                // When no further block is expected (nextNum 0), the guid is the key without its
                // first four characters. Otherwise it comes from the collector.
                infoMap.Add("guid", nextNum == 0 ? key.Substring(4) : blocks.GetGuid());

                // infoMap goes into Data by reference, so the "finish" and "next" entries added
                // below still appear when blockInfo is serialized.
                var blockInfo = createInfo(nextNum, "_nextBlock", validResult + "", infoMap, validResult != 0,
                    validResult == 0 ? new[] { "本区块传输正确." } : new[] { "当前区块数据校验失败!", "Err:Base30010" });

                // While blocks remain, the reply asks for block nextNum and the data is not
                // handled yet.
                if (blocks.HasNext())
                {
                    infoMap.Add("finish", false);
                    infoMap.Add("next", nextNum);
                    var returnJson = JsonConvert.SerializeObject(blockInfo);
                    SendMessage(returnJson);
                }
                else
                {
                    // The last block's acknowledgement is sent before the whole payload is
                    // checked, so a failed check produces a second reply.
                    infoMap.Add("finish", true);
                    var returnJson = JsonConvert.SerializeObject(blockInfo);
                    SendMessage(returnJson);

                    var checkResult = blocks.Check();

                    if (checkResult == 0)
                    {
                        // The entry is removed before handling, so the same key can start a new
                        // transfer. Exceptions from HandleMessage are caught here, but on the
                        // unchunked path above they go to the caller.
                        var realMsg = blocks.GetData();
                        if (blocksMap.ContainsKey(key))
                        {
                            blocksMap.Remove(key);
                        }
                        try
                        {
                            HandleMessage(realMsg);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteErrLog(MethodBase.GetCurrentMethod(), "系统发生了内部错误!" + ex.Message, ex);
                        }
                    }
                    else
                    {
                        // The id -1 is clamped to 0 by createInfo.
                        var errInfo = createInfo(-1, "_nextBlock", checkResult + "", null, true, new[] { "数据最终校验失败!", "Err:Base30010" });
                        returnJson = JsonConvert.SerializeObject(errInfo);
                        SendMessage(returnJson);
                    }
                }
            }

        }

        /// <summary>
        /// Parses the request, requires "_method", tries the configured handlers in FileList order,
        /// and falls back to built-in commands. Each path sends at most one reply.
        /// </summary>
        private void HandleMessage(string message)
        {
            Dictionary<String, Object> json = null;

            if (message != null && message.Length > 8182)
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "message=消息太大,暂不输出...");
            }
            else
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "message=" + message);
            }

            try
            {
                // If parsing fails, the reply quotes the raw text and the parser message under
                // Err:Base30200, then stops.
                json = JSON.decode<Dictionary<String, Object>>(message);
            }
            catch (Exception ex)
            {
                var errInfo = createInfo(0, "postdata", "00", null, true,
                    String.Format("错误的数据格式:{0}不是有效的JSON.", message), "Err:Base30200", ex.Message);
                var errJson = JsonConvert.SerializeObject(errInfo);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "returnJson=" + errJson, ex);
                SendMessage(errJson);

                return;

            }

            // A request without "_method" is answered with id 0, because _id is not read yet.
            if (!json.ContainsKey("_method")
            )
            {
                var returnInfo = createInfo(0, "postdata", "00", null, true, "未知的数据处理方法...",
                    "Err:Base60005");
                var retrunJson = JsonConvert.SerializeObject(returnInfo);
                SendMessage(retrunJson);

                return;
            }

            // A null "_method" becomes an empty string, which reaches the default branch unless a
            // handler key is itself empty.
            var options = json["_method"] == null ? "" : json["_method"].ToString();

            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "options=" + options);


            // Settings are loaded again for every request. When they are null, the error is only
            // logged and the client gets no reply.
            var setting = HandlerSetting.Load();
            if (setting == null)
            {
                var ex = new Exception("请检查" + HandlerSetting.ConfigPath + "配置文件!");

                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "请检查" + HandlerSetting.ConfigPath + "配置文件!", ex);
                return;
            }


            #region 处理配置文件中的类相应操作数据

            // The first handler whose Key is a prefix of the lowercased method wins, so keys need
            // lowercase text to match. For example, key "sign." with method "Sign.DoWork" matches,
            // and methodName becomes "DoWork".
            foreach (var handler in setting.FileList)
            {
                if (options.ToLower().StartsWith(handler.Key))
                {
                    // Cuts from the original-case options, so the method name keeps its case for
                    // GetMethod.
                    var methodName = options.Substring(handler.Key.Length, options.Length - handler.Key.Length);

                    Assembly ass;

                    try
                    {
                        ass = Assembly.Load(handler.AssemblyString);
                    }
                    catch (Exception ex)
                    {
                        var errInfo = "内部错误,dll库" + handler.AssemblyString + "加载错误.";
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "" + errInfo, ex);
                        // Convert.ToInt32 turns a null "_id" into 0; a request without the "_id"
                        // key throws when this lookup runs.
                        Dictionary<string, object> returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00",
                            null, true, errInfo, "Err:Base60005");
                        string retrunJson = JsonConvert.SerializeObject(returnInfo);
                        SendMessage(retrunJson);
                        return;
                    }


                    var handlerType = ass.GetType(handler.Type);
                    if (handlerType == null)
                    {
                        var errInfo = "内部错误," + handler.Type + "类加载错误.";
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), " " + errInfo);
                        Dictionary<string, object> returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00",
                            null, true, errInfo, "Err:Base60005");
                        string retrunJson = JsonConvert.SerializeObject(returnInfo);
                        SendMessage(retrunJson);
                        return;
                    }

                    // "GetVersions" is answered for every handler from assembly metadata, without
                    // calling the handler type. The match is case-sensitive.
                    if ("GetVersions".Equals(methodName))
                    {
                        var vi = FileVersionInfo.GetVersionInfo(ass.Location);
                        var retmp = new ResultType();
                        retmp.Result = true;
                        var retmpData = new Dictionary<String, String>();
                        retmpData.Add("AssemblyVer", ass.GetName().Version.ToString());
                        retmpData.Add("AssemblyFileVer", vi.ProductVersion);
                        retmpData.Add("ModuleName", ass.ManifestModule.Name);
                        retmp.addData(retmpData);

                        Dictionary<string, object> returnInfo1 = createInfo(Convert.ToInt32(json["_id"]), options,
                            "00", retmp, false, null);
                        string returnJson1 = JsonConvert.SerializeObject(returnInfo1);
                        SendMessage(returnJson1);

                        return;
                    }

                    // GetMethod finds public methods only, and it throws when the name is
                    // overloaded.
                    var invokeMethod = handlerType.GetMethod(methodName);
                    if (invokeMethod == null)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "未知的数据处理方法:" + methodName);
                        Dictionary<string, object> returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00",
                            null, true, "未知的数据处理方法:" + methodName, "Err:Base60005");
                        string retrunJson = JsonConvert.SerializeObject(returnInfo);
                        SendMessage(retrunJson);
                        return;
                    }

                    // A form named in InitialFormAttr is created on the UI thread once per
                    // methodName and kept hidden in FormStaticCache. The one-element object array
                    // supplies the single null argument of the Action.
                    var initAttribute = (InitialFormAttr)Attribute.GetCustomAttribute(invokeMethod, typeof(InitialFormAttr));

                    if (initAttribute != null && !FormStaticCache.HasForm(methodName))
                    {
                        var formType = initAttribute.FormType;
                        FormStaticCache.mainForm.Invoke(new Action<object>((o) =>
                        {
                            var f = (Form)Activator.CreateInstance(formType);
                            f.Hide();
                            FormStaticCache.PutForm(methodName, f);
                        }), new object[1]);
                    }

                    // At most one argument is passed: string "args" are decoded into a dictionary,
                    // and any other value is passed as it is. A parameter count that does not
                    // match throws inside Invoke and is reported below.
                    var args = new List<Object>();
                    if (json.ContainsKey("args"))
                    {
                        if (json["args"] is string) //可能会是一个json
                        {
                            var argMap = JSON.decode<Dictionary<String, Object>>(Convert.ToString(json["args"]));
                            args.Add(argMap);
                        }
                        else
                        {
                            args.Add(json["args"]);
                        }
                    }

                    // With AutoShowForm, the cached form is shown before the method runs. A public
                    // field "neverShowCheckBox" that is checked suppresses the display.
                    if (initAttribute != null && initAttribute.AutoShowForm && FormStaticCache.HasForm(methodName))
                    {
                        FormStaticCache.mainForm.Invoke(new MethodInvoker(() =>
                        {
                            var f = FormStaticCache.GetForm(methodName);
                            var nc = initAttribute.FormType.GetField("neverShowCheckBox");
                            if (nc != null)
                            {
                                var ncc = (CheckBox)nc.GetValue(f);
                                if (!ncc.Checked)
                                {
                                    f.Show();
                                }
                            }
                            else
                            {
                                f.Show();
                            }
                        })); //触发auto_show
                    }

                    try
                    {
                        // A null target means only static methods can succeed. The return value is
                        // shaped by createInfo: a Result/Data/Error dictionary is kept, a
                        // ResultType is converted, and anything else is wrapped.
                        var ret = invokeMethod.Invoke(null, args.ToArray());

                        var returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00", ret, false, null);
                        var returnJson = JsonConvert.SerializeObject(returnInfo);
                        SendMessage(returnJson);
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                            "调用[" + methodName + "]方法发生未被内部捕获到的错误:" + ex.Message, ex);

                        var returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true,
                            "调用[" + methodName + "]方法发生内部错误:" + ex.Message, "Err:Base60000");
                        var returnJson = JsonConvert.SerializeObject(returnInfo);
                        SendMessage(returnJson);
                    }


                    // Once a handler key matches, the request never reaches the built-in commands,
                    // even if that handler failed.
                    return;
                }
            }

            #endregion 处理配置文件中的类相应操作数据

            #region 处理本身的操作数据

            // Built-in commands are matched without regard to case.
            switch (options.ToLower())
            {
                case "echo":
                    Dictionary<string, object> returnInfo = null;
                    string returnJsonInfo = null;

                    // Echo sends back the original request text unchanged, not a createInfo
                    // envelope.
                    SendMessage(message);
                    break;
                case "log":
                    // Writes the whole raw request to the client log and sends no reply.
                    cliLog.WriteInfoLog(MethodBase.GetCurrentMethod(), "options=log" + message);
                    break;
                case "ver": //获取证书版本
                    returnJsonInfo = Ver(json, options);
                    // Ver always returns text; the check matters for Update, which can return
                    // null.
                    if (returnJsonInfo != null && !String.Empty.Equals(returnJsonInfo))
                        SendMessage(returnJsonInfo);
                    break;
                case "update": //更新
                    returnJsonInfo = Update(json, options);
                    if (returnJsonInfo != null && !String.Empty.Equals(returnJsonInfo))
                        SendMessage(returnJsonInfo);
                    break;
                case "fullupdate": //全覆盖更新
                    returnJsonInfo = FullUpdate(json, options);
                    if (returnJsonInfo != null && !String.Empty.Equals(returnJsonInfo))
                        SendMessage(returnJsonInfo);
                    break;
                case "getfilepath": //获取真实的文件路径
                    returnJsonInfo = GetPath(json, options);
                    if (returnJsonInfo != null && !String.Empty.Equals(returnJsonInfo))
                        SendMessage(returnJsonInfo);
                    break;
                case "info": //显示提示窗口(用于显示某些需要等待的操作)
                    // Info always returns an envelope, so no check is needed before sending.
                    returnJsonInfo = Info(json, options);
                    SendMessage(returnJsonInfo);
                    break;
                default:

                    // Unknown commands are answered with Err:Base60005 under the request's _id.
                    returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true,
                        "未知的数据处理方法...", "Err:Base60005");
                    returnJsonInfo = JsonConvert.SerializeObject(returnInfo);
                    SendMessage(returnJsonInfo);
                    break;
            }

            #endregion 处理本身的操作数据
        }

        /// <summary>
        /// Result is true whenever a version value exists, even an empty one; only null gives
        /// Err:Base60006.
        /// </summary>
        private string Ver(Dictionary<string, object> json, string options)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "获取安装包版本:json=" + JsonConvert.SerializeObject(json));

            var version = RegUtil.GetInstallerVer();

            var rt = new ResultType();
            rt.Result = (version != null);

            if (rt.Result)
            {
                var data = new Dictionary<string, string>();
                data.Add("Ver", version);
                rt.addData(data);
            }
            else
            {
                rt.addError("未找到客户端组件安装信息!");
                rt.addError("Err:Base60006");
            }


            var info = createInfo(Convert.ToInt32(json["_id"]), options, "00", rt, !rt.Result, null);

            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// 等待提示: args 的 text 显示在启动提示窗口中, action 为 hide 时隐藏该窗口.
        /// </summary>
        private String Info(Dictionary<string, object> json, string options)
        {
            // String args are decoded, other args must already be a dictionary, and missing args
            // become an empty one.
            var args = json.ContainsKey("args") && json["args"] is string
                ? JSON.decode<Dictionary<String, Object>>(Convert.ToString(json["args"]))
                : json.ContainsKey("args") ? (Dictionary<String, Object>)json["args"] : new Dictionary<String, Object>();

            // Any action other than exactly "hide", including the default "show", makes the
            // waiting window visible.
            var action = args.ContainsKey("action") ? Convert.ToString(args["action"]) : "show";

            popupWindow.ShowWaiting(args.ContainsKey("text") ? Convert.ToString(args["text"]) : "", !"hide".Equals(action));

            // The reply echoes the action as {Data:[{action:...}]}.
            var info = createInfo(Convert.ToInt32(json["_id"]), options, "00", new Dictionary<String, Object> { { "action", action } }, false, null);
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// Resolves a relative "file" argument inside the base directory. Missing args or a missing
        /// "file" give Err:Base50000; a file that is absent or outside the base directory gives
        /// Err:Base60001.
        /// </summary>
        private String GetPath(Dictionary<string, object> json, string options)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "获取文件路径:json=" + JsonConvert.SerializeObject(json));

            Dictionary<String, Object> args = null;

            if (json.ContainsKey("args") && json["args"] is string)
            {
                args = JSON.decode<Dictionary<String, Object>>(Convert.ToString(json["args"]));
            }
            else if (json.ContainsKey("args"))
            {
                args = (Dictionary<String, Object>)json["args"];
            }

            if (args != null)
            {
                if (args.ContainsKey("file"))
                {
                    var file = Convert.ToString(args["file"]);

                    // FileInfo normalizes the joined path. For example, "..\x.txt" resolves above
                    // the base directory and fails the check below.
                    var f = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + file);

                    if (IsUnderBaseDirectory(f) && f.Exists)
                    {
                        var rt = new ResultType();
                        rt.Result = true;
                        rt.addData(f.FullName);
                        var info = createInfo(Convert.ToInt32(json["_id"]), options, "00", rt, false, null);
                        return JsonConvert.SerializeObject(info);
                    }
                    else
                    {
                        var info = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true, "未找到文件" + file + "!", "Err:Base60001");
                        return JsonConvert.SerializeObject(info);
                    }
                }
                else
                {
                    var info = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true, "参数获取失败,args中必须要包含必要的参数:file!", "Err:Base50000");
                    return JsonConvert.SerializeObject(info);
                }
            }
            else
            {
                var info = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true, "参数获取失败,args中必须要包含必要的参数:file!", "Err:Base50000");
                return JsonConvert.SerializeObject(info);
            }
        }

        /// <summary>
        /// Adding the trailing separator stops a sibling folder with the same prefix from matching.
        /// For example, base "C:\App\" does not match "C:\AppData\f". The comparison ignores case.
        /// </summary>
        private static bool IsUnderBaseDirectory(FileInfo f)
        {
            var baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            return f.FullName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Starts "&lt;FullUpdateProcess&gt;.exe" from the base directory. The success reply only
        /// means that Process.Start did not throw.
        /// </summary>
        private String FullUpdate(Dictionary<string, object> json, string options)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                "全量更新:json=" + JsonConvert.SerializeObject(json));


            var process = ConfigHelper.GetConfig(ConfigItem.None, "FullUpdateProcess");

            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                "全量更新,进程名称:=" + process);
            var updateProcess = FileUtils.FormatPath(new[] { AppDomain.CurrentDomain.BaseDirectory, process + ".exe" });
            try
            {
                Process.Start(updateProcess);


                var rt = new ResultType();
                rt.Result = true;
                rt.addData("更新程序启动成功.");
                var returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00", rt, false, null);
                var returnJson = JsonConvert.SerializeObject(returnInfo);

                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), returnJson);

                return returnJson;
            }
            catch (Exception ex)
            {
                var returnInfo = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true, "检查更新失败...", "Err:Base60020");
                var returnJson = JsonConvert.SerializeObject(returnInfo);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), returnJson, ex);
                return returnJson;
            }
        }

        /// <summary>
        /// needUpdate returns a number: above 0 means an update is needed, below 0 means the check
        /// failed, and 0 means up to date. A null return tells the caller to send nothing.
        /// </summary>
        private String Update(Dictionary<string, object> json, string options)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "更新:json=" + JsonConvert.SerializeObject(json));

            var updater = new Updater();
            var needUpdates = new List<string>();

            var result = updater.needUpdate(out needUpdates);

            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "更新:needUpdateFlag=" + result);

            if (result > 0)
            {
                //需要更新

                var updaterUpdateFlag = updater.updateUpdater(needUpdates);

                // The updater has to update itself before it can run; if that fails, the client
                // gets Err:Base60020.
                if (!updaterUpdateFlag)
                {
                    var inf = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true, "自动更新程序自身升级失败,请稍后继续!", "Err:Base60020");
                    return JsonConvert.SerializeObject(inf);
                }
                else
                {
                    // Starts the updater from the base directory with "-name" and this
                    // executable's file name. The process then exits, so the client gets no reply.
                    var nowPath = AppDomain.CurrentDomain.BaseDirectory;
                    var name = Path.GetFileName(Application.ExecutablePath);

                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "需要更新:TelraLia.Pub.AutoUpdate.Updater.exe -name " + name);

                    //开始自动更新
                    var uploadSimulator = Process.Start(new ProcessStartInfo()
                    {
                        WorkingDirectory = nowPath,
                        FileName = nowPath + "TelraLia.Pub.AutoUpdate.Updater.exe",
                        Arguments = "-name " + name,
                    });

                    // If Process.Start returns null, execution falls through to the final return
                    // null and no reply is sent.
                    if (uploadSimulator != null)
                    {
                        Environment.Exit(0);
                    }
                }
            }
            else if (result < 0)
            {
                var displayName = ConfigHelper.GetConfig(ConfigItem.App, "App/DisplayName");

                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "更新检查失败:needUpdateFlag=" + result);

                // Only -1 shows a message box and returns an error reply; other negative values
                // return null with no reply.
                if (result == -1)
                {
                    var msg = "检查自动更新失败!";
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "更新检查失败:needUpdateFlag=" + result + " ,msg=" + msg);
                    MessageBox.Show(msg, displayName + " 错误:");
                    var inf = createInfo(Convert.ToInt32(json["_id"]), options, "00", null, true, msg, "Err:Base60020");
                    return JsonConvert.SerializeObject(inf);
                }
            }
            else
            {
                string msg = "组件已是最新版!";
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                    "组件已是最新版:needUpdateFlag=" + result + " ,msg=" + msg);

                var rt = new ResultType();
                rt.Result = true;
                rt.addData(msg);

                var inf = createInfo(Convert.ToInt32(json["_id"]), options, "00", rt, false, null);
                return JsonConvert.SerializeObject(inf);
            }
            // Reached only on the update and unhandled-failure paths, which send nothing.
            return null;
        }

        /// <summary>
        /// Builds the reply envelope {_id, _method, _status, _args}. _args always ends up with
        /// Result, Data and Error, taken from args as given, converted from a ResultType, or built
        /// here from bErr and msg.
        /// </summary>
        private Dictionary<String, Object> createInfo(int id, string method, string status, Object args, bool bErr,
            params string[] msg)
        {
            //information = { _id: "0", _method: "open", _status: "00", _args: null};
            //data = { _id: "2", _method: "info", _status: "00", _args: { Result: true, Data: { action: "hide" }, Error: [] }};

            var information = new Dictionary<string, Object>();
            // Negative ids, such as the -1 for a failed final chunk check, are sent as 0.
            information.Add("_id", id < 0 ? 0 : id);
            information.Add("_method", method);
            information.Add("_status", status);

            var argsMap = args as Dictionary<String, Object>;
            // A dictionary that already has Result, Data and Error is used as _args exactly as
            // given.
            if (argsMap != null && argsMap.ContainsKey("Result") && argsMap.ContainsKey("Data") && argsMap.ContainsKey("Error"))
            {
                information.Add("_args", args);
            }
            else if (args is ResultType)
            {
                // A ResultType is serialized and parsed back, so its _args keys follow its own
                // JSON form.
                information.Add("_args", JSON.decode<Dictionary<String, Object>>(JsonConvert.SerializeObject(args, Formatting.Indented)));
            }
            else
            {

                // Any other value, including null as an empty dictionary, is wrapped: Result =
                // !bErr and Data = a one-element array holding args.
                if (args == null)
                    args = new Dictionary<string, object>();

                var arg = new Dictionary<string, Object>();
                arg.Add("Result", !bErr);
                arg.Add("Data", new object[1] { args });

                // On error, the msg strings become the Error list, for example [message,
                // "Err:Base60005"].
                if (bErr)
                {
                    arg.Add("Error", msg != null || msg != null ? (object)msg : new object[] { msg });
                }
                else
                {
                    // On success, only an empty dictionary receives msg under "infos", as in
                    // OnOpen. With a non-empty dictionary or another type, msg is not used.
                    var m = args as Dictionary<String, Object>;
                    if (m != null && m.Count == 0)
                    {
                        m.Add("infos", msg);
                    }

                    // A successful reply always carries an empty Error array.
                    arg.Add("Error", new string[] { });
                }

                information.Add("_args", arg);
            }

            return information;
        }
    }
}
