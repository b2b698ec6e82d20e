/*
 * Serves code tables as dynamic members: a name such as "Area" or "Area@xyz" maps to an XML file
 * under data/codetable/<system>/, and the table's rows come back as an element sequence. Before
 * any table is read, a version map is loaded once into static state, from the server or from its
 * saved copy paramInfo.xml. A local file is used when the map does not list the table or when the
 * file's VersionTime matches the map; otherwise the table is fetched again, cached and written
 * back. Row values are GZip-compressed on disk and decompressed in memory. The static caches are
 * shared by all instances under one lock, and the Query overloads bypass them to ask the server
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Practices.Prism.Logging;
using Newtonsoft.Json.Linq;
using MITEVEX.Common.Helper;
using MITEVEX.Interface;

namespace MITEVEX.Module.Core
{
    /// <summary>
    /// 这是一个独立资料类（弱类型）
    /// 多代理客户端模块资料读取类
    /// 系统资讯，联系方式，展会资讯等均是以一个表格形式读取然后通过绑定资料視圖之类的形势加载的方式
    /// 系统資料使用的已经不是传统的强类型（例如原代理项目中的DataLayerModuleProxy,DataLayerModuleWHat）
    /// 因此需要设计一个以弱类型实现的动态数据类库.
    /// </summary>
    [Export("CodeTable", typeof(CodeTable))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CodeTable : DynamicObject
    {
        /// <summary>
        /// Filled by MEF property import after construction, so it cannot be used in the
        /// constructor; every server call in this class goes through it.
        /// </summary>
        [Import("CommunicationService", typeof(ICommunicationService))]
        private ICommunicationService CommunicationService { get; set; }

        private readonly ILoggerFacade _Logger;

        [ImportingConstructor]
        public CodeTable(ILoggerFacade logger)
        {
            _Logger = logger;
        }

        /// <summary>
        /// 默认是PAR系统下的表格
        /// </summary>
        private string _DefaultSystemId
        {
            get { return "par"; }
        }

        /// <summary>
        /// 空数据源
        /// </summary>
        private IEnumerable<XElement> EmptyDataSource
        {
            get { return XElement.Parse("<Root></Root>").Elements(); }
        }

        /// <summary>
        /// Static map from table name (synNm) to its server version string; it is null until
        /// InitializeParamInfo runs and is then never rebuilt for the life of the process, even if
        /// it came back empty.
        /// </summary>
        private static Dictionary<string, string> dicParamInfo = null;

        /// <summary>
        /// Static memory cache keyed by full table file path, holding decompressed tables; entries
        /// are returned directly, not copied, so every caller shares one XElement per table.
        /// </summary>
        private static Dictionary<string, XElement> dicParamData = new Dictionary<string, XElement>();

        /// <summary>
        /// Guards the one-time build of dicParamInfo and all dicParamData access, which only
        /// happens inside LoadLastVersionCodeTable.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// 程序根目錄
        /// </summary>
        private string _RootFolder
        {
            get
            {
                var rootFolder = typeof(CodeTable).Assembly.Location;
                // Cuts the assembly path at the first "modules" in any case, e.g.
                // C:\App\Modules\Core.dll becomes C:\App\; if the path has no "modules", IndexOf
                // gives -1 and Remove throws.
                return rootFolder.Remove(rootFolder.IndexOf("modules", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// 获取CodeTable的存储目录
        /// </summary>
        private string _CodeTableFolder
        {
            get { return Path.Combine(_RootFolder, "data", "codetable"); }
        }

        /// <summary>
        /// 获取参数信息文件所在路径
        /// </summary>
        private string _ParamInfoFilePath
        {
            get { return Path.Combine(_CodeTableFolder, "paramInfo.xml"); }
        }


        /// <summary>
        /// 处理类的成员
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private object GetMemberValue(string name)
        {
            // Unlike TryGetMember, this reads the table file as stored, with no version check,
            // memory cache or decompression, and falls back to a live server query when the file
            // is missing; a parse failure is logged and gives null.
            object value = null;
            string[] tables = name.Split('@');

            string syscade = _DefaultSystemId;
            string table = tables[0];
            if (tables.Length > 1)
            {
                syscade = tables[1];
            }

            string codetableFilePath = Path.Combine(_CodeTableFolder,
                syscade, table + ".xml");
            if (File.Exists(codetableFilePath))
            {
                try
                {
                    value = XElement.Parse(File.ReadAllText(codetableFilePath)).Elements();
                }
                catch (Exception e)
                {
                    _Logger.Log(e.ToString(), Category.Exception, Priority.High);
                    value = null;
                }
            }
            else
            {
                value = this.Query(syscade, name, string.Empty);
            }

            return value;
        }

        /// <summary>
        /// 编码或解码XML数据
        /// </summary>
        /// <param name="xmlData">需要编码或解码的XML数据</param>
        /// <param name="isEncode">真表示编码否则为解码</param>
        private void EncodeOrDecodeXmlData(XElement xmlData, bool isEncode)
        {
            // Only the direct child elements of each top-level "Node" are rewritten, in place,
            // e.g. in <Node><Code>01</Code></Node> only Code's text changes; VersionTime and
            // anything else outside "Node" keep their text.
            var nodes = xmlData.Elements("Node");
            if (nodes == null || nodes.Count() == 0)
            {
                return;
            }
            foreach (var node in nodes)
            {
                if (node.HasElements)
                {
                    foreach (var element in node.Elements())
                    {
                        if (isEncode)
                        {
                            element.SetValue(ZipHelper.GZipCompressString(element.Value));
                        }
                        else
                        {
                            element.SetValue(ZipHelper.GZipDecompressString(element.Value));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 加载代码表的最新版本
        /// </summary>
        /// <param name="tableFilePath">表格文件路径</param>
        /// <param name="tableName">表格名称</param>
        /// <returns></returns>
        private XElement LoadLastVersionCodeTable(string tableFilePath, string tableName)
        {

            // InitializeParamInfo always returns true, so this never stops the load; its effect is
            // to fetch the version map on the first table access.
            if (!InitializeParamInfo())
            {
                return null;
            }

            // Everything below, including the network fetch and file write, runs under the shared
            // lock, so one slow download blocks every other table load.
            lock (syncObject)
            {
                //如果该文件不存在
                if (!File.Exists(tableFilePath))
                {
                    // File existence is checked before the memory cache, so deleting a table file
                    // forces a new download even when the table is cached.
                    return GetAndSaveCodeTable(tableFilePath, tableName);
                }

                //如果内存中已经缓存了
                if (dicParamData.ContainsKey(tableFilePath))
                {
                    return dicParamData[tableFilePath];
                }

                XElement result = null;
                try
                {
                    result = XElement.Parse(File.ReadAllText(tableFilePath));
                }
                catch (Exception e)
                {
                    _Logger.Log(e.ToString(), Category.Exception, Priority.High);
                }

                if (result != null)
                {
                    //如果参数信息中没有该表格
                    if (!dicParamInfo.ContainsKey(tableName))
                    {
                        // A table the version map does not list is trusted as it is on disk, with
                        // no version check.
                        EncodeOrDecodeXmlData(result, false);
                        dicParamData[tableFilePath] = result;
                        return result;
                    }
                    //如果参数信息中存在这个表格
                    else
                    {
                        string paramVersion = dicParamInfo[tableName];
                        if (result.Element("VersionTime") != null)
                        {
                            // Plain string comparison, e.g. map "v2" against file "v1" fails and
                            // the table is downloaded again; a null map version never equals
                            // element text, so such a table is always refetched.
                            if (result.Element("VersionTime").Value == paramVersion)
                            {
                                EncodeOrDecodeXmlData(result, false);
                                dicParamData[tableFilePath] = result;
                                return result;
                            }
                        }
                    }
                }

                // Reached when the file failed to parse, lacks VersionTime, or holds a different
                // version.
                return GetAndSaveCodeTable(tableFilePath, tableName);
            }
        }


        /// <summary>
        /// 获取并将代码表保存到本地
        /// </summary>
        /// <param name="tableFilePath">代码表所在路径</param>
        /// <param name="tableName">表格名称</param>
        /// <returns></returns>
        private XElement GetAndSaveCodeTable(string tableFilePath, string tableName)
        {
            try
            {
                var jarray = CommunicationService.Send<JArray>(_DefaultSystemId, "SW.Parameter.RealTimeQuery", new
                {
                    tableName = tableName,
                    pageNum = 1,
                    rowNum = 10000
                });

                if (jarray != null)
                {
                    // A null conversion returns null before anything is cached or written.
                    string xmlString = Microsoft.SW.Common.JsonUtility.JsonHelper.ConvertJArrayToXml(jarray.ToString());
                    if (xmlString == null)
                    {
                        return null;
                    }
                    XElement result = XElement.Parse(xmlString);
                    // The caller and the cache get the uncompressed tree; only the clone is
                    // compressed and saved, so memory and disk differ in encoding.
                    dicParamData[tableFilePath] = result;

                    var cloneResult = UCXmlHelper.Clone(result);
                    EncodeOrDecodeXmlData(cloneResult, true);

                    XElement xmlVersion = new XElement("VersionTime", "");
                    // VersionTime goes first in the saved file only, holding the map's version, or
                    // "" when the table is unlisted or its version is null;
                    // LoadLastVersionCodeTable compares it on a later load.
                    cloneResult.AddFirst(xmlVersion);
                    if (dicParamInfo.ContainsKey(tableName))
                    {
                        xmlVersion.SetValue(dicParamInfo[tableName] ?? "");
                    }

                    // A failure here or in Save is caught below and returns null, while the cache
                    // entry set above stays.
                    Directory.CreateDirectory(Path.GetDirectoryName(tableFilePath));
                    cloneResult.Save(tableFilePath);
                    return result;
                }
            }
            catch (Exception e)
            {
                _Logger.Log(e.ToString(), Category.Exception, Priority.High);
            }

            return null;
        }

        /// <summary>
        /// 获取并保存参数信息
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetAndSaveParamInfo()
        {
            // This map is returned on every path, so callers always get a non-null result; after a
            // caught failure it holds whatever entries were added before it.
            Dictionary<string, string> info = new Dictionary<string, string>();
            try
            {
                JArray jarray = null;
                try
                {
                    jarray = this.CommunicationService.Send<JArray>(_DefaultSystemId, "SW.ParameterInfo", new
                    {
                        versionTime = "",
                    });
                }
                catch (Exception e)
                {
                    _Logger.Log(e.ToString(), Category.Exception, Priority.High);
                }

                // An empty, null or failed server answer falls back to the last saved
                // paramInfo.xml. With no usable file, the result is an empty map, and then every
                // table with a local file is served from disk unchecked.
                if (jarray == null || jarray.Count == 0)
                {
                    if (!File.Exists(_ParamInfoFilePath))
                    {
                        return info;
                    }
                    string localInfo = File.ReadAllText(_ParamInfoFilePath, Encoding.UTF8);

                    if (string.IsNullOrEmpty(localInfo))
                    {
                        return info;
                    }
                    var localNodes = XElement.Parse(localInfo).Elements("Node");
                    if (localNodes == null || localNodes.Count() == 0)
                    {
                        return info;
                    }

                    foreach (var node in localNodes)
                    {
                        // Each saved Node needs synNm and versionTime elements; a missing element
                        // or a repeated synNm throws, and the outer catch returns the entries read
                        // so far.
                        info.Add(node.Element("synNm").Value, node.Element("versionTime").Value);
                    }
                    return info;
                }


                foreach (var token in jarray)
                {
                    // A missing versionTime gives a null version; a repeated synNm throws here,
                    // before paramInfo.xml is written.
                    info.Add(token["synNm"].ToString(), token["versionTime"]?.ToString());
                }

                // The reply is saved only after the whole map was built, so the fallback file
                // always holds a server list that loaded without error.
                string paramInfoString = Microsoft.SW.Common.JsonUtility.JsonHelper.ConvertJArrayToXml(jarray.ToString());
                Directory.CreateDirectory(_CodeTableFolder);
                File.WriteAllText(_ParamInfoFilePath, paramInfoString, Encoding.UTF8);
            }
            catch (Exception e)
            {
                _Logger.Log(e.ToString(), Category.Exception, Priority.High);
            }

            return info;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // The member name takes the form "table@system", for example "Area@xyz" reads
            // data/codetable/xyz/Area.xml. With no "@", the system defaults to "par". Tables are
            // cached by their file, so the same table under two systems has two cache entries.
            string[] tables = binder.Name.Split('@');

            string syscade = _DefaultSystemId;
            string table = tables[0];
            if (tables.Length > 1)
            {
                syscade = tables[1];
            }

            string codetableFilePath = Path.Combine(_CodeTableFolder,
                syscade, table + ".xml");

            // Same naming, path and version-checked loading as GetMemeberValueByKey.
            var root = LoadLastVersionCodeTable(codetableFilePath, table);
            if (root == null)
            {
                result = null;
                // Returning false makes the dynamic member access fail in the caller's binder
                // instead of yielding null.
                return false;
            }
            // Rows loaded from disk still include the leading VersionTime element, while a freshly
            // downloaded table has only its rows, so the sequence differs by one element depending
            // on its source.
            result = root.Elements();
            return true;

        }

        public object Query(string name, string filter = "1")
        {
            // Uses the default "par" system; the next overload then sets rowNum to 100.
            return this.Query(_DefaultSystemId, name, filter);
        }

        public object Query(string systemId, string name, string filter = "1")
        {
            // Fixes rowNum at 100 rows.
            return this.Query(systemId, name, filter, 100);
        }

        /// <summary>
        /// 即时从服务端抓取了某个表格
        /// </summary>
        /// <param name="systemId">系统码</param>
        /// <param name="name">表格名称</param>
        /// <param name="filter">条件</param>
        /// <param name="rowNum">每页记录行数</param>
        /// <returns></returns>
        public object Query(string systemId, string name, string filter = "1", int rowNum = 100)
        {
            // Every call goes to the server; the file and memory caches are neither read nor
            // updated here.
            var result = CommunicationService.Send<string>(systemId
                , "SW.Parameter.RealTimeQuery", new
                {
                    tableName = name,
                    condition = filter,
                    orderCondition = "",
                    rowNum = rowNum
                });

            try
            {
                // A null or malformed reply makes Parse throw, which is logged and gives null.
                return XElement.Parse(result).Elements();
            }
            catch (Exception e)
            {
                _Logger.Log(e.ToString(), Category.Exception, Priority.High);
                return null;
            }
        }

        public string GetMemeberValueByKey(string tableName, string keyName, string keyValue, string memberName)
        {
            string[] tables = tableName.Split('@');

            string syscade = _DefaultSystemId;
            string table = tables[0];
            // Stays string.Empty when the table cannot be loaded, while a failed lookup below
            // gives null, so callers can tell the two apart.
            string value = string.Empty;
            if (tables.Length > 1)
            {
                syscade = tables[1];
            }

            string codetableFilePath = Path.Combine(_CodeTableFolder,
                syscade, table + ".xml");

            var root = LoadLastVersionCodeTable(codetableFilePath, table);
            if (root != null)
            {
                try
                {
                    // Single needs exactly one Node whose keyName text equals keyValue; none,
                    // several, a Node without keyName, or a match without memberName all throw and
                    // become null, e.g. two Nodes with Code "01" give null.
                    value = root.Elements("Node").Single(e =>
                        {
                            if (e.Element(keyName).Value == keyValue)
                            {
                                return true;
                            }
                            return false;
                        }).Element(memberName).Value;
                }
                catch
                {
                    value = null;
                }
            }

            return value;
        }

        /// <summary>
        /// 初始化参数信息（只会运行一次）
        /// </summary>
        /// <returns>成功返回真否则为假</returns>
        public bool InitializeParamInfo()
        {
            // Double-checked lock: the outer test skips locking once the map exists, and the inner
            // test stops a thread that waited on the lock from fetching a second time.
            if (dicParamInfo == null)
            {
                lock (syncObject)
                {
                    if (dicParamInfo == null)
                    {
                        dicParamInfo = GetAndSaveParamInfo();
                    }
                }
            }
            return true;
        }

    }
}
