/*
 * Keeps job send settings in an XML file, decrypting the stored user PIN when loading and
 * encrypting it again when saving. Each public save goes through Save, which reloads the current
 * file, merges only the parts it was given and writes the whole object back, so saving only the
 * PIN or only the retention days keeps the stored form settings. Reads use the per-user data
 * folder file when it exists and otherwise a default file under the application base directory;
 * writes always go to the per-user file. Load failures are logged and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Imp.IJobConfigService;
using MITEVEX.Imp.IJobConfigService.Models;
using System.IO;
using Microsoft.SW.Common.XmlUtility;
using System.Xml.Serialization;
using System.ComponentModel.Composition;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.Storage;
using System.Security.Cryptography;
using System.Text;

namespace MITEVEX.Imp.JobConfigService
{
    /// <summary>
    /// Exported to MEF under this contract name, so importers can pick this implementation by name.
    /// </summary>
    [Export("JobXMLConfigurationRepository", typeof(IJobConfigurationRepository))]
    class JobXMLConfigurationRepository : IJobConfigurationRepository
    {
        public SendConfig LoadAllJobConfiguration()
        {
            return this.LoadSendConfig();
        }

        public FormSetting LoadJobConfiguration(string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                return null;
            }

            SendConfig sendCnfig = this.LoadAllJobConfiguration();
            if (sendCnfig == null || sendCnfig.FormSettings.Count == 0)
            {
                return null;
            }

            // String equality here is ordinal and case-sensitive; when several entries share a
            // SystemId, the first one in the list wins.
            return sendCnfig.FormSettings.FirstOrDefault(p => p.SystemId == systemId);
        }

        public void SaveAllJobConfiguration(List<FormSetting> jobSettingLst)
        {
            // Passing a null PIN and zero days leaves the stored PIN and retention days as they
            // are.
            this.Save(jobSettingLst, null, 0);
        }

        public void SaveJobConfiguration(FormSetting jobSetting)
        {
            this.SaveAllJobConfiguration(new List<FormSetting>() { jobSetting });
        }

        public void SaveUserPin(string userPin)
        {
            this.Save(null, userPin, 0);
        }

        public void SaveRetentionDays(int retentionDays)
        {
            this.Save(null, null, retentionDays);
        }

        private void Save(List<FormSetting> jobSettingLst, string userPin, int retentionDays)
        {
            var sendConfig = this.LoadSendConfig();
            if (sendConfig == null)
            {
                // When the file is missing or cannot be parsed, saving starts from an empty
                // configuration instead of failing.
                sendConfig = new SendConfig() { FormSettings = new List<FormSetting>(), UserPin = "" };
            }

            if (jobSettingLst != null)
            {
                foreach (var jobSetting in jobSettingLst)
                {
                    // An entry with the same SystemId is replaced and the new one is appended at
                    // the end, so [A, B] saved with B' becomes [A, B']; duplicates within the
                    // input end with the last one kept.
                    var oldFormSetting = sendConfig.FormSettings.FirstOrDefault(p => p.SystemId == jobSetting.SystemId);
                    if (oldFormSetting != null)
                    {
                        sendConfig.FormSettings.Remove(oldFormSetting);
                    }

                    sendConfig.FormSettings.Add(jobSetting);
                }
            }

            if (userPin != null)
            {
                sendConfig.UserPin = userPin;
            }

            // The loaded PIN is plain text, so it is encrypted on every save, even when only form
            // settings changed; otherwise the file would hold plain text that the next load tries
            // to decrypt.
            if (!string.IsNullOrEmpty(sendConfig.UserPin))
            {
                sendConfig.UserPin = DESEncrypt(sendConfig.UserPin);
            }

            // Zero or negative values mean "unchanged", which is why other save paths pass 0.
            if (retentionDays > 0)
            {
                sendConfig.RetentionDays = retentionDays;
            }

            // Writing to the per-user path means the first save copies the default settings into
            // the user's folder.
            XmlHelper.SaveObject2XmlFile(sendConfig, this.GetXmlSavePath());
        }

        private SendConfig LoadSendConfig()
        {
            try
            {
                var sendCnfig = XmlHelper.ConvertStr2Object<SendConfig>(File.ReadAllText(this.GetXmlPath()));
                if (!string.IsNullOrEmpty(sendCnfig.UserPin))
                {
                    // A PIN that is not valid Base64 decrypts to null.
                    sendCnfig.UserPin = DESDecrypt(sendCnfig.UserPin);
                }

                return sendCnfig;
            }
            catch (Exception ex)
            {
                LogHelper.Log<JobXMLConfigurationRepository>(ex.ToString(), LogCategory.Error);
                return null;
            }
        }

        private string GetXmlPath()
        {
            string filePath = this.GetXmlSavePath();
            if (!File.Exists(filePath))
            {
                filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"modules\BatchImport\config\DFWJobSettings.xml");
            }

            return filePath;
        }

        private string GetXmlSavePath()
        {
            // Creates the config folder as a side effect, including on read-only calls from
            // GetXmlPath.
            var folder = Path.Combine(ClickOnceApplicationDataHelper.GetDataFolder(), "config");
            this.CheckAndCreateFolder(folder);
            return Path.Combine(folder, "DFWJobSettings.xml");
        }

        private void CheckAndCreateFolder(string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Uses the same key and IV as DESDecrypt; the two must stay identical or stored PINs can
        /// no longer be read.
        /// </summary>
        private static string DESEncrypt(string data)
        {
            String desKey = "DESKEY00";
            String desIV = "DESIV000";
            Encoding encoding = Encoding.ASCII;
            byte[] key = encoding.GetBytes(desKey);
            byte[] IV = encoding.GetBytes(desIV);

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cstream = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cstream);
            sw.Write(data);
            sw.Flush();
            // The StreamWriter is flushed first so all text bytes reach the CryptoStream before
            // the final padded block is written.
            cstream.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can return more bytes than were written, so only the first Length bytes
            // are encoded.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        private static string DESDecrypt(string data)
        {
            String desKey = "DESKEY00";
            String desIV = "DESIV000";

            Encoding encoding = Encoding.ASCII;
            byte[] key = encoding.GetBytes(desKey);
            byte[] IV = encoding.GetBytes(desIV);
            byte[] buffer;
            try
            {
                buffer = Convert.FromBase64String(data);
            }
            catch
            {
                // Bad Base64 gives null instead of an exception, which clears the PIN in
                // LoadSendConfig.
                return null;
            }

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(buffer);
            CryptoStream cstream = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cstream);
            string val = sr.ReadToEnd();
            return val;
        }
    }
}
