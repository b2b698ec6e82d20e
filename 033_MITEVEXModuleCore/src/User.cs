/*
 * Holds the logged-in user's data in two forms parsed from one JSON string: a JObject and an XML
 * tree under a "User" root, which DataLayer searches for session and account fields.
 */
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MITEVEX.Module.Core
{
    /// <summary>
    /// 这是一个独立资料类（弱类型）
    /// 多代理客户端模块资料读取类
    /// 系统资讯，联系方式，展会资讯等均是以一个表格形式读取然后通过绑定资料視圖之类的形势加载的方式
    /// 系统資料使用的已经不是传统的强类型（例如原代理项目中的DataLayerModuleProxy,DataLayerModuleWHat）
    /// 因此需要设计一个以弱类型实现的动态数据类库.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class User : DynamicObjectBase
    {
        /// <summary>
        /// 获取用户信息
        /// </summary>
        public JObject Info { get; private set; }

        /// <summary>
        /// 获取用户信息的XML返回值
        /// </summary>
        public XElement XmlInfo { get; private set; }

        public void Load(string json)
        {
            Info = JObject.Parse(json);
            // If this throws, Info has already been replaced while XmlInfo keeps its earlier
            // value.
            XDocument xdoc = JsonConvert.DeserializeXNode(json, "User");
            XmlInfo = xdoc.Root;
        }



    }
}
