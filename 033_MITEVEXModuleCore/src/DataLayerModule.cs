/*
 * Holds session-wide client data as a shared MEF export that imports the User, Systems and
 * CodeTable parts. When ClientInformation is set, it copies the area server address and several
 * login fields found in User.XmlInfo into plain properties. Any other member name is kept by
 * DynamicObjectBase, where an unknown name reads as an empty string. getClientCardPin reads
 * clientinfo.xml from disk on each call instead of using these properties. DataLayerModule is a
 * Prism module export whose Initialize does nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.XmlUtility;

namespace MITEVEX.Module.Core
{
    /// <summary>
    /// 这是一个独立资料类（弱类型）
    /// 多代理客户端模块资料读取类
    /// 系统资讯，联系方式，展会资讯等均是以一个表格形式读取然后通过绑定资料視圖之类的形势加载的方式
    /// 系统資料使用的已经不是传统的强类型（例如原代理项目中的DataLayerModuleProxy,DataLayerModuleWHat）
    /// 因此需要设计一个以弱类型实现的动态数据类库.
    /// </summary>
    [Export("DataLayer", typeof(DynamicObject))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DataLayer : DynamicObjectBase
    {
        private ClientInformation _clientInformation;
        /// <summary>
        /// Built from the application base directory, so it does not depend on the current working
        /// directory.
        /// </summary>
        public string modeulesConfigPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"data\clientinfo\clientinfo.xml");

        public DataLayer() : base(true)
        {
            // The random suffix gives each created instance a distinguishable Name.
            this.Name = "DataLayer Name Property:" + new Random().Next();
        }

        public string Name { get; set; }

        public string Version { get; set; }

        [Import]
        public User User { get; private set; }

        [Import]
        public Systems Systems { get; private set; }

        [Import("CodeTable", typeof(CodeTable))]
        public CodeTable CodeTable { get; private set; }

        /// <summary>
        /// 客户端其他相关参数
        /// </summary>
        public ClientInformation ClientInformation
        {
            get => _clientInformation;
            set
            {
                _clientInformation = value;

                try
                {
                    // These values are a snapshot taken when ClientInformation is set; a later
                    // User.Load changes none of them until the property is set again, and a null
                    // User or XmlInfo makes every user field null.
                    this.ServerAdress = _clientInformation?.AreaInfo?.AreaServer;
                    // FirstOrDefault() gives null when the element is missing, so this and
                    // all later fields are still read.
                    this.SessionId = this.User?.XmlInfo?.Descendants("sessionId")?.FirstOrDefault()?.Value;
                    this.PlatId = this.User?.XmlInfo?.Descendants("platId")?.FirstOrDefault()?.Value;
                    this.PlatName = this.User?.XmlInfo?.Descendants("platName")?.FirstOrDefault()?.Value;
                    this.EtpsName = this.User?.XmlInfo?.Descendants("etps_name")?.FirstOrDefault()?.Value;
                    this.LoginType = this.User?.XmlInfo?.Descendants("login_type")?.FirstOrDefault()?.Value;
                    this.AccountId = this.User?.XmlInfo?.Descendants("accountId")?.FirstOrDefault()?.Value;

                    var cards = this.User?.XmlInfo?.Descendants("cards")?.FirstOrDefault()?.Value;
                    // Split on '$', e.g. "A1$B2" gives { "A1", "B2" }; a blank or missing value
                    // leaves Cards as it was.
                    if (!string.IsNullOrWhiteSpace(cards))
                        this.Cards = cards.Split('$');
                    // Like the fields above, this is read with FirstOrDefault, so a missing USER_PIN gives
                    // null instead of throwing.
                    this.UserPin = this.User?.XmlInfo?.Descendants("USER_PIN")?.FirstOrDefault()?.Value;
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so fields assigned before the failure
                    // keep their new values.
                    LogHelper.Log<DataLayer>(string.Format("DataLayer参数初始化参数异常：\n {0} \n {1}", e.Message, e.StackTrace), LogCategory.Exception);
                }
            }
        }

        public string getClientCardPin()
        {
            try
            {
                // A missing or unreadable file is logged and gives null.
                return XmlHelper.ReadXmlFile2Object<ClientInformation>(modeulesConfigPath).UserPin;
            }
            catch (Exception e)
            {
                LogHelper.Log<DataLayer>(string.Format("{0} \n {1}", e.Message, e.StackTrace), LogCategory.Exception);
                return null;
            }

        }



        public string ServerAdress { get; set; }

        public string SessionId { get; set; }

        public string PlatId { get; set; }

        public string PlatName { get; set; }

        public string EtpsName { get; set; }

        public string LoginType { get; set; }

        public string AccountId { get; set; }

        public string[] Cards { get; set; }

        public string Cookies { get; set; }

        public string UserPin { get; set; }




    }

    [ModuleExport(typeof(DataLayerModule))]
    public class DataLayerModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
