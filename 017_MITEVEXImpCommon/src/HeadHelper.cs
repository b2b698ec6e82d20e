/*
 * Builds a message header element for a business type from the current user's account data, which
 * it reads from the data layer object the service locator returns.
 */
using Microsoft.Practices.ServiceLocation;
using System.Dynamic;
using MITEVEX.Imp.Common.Helper;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace MITEVEX.Imp.Common
{
    public static class HeadHelper
    {

        public static XElement GetHeader(string bizType)
        {

        
            dynamic xmlInfo = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
            // The user's XmlInfo must be an XElement, or the cast throws at runtime.
            dynamic xmlDE = XElementHelper.AsDE((XElement)xmlInfo.User.XmlInfo);
            dynamic pack = XElementHelper.NewRoot();

            pack.userId = (string)xmlDE.accountVO.accountName;


            pack.platId = (string)xmlDE.accountVO.extendAttributes.platId;

            pack.msgType = bizType;

            pack.functionCode = "";

            pack.compress = "0";
           
            pack.format = "json";
            pack.signature = "";

            // The root element that the assignments above filled in.
            return pack.Element;
        }
    }
}
