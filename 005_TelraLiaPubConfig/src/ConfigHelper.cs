/*
 * Reads values from XML files in a conf folder beside the executing assembly, caching each parsed
 * document by file name in a shared static dictionary until Reload replaces it. A lookup path is
 * split at its last slash: the part before it is evaluated as XPath from the root element, and the
 * last segment names either a child element, whose text is returned, or, with a leading @, an
 * attribute. The enum overloads use the item's name as the file name. The default-value variant
 * falls back to a DefaultValue attribute and then to the caller's value. It also encrypts and
 * decrypts strings with DES, carrying ciphertext as Base64 and using the static key and IV.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace TelraLia.Pub.Config
{
    //定义框架内配置事项ENUM类型
    public enum ConfigItem { WinService, Infos, BaseConfig, App, Setting, None, UserBundle, ECompClient, Branding_Desc, AppSetting }

    public class ConfigHelper
    {

        //定义一个静态字典用于保存已经读取过的配置信息
        static Dictionary<string, XmlDocument> configDic = new Dictionary<string, XmlDocument>();

        //定义配置文件的加密Key值
        static string key = "KEY_HERE";

        //定义配置文件的加密iv值
        static string iv = "IV__HERE";

        //重新加载所有配置信息
        public static void Reload()
        {
            // Swapping in an empty dictionary makes the next GetConfig for each file parse it
            // again from disk.
            configDic = new Dictionary<string, XmlDocument>();
        }

        /// <summary>
        /// 以ENUM形式做参数取得值
        /// </summary>
        public static string GetConfig(ConfigItem Item, string ConfigPath)
        {
            // The enum name is the file name, so ConfigItem.AppSetting reads conf\AppSetting.xml.
            return GetConfig(Item.ToString(), ConfigPath);
        }

        /// <summary>
        /// 以ENUM形式做参数取得值否则取得默认值
        /// </summary>
        public static string GetConfigWithDefaultValue(ConfigItem Item, string ConfigPath, string DefaultValue)
        {
            string str = GetConfig(Item.ToString(), ConfigPath);
            // A null result comes only from a missing attribute, an unmatched parent path or an
            // empty path. A missing or duplicated element throws ConfigException, so neither
            // fallback is reached.
            if (str == null)
            {
                // For example, "Db/Timeout" is retried as "Db/Timeout/@DefaultValue", which reads
                // the DefaultValue attribute of the Timeout element.
                str = GetConfig(Item.ToString(), ConfigPath + "/@DefaultValue");
            }

            if (str != null)
            {
                return str;
            }
            else
            {
                return DefaultValue;
            }
        }

        //读取指定文件以及指定节点的配置项
        public static string GetConfig(string ConfigFileName, string ConfigPath)
        {
            XmlDocument doc = null;
            //检查配置文件内存缓存
            lock (configDic)
            {
                // A key stored with a null document counts as a cache miss, so the file is loaded
                // again.
                if (!configDic.ContainsKey(ConfigFileName) || configDic[ConfigFileName] == null)
                {
                    //取得实际配置文件的物理路径
                    string actFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\conf\" + ConfigFileName + ".xml";

                    // A missing file raises ArgumentException rather than returning null.
                    if (File.Exists(actFileName))
                    {
                        //读取也可以使用FileStream方式
                        doc = new XmlDocument();
                        // Loading happens inside the lock, so concurrent first reads of one file
                        // parse it only once. A malformed file throws here and nothing is cached.
                        doc.Load(actFileName);
                        // Later calls reuse this document and do not check the file for changes
                        // until Reload is called.
                        doc = configDic[ConfigFileName] = doc;
                    }
                    else
                    {
                        throw new ArgumentException("配置文件" + actFileName + "不存在...");
                    }
                }
                else
                {
                    doc = configDic[ConfigFileName];
                }
            }

            if (doc == null)
            {
                return null;
            }

            XmlElement rootEle = doc.DocumentElement;

            // A null or empty path returns null before any splitting.
            if (ConfigPath == null || string.IsNullOrEmpty(ConfigPath))
            {
                return null;
            }
            //用最后的/分割前后的内容作为ParentPath和XmlNodeName处理
            int lastNodeIndex = ConfigPath.LastIndexOf("/");
            // For example, "Db/Server/@Port" gives parent "Db/Server" and name "@Port". "Timeout"
            // has no slash, so its parent is empty and the root element is queried directly.
            string XmlNodeName = lastNodeIndex >= 0 ? ConfigPath.Substring(lastNodeIndex + 1) : ConfigPath;
            string ParentPath = lastNodeIndex >= 0 ? ConfigPath.Substring(0, lastNodeIndex) : string.Empty;


            //当ParentPath为空，则直接取Xml的根节点
            if (string.IsNullOrEmpty(ParentPath))
            {
                //正常返回Xml值
                return GetXmlValue(rootEle, XmlNodeName);
            }

            //取得父路径的Xml节点对象
            XmlNode parentEle = rootEle.SelectSingleNode(ParentPath);

            // If the parent XPath matches nothing, parentEle is null and GetXmlValue returns null
            // instead of throwing.
            return GetXmlValue(parentEle, XmlNodeName);
        }

        private static string GetXmlValue(XmlNode ele, string nodeName)
        {
            //是否非法的节点
            if (ele == null)
            {
                return null;
            }

            if (nodeName.StartsWith("@"))
            {
                //检查指定的属性
                XmlAttributeCollection xac = ele.Attributes;
                if (xac == null)
                {
                    return null;
                }
                // The leading @ is stripped to get the attribute name.
                XmlNode nd = xac.GetNamedItem(nodeName.Substring(1));
                if (nd == null)
                {
                    return null;
                }
                return nd.Value;
            }
            else
            {
                //检查此节点是否存在于Config文件里面
                XmlNodeList nodeCollection = ele.SelectNodes(nodeName);
                // The element name is evaluated as XPath relative to the parent. Zero matches
                // count as missing and two or more as duplicated.
                if (nodeCollection.Count == 0)
                {
                    throw new ConfigException("配置项" + nodeName + "不存在.");
                }
                if (nodeCollection.Count >= 2)
                {
                    throw new ConfigException("配置项" + nodeName + "重复.");
                }

                XmlNode node = nodeCollection.Item(0);
                // InnerText joins the text of all descendants, not only direct text.
                return node.InnerText;
            }
        }

        /// <summary>
        /// 加密明文
        /// </summary>
        public static string ConfigEncrypt(string data)
        {

            // The key and IV are the ASCII bytes of the static strings. DES needs exactly eight
            // bytes for each, or CreateEncryptor throws.
            byte[] byKey = ASCIIEncoding.ASCII.GetBytes(key);
            byte[] byIV = ASCIIEncoding.ASCII.GetBytes(iv);

            DESCryptoServiceProvider objDesProvide = new DESCryptoServiceProvider();
            int Len_key = objDesProvide.KeySize;


            using (var outMemStream = new MemoryStream())
            {
                //把内存流对象包装成加密流对象
                using (var objCryStream = new CryptoStream(outMemStream, objDesProvide.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write))
                {
                    //把加密流对象包装成写流对象

                    using (StreamWriter objWriter = new StreamWriter(objCryStream))
                    {
                        //写入明文
                        objWriter.Write(data);
                        objWriter.Flush();
                        // FlushFinalBlock pads and writes the last block, so the memory stream
                        // holds the complete ciphertext before it is read.
                        objCryStream.FlushFinalBlock();
                        // The Base64 conversion stops at Length because GetBuffer exposes the
                        // whole internal buffer, which can be longer than the bytes written.
                        objWriter.Flush();
                        //返回密文
                        return Convert.ToBase64String(outMemStream.GetBuffer(), 0, (int)outMemStream.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 解密密文
        /// </summary>
        public static string ConfigDecrypt(string data)
        {
            // The same key and IV are used, so this reverses ConfigEncrypt.
            byte[] byKey = ASCIIEncoding.ASCII.GetBytes(key);
            byte[] byIV = ASCIIEncoding.ASCII.GetBytes(iv);
            byte[] enBytes;
            try
            {
                // Null or malformed Base64 is caught and turned into null. Errors during
                // decryption itself propagate from ReadToEnd.
                enBytes = Convert.FromBase64String(data);
            }
            catch
            {
                return null;
            }

            DESCryptoServiceProvider objDesProvide = new DESCryptoServiceProvider();

            using (System.IO.MemoryStream msDecrypt = new MemoryStream(enBytes))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, objDesProvide.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // The reader decodes with the default UTF-8 encoding, which matches the
                        // StreamWriter default used when encrypting.
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
        }
    }
}
