/*
 * Five MEF-exported message adapters that convert a message between object, JSON text, XML text
 * and XElement forms, each under its own contract name and created new for every import.
 * Object2Json converts any non-null input. The other four return null and any input of a type they
 * don't handle unchanged, so they can sit in an adapter chain where a step that doesn't apply does
 * nothing. None of the five reads systemId or transId, and only Json2Object reads targetType.
 */
using Microsoft.SW.Common.JsonUtility;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.XmlUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MITEVEX.Interface;
using MITEVEX.Interface.Model;
using System;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace Microsoft.SW.CommunicationSerivces
{
    [Export("Object2Json", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Object2Json : IMessageAdapter
    {
        #region IMessageAdapter

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            if (msg == null)
                return null;

            var type = msg.GetType();

            // The type check is exact, and text is returned as is, so an already serialized
            // message is not passed to the serializer again.
            if (type == typeof(string))
                return msg;

            // An XElement goes to the XML-specific converter, and any other object goes to the
            // general serializer.
            if (type == typeof(XElement))
                return JsonBuilder.XElementToJson(msg);

            return JsonBuilder.ToJson(msg);
        }

        #endregion IMessageAdapter
    }

    [Export("Json2Object", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Json2Object : IMessageAdapter
    {
        #region IMessageAdapter

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            // The input passes through when it is null, is not text, or text is the requested
            // type, so an object that is already deserialized is left alone.
            if (msg == null || msg.GetType() != typeof(string) || targetType == typeof(string))
                return msg;

            // For an XElement target the JSON text is first converted to XML text and then parsed.
            if (targetType == typeof(XElement))
                return XmlHelper.ConvertStr2Object<XElement>(JsonHelper.ConvertToXml(msg.ToString()));

            // Any other target type is deserialized directly from the JSON text.
            return JsonHelper.ConvertToObj(targetType, msg.ToString());
        }

        #endregion IMessageAdapter
    }

    [Export("String2Xml", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class String2Xml : IMessageAdapter
    {
        #region IMessageAdapter

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            if (msg == null || msg.GetType() != typeof(string))
                return msg;

            // This uses the same JSON-to-XML helper as Json2Object's XElement case, but it stops
            // before parsing into an XElement.
            return JsonHelper.ConvertToXml(msg.ToString());
        }

        #endregion IMessageAdapter
    }

    [Export("XElement2Json", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class XElement2Json : IMessageAdapter
    {
        #region IMessageAdapter

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            if (msg == null || msg.GetType() != typeof(XElement))
                return msg;

            // Only an exact XElement is converted, and anything else is returned untouched.
            return JsonBuilder.XElementToJson(msg);
        }

        #endregion IMessageAdapter
    }

    [Export("Xml2XElement", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Xml2XElement : IMessageAdapter
    {
        #region IMessageAdapter

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            if (msg == null || msg.GetType() != typeof(string))
                return msg;

            // XML text is parsed into an XElement, and non-text input passes through.
            return XmlHelper.ConvertStr2Object<XElement>(msg.ToString());
        }

        #endregion IMessageAdapter
    }
}
