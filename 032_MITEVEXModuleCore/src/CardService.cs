/*
 * Wraps card security operations as JSON requests to a local service reached through
 * ICommunicationService. Each public method builds a fresh JObject holding its parameters plus a
 * call_method name. It sends that object with Send<SentResult> to the given system id and the
 * fixed target "SW.WSS.Local", then returns the result's ResultObject as a JObject. The only state
 * the methods share is the lazily resolved communication service and the optional logger, and the
 * class enforces no call order. The Spc methods and the two PDF batch methods also log the raw
 * result at Debug level.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.ServiceLocation;
using Newtonsoft.Json.Linq;
using MITEVEX.Interface;
using MITEVEX.Interface.Model;
using System.ComponentModel.Composition;

namespace MITEVEX.Module.Core
{
    /// <summary>
    /// Exported under the contract name "CardService". With NonShared creation each import receives
    /// its own instance, so the cached communication service below belongs to one instance, not to
    /// the whole process.
    /// </summary>
    [Export("CardService",typeof(ICardService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CardService:ICardService
    {
        /// <summary>
        /// Every use checks this for null first, so an instance built without MEF composition,
        /// where the field stays unset, skips logging instead of throwing.
        /// </summary>
        [Import(typeof(ILogger))]
        private ILogger logger;

        [Import("CommunicationService", typeof(ICommunicationService))]
        private ICommunicationService _communicationService;

        /// <summary>
        /// Returns the MEF-imported service when composition set the field. Otherwise it resolves
        /// the service once, by the same contract name, through the global ServiceLocator and
        /// caches it in the field, so later calls skip the lookup. The setter lets callers replace
        /// it directly.
        /// </summary>
        private ICommunicationService CommunicationService
        {
            get
            {
                if (_communicationService == null)
                {
                    _communicationService = ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService");
                }

                return _communicationService;
            }
            set { _communicationService = value; }
        }

        /// <summary>
        /// Sends only the call_method, with no parameters. The following Spc methods repeat this
        /// pattern with one extra parameter field each.
        /// </summary>
        public JObject SpcInitEnv(string systemId)
        {
            JObject jsonObj = new JObject();
            jsonObj["call_method"] = "security_SpcInitEnvEx";
            // Only ResultObject of the returned SentResult is used. It is logged by string
            // concatenation, so a null ResultObject logs just the prefix.
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcInitEnv返回:" + ret.ResultObject, Category.Debug);
            }
            // The as cast yields null when ResultObject is missing or is not a JObject, for
            // example a JArray or a plain value, so callers must check for null.
            return ret.ResultObject as JObject;
        }

        /// <summary>
        /// Mirrors SpcInitEnv, with a different call_method name and no parameters.
        /// </summary>
        public JObject SpcClearEnv(string systemId)
        {
            JObject jsonObj = new JObject();
            jsonObj["call_method"] = "security_SpcClearEnv";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcClearEnv返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;       
         }

        /// <summary>
        /// The PIN travels in the passwd field. Only the result is logged, not the request.
        /// </summary>
        public JObject VerifyPIN(string systemId, string passwd)
        {
            JObject jsonObj = new JObject();
            jsonObj["passwd"] = passwd;
            jsonObj["call_method"] = "security_SpcVerifyPIN";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("VerifyPIN返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;      
         }

        /// <summary>
        /// Sends the data under the key inputData, while the later signing and digest methods use
        /// inData or szInfo. Each method keeps its own key name, which the receiving service reads.
        /// </summary>
        public JObject SpcSignData(string systemId, string inputData)
        {
            JObject jsonObj = new JObject();
            jsonObj["inputData"] = inputData;
            jsonObj["call_method"] = "security_SpcSignData";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSignData返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;      
          }

        public JObject SpcSignDataAsPEM(string systemId, string inData)
        {
            JObject jsonObj = new JObject();
            jsonObj["inData"] = inData;
            jsonObj["call_method"] = "security_SpcSignDataAsPEM";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSignDataAsPEM返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;
        }

        /// <summary>
        /// Like the other single-parameter methods, this passes inData and returns the raw result.
        /// The call_method string is sent exactly as written, case included.
        /// </summary>
        public JObject SpcSignPemDataAsPEM(string systemId, string inData)
        {
            JObject jsonObj = new JObject();
            jsonObj["inData"] = inData;
            jsonObj["call_method"] = "security_SpcSignPemDataAsPem";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSignPemDataAsPEM返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;       
         }

        public JObject SpcSignDataNoHash(string systemId, string inData)
        {
            JObject jsonObj = new JObject();
            jsonObj["inData"] = inData;
            jsonObj["call_method"] = "security_SpcSignDataNoHash";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSignDataNoHash返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;        
        }

        public JObject SpcSignDataNoHashAsPEM(string systemId, string inData)
        {
            JObject jsonObj = new JObject();
            jsonObj["inData"] = inData;
            jsonObj["call_method"] = "security_SpcSignDataNoHashAsPEM";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSignDataNoHashAsPEM返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;      
         }

        /// <summary>
        /// Only sends szInfo and a call_method naming a SHA-1 digest; this class computes no hash
        /// itself and returns whatever the service sends back.
        /// </summary>
        public JObject SpcSHA1Digest(string systemId, string szInfo)
        {
            JObject jsonObj = new JObject();
            jsonObj["szInfo"] = szInfo;
            jsonObj["call_method"] = "security_SpcSHA1Digest";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSHA1Digest返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;      
         }

        public JObject SpcSHA1DigestAsPEM(string systemId, string szInfo)
        {
            JObject jsonObj = new JObject();
            jsonObj["szInfo"] = szInfo;
            jsonObj["call_method"] = "security_SpcSHA1DigestAsPEM";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            if (logger != null)
            {
                logger.Log<CardService>("SpcSHA1DigestAsPEM返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;      
         }

        /// <summary>
        /// Builds filesInfo as an array of objects, each holding one fileName, next to assono and
        /// filePath. For example, fileNames ["a.pdf","b.pdf"] becomes filesInfo
        /// [{"fileName":"a.pdf"},{"fileName":"b.pdf"}].
        /// </summary>
        public JObject LocalPdfBatchCheck(string systemId, string assono, string filePath, List<string> fileNames)
        {
            JObject jsonObj = new JObject();
            jsonObj["assono"] = assono;
            jsonObj["filePath"] = filePath;
            var filesInfo = new JArray();
            // The array is attached before it is filled. The JObject holds this same JArray
            // instance, so the later Add calls still show up in the request.
            jsonObj["filesInfo"] = filesInfo;

            // A null or empty list skips the loop, so the request still carries an empty filesInfo
            // array rather than leaving out the key.
            if (fileNames != null && fileNames.Count > 0)
            {
                foreach (var file in fileNames)
                {
                    var jsonFileObj = new JObject();
                    jsonFileObj["fileName"] = file;
                    filesInfo.Add(jsonFileObj);
                }
            }
            jsonObj["call_method"] = "security_LocalPdfBatchCheck";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);

            if (logger != null)
            {
                logger.Log<CardService>("LocalPdfBatchCheck返回:" + ret.ResultObject, Category.Debug);
            }
            return ret.ResultObject as JObject;      
        }

        public JObject LocalPdfBatchAddSign(string systemId, string assono, string filePath, List<PdfFileInfo> filesInfo)
        {
            JObject jsonObj = new JObject();
            jsonObj["assono"] = assono;
            jsonObj["filePath"] = filePath;
            var filesInfoArry = new JArray();
            jsonObj["filesInfo"] = filesInfoArry;

             if (filesInfo != null && filesInfo.Count > 0)
            {
                foreach (var file in filesInfo)
                {
                    // JObject.FromObject serializes each PdfFileInfo with Json.NET's default
                    // rules, so its public property names become the JSON keys sent to the
                    // service.
                    var jsonFileObj = JObject.FromObject(file);
                    filesInfoArry.Add(jsonFileObj);
                }
            }
             jsonObj["call_method"] = "security_LocalPdfBatchAddSign";
             var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
             if (logger != null)
             {
                 logger.Log<CardService>("LocalPdfBatchAddSign返回:" + ret.ResultObject, Category.Debug);
             }
             return ret.ResultObject as JObject;        
         }

        /// <summary>
        /// Unlike the Spc and PDF methods, neither Login nor SignData logs its result.
        /// </summary>
        public JObject Login(string systemId, string passwd)
        {
            JObject jsonObj = new JObject();
            jsonObj["passwd"] = passwd;
            jsonObj["call_method"] = "security_login";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            return ret.ResultObject as JObject;
        }

        /// <summary>
        /// Sends the password and the data together in one request, so this path makes no separate
        /// Login or VerifyPIN call.
        /// </summary>
        public JObject SignData(string systemId, string passwd, string inputData)
        {
            JObject jsonObj = new JObject();
            jsonObj["passwd"] = passwd;
            jsonObj["inputData"] = inputData;
            jsonObj["call_method"] = "security_signData";
            var ret = CommunicationService.Send<SentResult>(systemId, "SW.WSS.Local", jsonObj);
            return ret.ResultObject as JObject;
        }
    
    }
}
