/*
 * Runs an inbound business message through a fixed series of virtual steps and wraps it for a
 * server. It checks the XML against a schema, passes it through optional business-check,
 * pre-process and signature hooks, and builds a signed SendMessageModel in step 5. Sending and
 * post-processing follow in steps 6 and 7. Most steps in this base only log and hand back their
 * input. The real work is the schema check, the xml/json packing and the card signing that step 5
 * does through SignData.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.LoggerUtility;
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.Models;
using MITEVEX.Interface;
using System;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using MITEVEX.Imp.Common;

namespace MITEVEX.Imp.FormProcessorBase
{
    /// <summary>
    /// Derived processors customise the pipeline by overriding the virtual Step methods and
    /// ModuleFolderName. State shared across steps travels in the FormContext argument, not in
    /// fields.
    /// </summary>
    public class SWFormProcessorBase : ISWFormProcessor
    {
        /// <summary>
        /// When set, this card service is used for signing; otherwise SignData falls back to
        /// EdocRealation.iCardService.
        /// </summary>
        public ICardService CardService { get; set; }
        public ICommunicationService CommunicationService { get; set; }

        /// <summary>
        /// A null or empty value makes the schema lookup get a null folder; a value such as "Foo"
        /// makes it look under "modules\Foo".
        /// </summary>
        protected virtual string ModuleFolderName { get { return null; } }

        #region protected virtual methods
        /// <summary>
        /// //第1步：报文校验——xml报文格式的，进行schema校验，通过后返回ele元素，否则返回包含失败信息的ele元素
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step1_MsgFormatVerify(XElement ele, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第1步：报文校验——开始。", LogCategory.Info);
            // The schema file is named after the message type, e.g. MsgType "ABC" gives "ABC.xsd".
            string schemaManageFileName = string.Format("{0}.xsd", context.Header.MsgType);
            // The root's default namespace is passed on as the schema URI, so an unqualified root
            // gives an empty namespace name.
            string schemaUri = ele.GetDefaultNamespace().NamespaceName;
            dynamic result = XElementHelper.AsDE(XSDValidator.Validate(ele, schemaManageFileName, string.IsNullOrEmpty(ModuleFolderName) ? null : string.Format("modules\\{0}", ModuleFolderName), schemaUri));
            // A code of "0" means the message passed; any other code turns into a failure Root
            // that carries the validator's msg text.
            string code = result.code;
            string msg = result.msg;

            // 如果校验有错误
            if (code != "0")
            {
                // 返回包含错误信息(code, msg)的Root节点
                ele = new FailMessageModel().ErrRespons("0", FailCodeEnum._11.ToString(), msg, string.Empty);
                return ele;
            }

            // 校验通过，返回原报文
            return ele;
        }

        /// <summary>
        /// 该方法可选实现：业务验证。如果该方法被实现，要求返回：业务校验失败的反馈报文（在该方法内拼装完毕，不要后续步骤处理）。
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step2_BizCheck_Optional(XElement ele, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第2步：业务校验——开始。", LogCategory.Info);
            // The base returns the message unchanged, so an un-overridden check never fails.
            return ele;
        }

        /// <summary>
        /// 该方法可选实现：报文预处理。即拼装报文签名之前，对报文进行修改。
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step3_PreProcess_Optional(XElement ele, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第3步：报文预处理——开始。", LogCategory.Info);
            return ele;
        }

        /// <summary>
        /// 该方法可选实现：电子口岸签名。
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step4_BizSignature_Optional(XElement ele, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第4步：业务签名——开始。", LogCategory.Info);
            return ele;
        }

        /// <summary>
        ///  第5步：报文封装——装配签名后的报文
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step5_MsgConvert_Required(XElement ele, FormContext context)
        {
            // Format2Server must not be null, because ToLower is called on it.
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第5步：报文拼装——开始。", LogCategory.Info);

            //封装atl:MCMessage节点的数据
            var data = string.Empty;

            //如果Header配置中的Format2Server为xml，则不进行格式转换，走Xml路线
            if (context.Format2Server.ToLower() == "xml")
            {
                // The declaration is prepended by hand because XElement.ToString does not emit
                // one.
                data = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + ele.ToString();
            }
            //如果Header配置中的Format2Server为json，基类需要做格式转换，走json路线
            else if (context.Format2Server.ToLower() == "json")
            {
                // Any Format2Server other than xml or json leaves data empty, and that empty
                // string is what gets signed and sent.
                data = Step5_MsgConvert_Xml2Json(ele);
            }

            //封装SWSystem节点
            SendMessageModel sendMsg = new SendMessageModel();
            // The seven values assigned here are the ones SignData joins into the signed text, so
            // changing any of them changes the signature.
            sendMsg.msgType = context.Header.MsgType;
            sendMsg.userId = context.UserId;
            sendMsg.platId = context.PlatId;
            sendMsg.functionCode = context.Header.FunctionCode;
            sendMsg.format = context.Format2Server;
            sendMsg.compress = context.Header.Compress;
            sendMsg.data = data;

            // 拼装原文
            string errMsg = string.Empty;
            // SignData reports failure only through errMsg; its return value is not inspected for
            // errors.
            sendMsg.signature = SignData(sendMsg, context.CardPin,out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                // Signing errors come back as a Root whose resultFlag is "0" and failCode is "00",
                // carrying the error text as failInfo.
                return ErrRespons("0", "00", errMsg, string.Empty);
            }

            //返回封装后的XML报文
            return ToXElement<SendMessageModel>(sendMsg);
        }

        /// <summary>
        /// 把Atl:MCMessage转成json格式
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        protected virtual string Step5_MsgConvert_Xml2Json(XElement ele)
        {
            //使用jsonNet进行封装
            string jsonString = JsonConvert.SerializeObject(ele);
            // The element tree itself is handed to Json.NET, so unlike the xml branch no XML
            // declaration is added.
            return jsonString;
        }

        /// <summary>
        /// 第6步：报文发送。
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step6_Send_Required(XElement ele, FormContext context, out XElement rawEle)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第6步：报文发送——开始。", LogCategory.Info);
            // The base sends nothing: it sets rawEle to null and returns its input.
            rawEle = null;
            return ele;
        }

        /// <summary>
        /// 该方法可选实现：报文发送后处理。
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual XElement Step7_PostProcess_Optional(XElement ele, XElement resultEle, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第7步：报文发送后处理——开始。", LogCategory.Info);
            // The original ele is ignored; the result of the send step is passed through
            // unchanged.
            return resultEle;
        }
        #endregion

        #region private methods

        /// <summary>
        /// 对SWSystem节点底下的数据进行加签
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cardpin"></param>
        /// <returns></returns>
        private string SignData(SendMessageModel context, string cardPin,out string errMsg)
        {
            string originalText = string.Empty;
            errMsg = string.Empty;

            try
            {
                // The fields are joined with "||" in a fixed order, e.g. userId "u1", platId "p1",
                // msgType "M", functionCode "F", format "xml", compress "0", data "<x/>" gives
                // "u1||p1||M||F||xml||0||<x/>". The receiver must rebuild the same text to check
                // the signature.
                StringBuilder buildOriginalString = new StringBuilder();
                buildOriginalString.Append(context.userId);
                buildOriginalString.Append("||" + context.platId);
                buildOriginalString.Append("||" + context.msgType);
                buildOriginalString.Append("||" + context.functionCode);
                buildOriginalString.Append("||" + context.format);
                buildOriginalString.Append("||" + context.compress);
                buildOriginalString.Append("||" + context.data);

                originalText = buildOriginalString.ToString();   

                // 用卡对原文加签: 开卡, 校验卡pin, 签名, 清理环境; 失败信息放入errMsg
                ICardService card = CardService ?? EdocRealation.iCardService;
                // Locking on the card service instance keeps the init, PIN, sign and clear
                // sequence of one call from interleaving with another call on the same instance.
                lock (card)
                {
                    try
                    {
                        // Each later step runs only if the previous Result was true, so jsonResult
                        // always holds the reply of the first step that failed, or of the signing
                        // step.
                        JObject jsonResult = card.SpcInitEnv(context.msgType);
                        if (jsonResult.Value<bool>("Result"))
                        {
                            jsonResult = card.VerifyPIN(context.msgType, cardPin);
                        }
                        if (jsonResult.Value<bool>("Result"))
                        {
                            jsonResult = card.SpcSignDataAsPEM(context.msgType, originalText);
                        }
                        // Whichever step failed supplies the Error text here, and an empty string
                        // is returned as the signature.
                        if (!jsonResult.Value<bool>("Result"))
                        {
                            errMsg = jsonResult["Error"].ToString();
                            return string.Empty;
                        }
                        // The PEM signature is taken as the first element of the Data array.
                        return (string)jsonResult["Data"][0];
                    }
                    finally
                    {
                        // The card environment is cleared whether signing succeeded, failed or
                        // threw.
                        card.SpcClearEnv(context.msgType);
                    }
                }
            }
            catch (Exception innerEx)
            {
                // On an exception the full exception text goes to errMsg. The caller checks only
                // errMsg.
                errMsg = innerEx.ToString();
            }

            // This is reached only after an exception. The unsigned original text is returned
            // alongside the filled errMsg.
            return originalText;
        }
        /// <summary>
        /// Builds a Root with four child elements in a fixed order: resultFlag, failCode, failInfo
        /// and retData. retData defaults to empty.
        /// </summary>
        protected XElement ErrRespons(string resultFlag, string failCode, string failInfo, string retData = "")
        {
            XElement root = new XElement("Root");
            XElement e_resultFlag = new XElement("resultFlag");
            e_resultFlag.Value = resultFlag;
            root.Add(e_resultFlag);

            XElement e_failCode = new XElement("failCode");
            e_failCode.Value = failCode;
            root.Add(e_failCode);

            XElement e_failInfo = new XElement("failInfo");
            e_failInfo.Value = failInfo;
            root.Add(e_failInfo);

            XElement e_retData = new XElement("retData");
            e_retData.Value = retData;
            root.Add(e_retData);

            return root;
        }

        /// <summary>
        /// A null entity yields null. Otherwise each public property of T becomes a child element
        /// named after the property and holding its value, and a null value gives an empty element.
        /// </summary>
        private static XElement ToXElement<T>(T entity) where T : new()
        {
            if (entity == null)
            {
                return null;
            }
            // The root element is lower-case "root", unlike the "Root" that ErrRespons builds.
            XElement root = new XElement("root");
            PropertyInfo[] properties = typeof(T).GetProperties();
            XElement ele = null;
            object elementVal = null;
            foreach (var info in properties)
            {
                elementVal = info.GetValue(entity, null);
                ele = new XElement(info.Name, elementVal);
                root.Add(ele);
            }
            return root;
        }
        #endregion
    }
}
