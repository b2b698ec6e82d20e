/*
 * Validates and sends MFT declaration messages as a shared form processor exported under the
 * "MFT.*" contract. Step one picks an XSD from the header's message type and function code and
 * validates the element against it. Step six passes the element to the named communication service
 * and reads resultFlag, failCode and failInfo from the reply. Either step hands back a fail
 * message from ErrRespons in place of the element when something goes wrong.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.LoggerUtility;
using MITEVEX.Imp.FormProcessorBase;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.Models;
using MITEVEX.Imp.Common;
using MITEVEX.Imp.Common.Helper;
using System;
using System.ComponentModel.Composition;
using System.Xml.Linq;
using MITEVEX.Interface;

namespace MITEVEX.Imp.MFTFormProcessor
{
    [Export("MFT.*", typeof(ISWFormProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MFTDeclareFormProcessor : SWFormProcessorBase
    {
        public override XElement Step1_MsgFormatVerify(XElement ele, FormContext context)
        {
            LogHelper.Log<SWFormProcessorBase>(context.Header.CopMsgId + "：第1步：报文校验——开始。");

            // With MsgType "MFT1" and FunctionCode "2", the schema file is "MFT1_2.xsd".
            string fileName = string.Format("{0}_{1}.xsd", context.Header.MsgType, context.Header.FunctionCode);
            LogHelper.Log<SWFormProcessorBase>(string.Format("报文类型：{0}", fileName));

            string nameSpace = ele.GetDefaultNamespace().NamespaceName;
            dynamic result = XSDValidator.Validate(ele,
                                                              fileName,
                                                              string.IsNullOrEmpty(ModuleFolderName)
                                                                  ? null
                                                                  : string.Format("modules\\{0}", ModuleFolderName),
                                                              nameSpace).AsDE();
            string code = result.code;
            string msg = result.msg;
            // Any code other than "0" replaces the element with a fail message carrying the
            // validator's msg.
            if (code != "0")
            {
                ele = new FailMessageModel().ErrRespons("0", FailCodeEnum.HeadMsgTypeCheckFail.ToString(), msg);
                return ele;
            }

            return ele;
        }

        #region 发送至报文处理中心
        public override XElement Step6_Send_Required(XElement ele, FormContext context, out XElement rawEle)
        {
            // rawEle is set before sending, so the caller gets the unsent element on every path.
            rawEle = ele;
            LogHelper.Log<MFTDeclareFormProcessor>(context.Header.CopMsgId + "：第6步：报文发送——开始。");

            // The service is looked up by name on each send.
            XElement retXElement = ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService").Send<XElement>("", "SW.Biz.Mft.Declare", ele);
            dynamic result;
            if (retXElement != null)
            {
                result = retXElement.AsDE();
                try
                {
                    // A resultFlag of "1" means success, and the reply is returned unchanged.
                    if ((string)result.resultFlag == "1")
                    {
                        return retXElement;
                    }

                    // A missing failCode or failInfo becomes an empty string.
                    string failCode = result.failCode != null ? (string)result.failCode : string.Empty;
                    string failInfo = result.failInfo != null ? (string)result.failInfo : string.Empty;
                    LogHelper.Log<MFTDeclareFormProcessor>((string)result.failInfo);
                    return ErrRespons("0", failCode, failInfo);
                }
                catch (Exception ex)
                {
                    LogHelper.Log<MFTDeclareFormProcessor>(string.Format("{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Exception);
                    // The exception text becomes the fail info.
                    string failCode = result?.failCode != null ? (string)result?.failCode : string.Empty;
                    return ErrRespons("0", failCode, ex.ToString());
                }
            }
            // A null reply is reported as SendFailed.
            return ErrRespons("0", FailCodeEnum.SendFailed.ToString(), "Step6_Send_Required 后台返回空");
        }
        #endregion

        protected override string ModuleFolderName
        {
            get { return @"BatchImport"; }
        }
    }
}
