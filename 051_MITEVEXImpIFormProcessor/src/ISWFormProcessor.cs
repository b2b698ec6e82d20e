using System.Xml.Linq;

namespace MITEVEX.Imp.IFormProcessor
{
    /// <summary>
    /// The send pipeline of one form, exported under "&lt;SYSTEMID&gt;.&lt;FORMID&gt;". Each step
    /// returns the element for the next step; a result carrying a resultFlag child ends the run
    /// and becomes the receipt.
    /// </summary>
    public interface ISWFormProcessor
    {
        XElement Step1_MsgFormatVerify(XElement ele, FormContext context);

        XElement Step2_BizCheck_Optional(XElement ele, FormContext context);

        XElement Step3_PreProcess_Optional(XElement ele, FormContext context);

        XElement Step4_BizSignature_Optional(XElement ele, FormContext context);

        XElement Step5_MsgConvert_Required(XElement ele, FormContext context);

        /// <summary>
        /// rawEle is the message as it was sent, for step 7.
        /// </summary>
        XElement Step6_Send_Required(XElement ele, FormContext context, out XElement rawEle);

        XElement Step7_PostProcess_Optional(XElement ele, XElement resultEle, FormContext context);
    }

    /// <summary>
    /// Receipt fetching of one system, exported under "Receipt.&lt;SystemId&gt;": build the query,
    /// send it, save what came back.
    /// </summary>
    public interface ISWRetProcessor
    {
        XElement PreProcess(FormContext context);

        XElement ReceiveMsg(XElement ele);

        XElement PostProcess(XElement ret, FormContext context);
    }

    /// <summary>
    /// Receipt fetching in one call, with the request header given by the caller.
    /// </summary>
    public interface ISWRetProcess
    {
        XElement QueryAndSave(XElement header, FormContext context);
    }
}
