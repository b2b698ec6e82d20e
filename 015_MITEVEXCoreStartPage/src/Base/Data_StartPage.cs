/*
 * Loads and saves start-page settings as two XML files: a shared file and a favorites file for
 * each account, named from the imported UserInfo's data.accountName. getData reads from ClickOnce
 * application data when the app runs as ClickOnce, and otherwise from the Config folder under the
 * application base directory. When nothing can be read it fills in defaults. Each setter reads
 * fresh data through getData, changes one part, and writes both files back through xmlWriter, so
 * every call is a full read-modify-write with no cached state. SetFavoritePlugin also sends the
 * favorite Id list to a terminal service and writes the files only when that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using MITEVEX.Core.StartPage.Models;
using Microsoft.SW.Common.ClickOnce;
using Microsoft.SW.Common.Storage;
using Microsoft.SW.Common.XmlUtility;
using SW.ITerminalSerivces;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Logging;

namespace MITEVEX.Core.StartPage.Base
{
    /// <summary>
    /// Exported as a shared MEF part under the contract name "Data_StartPage", so importers of that
    /// contract in one container receive the same instance.
    /// </summary>
    [Export("Data_StartPage", typeof(DynamicObject))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Data_StartPage : DynamicObject
    {
        /// <summary>
        /// Set by MEF import. The read and write paths cast it to dynamic and read data.accountName
        /// to build the per-account path, so it must be set before getData or xmlWriter runs.
        /// </summary>
        [Import("User_UserInfo", typeof(DynamicObject))]
        public DynamicObject UserInfo
        {
            get;
            set;
        }
        /// <summary>
        /// 获取页面数据信息
        /// </summary>
        /// <returns></returns>
        public StartPageData getData()
        {
            // Stays null if reading fails before the shared data is parsed, because exceptions are
            // caught and ignored below, and the defaults then apply.
            StartPageData data = null;
            try
            {
                //发布方式运行 ClickOnce Runing
                if (AppInstallHelper.IsClickOnceAppRun)
                {
                    //读取公用startpage.xml
                    string commonDataStr = ClickOnceApplicationDataHelper.ReadAppDataFile("config/startpage.xml");

                    if (!string.IsNullOrWhiteSpace(commonDataStr))
                    {
                        data = XmlHelper.ConvertStr2Object<StartPageData>(commonDataStr);
                    }

                    //读取个人startpage.xml
                    string personaldataStr = ClickOnceApplicationDataHelper.ReadAppDataFile(string.Format("config/{0}/startpage.xml", ((dynamic)UserInfo).data.accountName));
                    // The personal file holds only the favorites list, and it replaces
                    // FavoritePlugin on the shared data.
                    if (!string.IsNullOrWhiteSpace(personaldataStr))
                    {
                        data.FavoritePlugin = XmlHelper.ConvertStr2Object<UserFavoritePlugins>(personaldataStr);
                    }
                }
                //调试模式下运行
                else
                {
                    //读取公用startpage.xml
                    using (StreamReader sReader = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"Config\startpage.xml"))
                    {
                        data = XmlHelper.ConvertStr2Object<StartPageData>(sReader.ReadToEnd());
                        sReader.Close();
                        //读取个人startpage.xml
                        using (StreamReader pReader = new StreamReader(string.Format("{0}Config\\{1}\\startpage.xml", AppDomain.CurrentDomain.BaseDirectory, ((dynamic)UserInfo).data.accountName)))
                        {
                            // This read sits inside the shared reader's block. If the personal
                            // file is missing, the StreamReader throws and the catch ignores it,
                            // but data keeps the shared settings already parsed, and the favorites
                            // are defaulted below.
                            data.FavoritePlugin = XmlHelper.ConvertStr2Object<UserFavoritePlugins>(pReader.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            //如果本地没有数据，进行默认赋值
            if (data == null)
            {
                // The defaults are an empty plugin list and two named colour settings.
                data = new StartPageData
                {
                    Plugin = new List<Plugin> { },
                    Setting
                        = new List<ViewSetting> { 
                         new ViewSetting{Name="backgroud_Button1",Value="#a3d768"},
                         new ViewSetting{Name="darkColor",Value="#2b579a"}
                    
                     }
                };
            }
            // This runs for both loaded and default data, so FavoritePlugin is not null on return.
            if (data?.FavoritePlugin == null)
            {
                data.FavoritePlugin = new UserFavoritePlugins
                {
                    FavoritePlugin = new List<Plugin> { }
                };
            }
            return data;
        }
        /// <summary>
        /// The whole StartPageData goes to the shared file, and only FavoritePlugin goes to the
        /// per-account file. The ClickOnce branch saves to application data and returns outside the
        /// try/catch, so its exceptions reach the caller, where the setters log them.
        /// </summary>
        public void xmlWriter(StartPageData data)
        {
            //发布方式运行 ClickOnce Runing
            if (AppInstallHelper.IsClickOnceAppRun)
            {
                //保存公用StartPage
                ClickOnceApplicationDataHelper.SaveAppDataToFile(XmlHelper.ConvertObject2Str(data), "config/startpage.xml");

                //保存个人StartPage.FavoritePlugin
                string personal=XmlHelper.ConvertObject2Str(data.FavoritePlugin);
                ClickOnceApplicationDataHelper.SaveAppDataToFile(personal, string.Format("config/{0}/startpage.xml", ((dynamic)UserInfo).data.accountName));
                return;
            }
            // Exceptions in the file-system branch are caught and ignored, so callers of xmlWriter
            // see no failure from it.
            try
            {
                //公用更新
                string commonpath = AppDomain.CurrentDomain.BaseDirectory + @"Config\startpage.xml";
                //保存startpage.xml

                XmlHelper.SaveObject2XmlFile(data, commonpath);
                string userpath = string.Format("{0}Config\\{1}\\startpage.xml", AppDomain.CurrentDomain.BaseDirectory, ((dynamic)UserInfo).data.accountName);
                // When the personal file does not exist yet, the account folder and an empty file
                // are created first, and SaveObject2XmlFile then writes into that path.
                if (!File.Exists(userpath))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(string.Format("{0}Config\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, ((dynamic)UserInfo).data.accountName));
                    directoryInfo.Create();
                    using (FileStream fileStream = File.Create(userpath))
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
                //用户特别关注插件更新
                XmlHelper.SaveObject2XmlFile(data.FavoritePlugin, userpath);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 是否特别关注插件
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool isFavorites(string name)
        {
            // Each call rereads the files through getData and matches by exact, case-sensitive
            // Name.
            if (getData().FavoritePlugin.FavoritePlugin.Where(f => f.Name.Equals(name)).Count() > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 设置特别关注插件
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="isFavorite"></param>
        public bool setFavorites(string pluginName, bool isFavorite)
        {
            try
            {
                // Finds the plugin by Name in the shared Plugin list and passes the first match
                // on, while SetFavoritePlugin matches favorites by Id. If no plugin has this name,
                // it returns false and nothing is changed.
                var e = getData().Plugin.Where(f => f.Name.Equals(pluginName));
                if (e.Count() > 0)
                {
                    var p = e.First();
                    return SetFavoritePlugin(p, isFavorite);
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILoggerFacade>().Log(ex.ToString(), Category.Exception, Priority.None);
            }
            return false;
        }
        public bool SetFavoritePlugin(Plugin plugin, bool isFavorite)
        {
            try
            {
                StartPageData data = getData();
                // For example, with favorite Ids 3 and 7: plugin 7 with isFavorite false removes
                // 7, and plugin 5 with true adds 5. Plugin 7 with true, or 5 with false, leaves
                // the list as it is, but the list is still sent to the service.
                var e = data.FavoritePlugin.FavoritePlugin.Where(f => f.Id.Equals(plugin.Id));
                if (e.Count() > 0)
                {
                    if (!isFavorite)
                    {
                        var p = e.First();
                        data.FavoritePlugin.FavoritePlugin.Remove(p);
                    }
                }
                else if (isFavorite)
                {
                    data.FavoritePlugin.FavoritePlugin.Add(plugin);
                }
                // The full list of favorite Ids after the change is sent for the account, not just
                // the Id that changed.
                var pl = data.FavoritePlugin.FavoritePlugin.Select(p => p.Id).ToList();
                ITerminalService TerminalService = ServiceLocator.Current.GetInstance<ITerminalService>("TerminalService");
                string reVal = TerminalService.SetFavorites(((dynamic)UserInfo).data.accountName, pl.ToArray());
                // Files are written only when the service answers exactly "1". Any other answer
                // returns false, and the in-memory change is dropped.
                if (!string.IsNullOrWhiteSpace(reVal) && reVal.Equals("1"))
                {
                    xmlWriter(data);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from the service lookup or the SetFavorites call, is
                // logged and turned into false.
                ServiceLocator.Current.GetInstance<ILoggerFacade>().Log(ex.ToString(), Category.Exception, Priority.None);
                return false;
            }
            return true;
        }
        public bool SetFavoritePlugins(List<Plugin> plugins)
        {
            try
            {
                StartPageData data = getData();
                // Replaces the whole favorites list and writes it without contacting the terminal
                // service, unlike SetFavoritePlugin.
                data.FavoritePlugin.FavoritePlugin = plugins;
                xmlWriter(data);
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILoggerFacade>().Log(ex.ToString(), Category.Exception, Priority.None);
                return false;
            }
            return true;
        }
        public bool SetPlugins(List<Plugin> plugins)
        {
            try
            {
                StartPageData data = getData();
                // Replaces the shared Plugin list, and the per-account favorites are read back and
                // written again as they were.
                data.Plugin = plugins;
                xmlWriter(data);
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILoggerFacade>().Log(ex.ToString(), Category.Exception, Priority.None);
                return false;
            }
            return true;
        }

    }
}
