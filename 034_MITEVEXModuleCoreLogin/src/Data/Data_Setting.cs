/*
 * Reads settings from Config\setting.xml and keeps no state between calls, so every call rereads
 * the file. getValue returns the text of the first element with the given tag name, and getData
 * deserializes the whole file into Model_Setting. Both swallow every exception and return null
 * instead.
 */
using MITEVEX.Module.Core.Login.Models;
using System;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MITEVEX.Module.Core.Login.Data
{
    [Export("Data_Setting", typeof(DynamicObject))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Data_Setting : DynamicObject
    {
        public const string SettingPath = @"Config\setting.xml";

        public static string getValue(string name)
        {
            XmlDocument doc = new XmlDocument();
            // Stops the document from fetching external entities or DTDs the file refers to.
            doc.XmlResolver = null;
            
            try
            {
                // The path is relative, so it resolves against the current working directory,
                // unlike getData.
                doc.Load(SettingPath);
                XmlNodeList nodeList = doc.GetElementsByTagName(name);
                if (nodeList.Count > 0)
                {
                    return nodeList.Item(0).InnerText;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// 返回数据
        /// </summary>
        public static Model_Setting getData()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + SettingPath;
            XmlSerializer doc = new XmlSerializer(typeof(Model_Setting));
           
            Model_Setting ret = null;
            try
            {
                StreamReader reader = new StreamReader(path);
                ret = (Model_Setting)doc.Deserialize(reader);
                reader.Close();
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
