using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;

namespace MITEVEX.Import.Tests
{
    /// <summary>The files a user drops into the boxes: envelopes, declarations, attachments, raw manifests.</summary>
    public static class Messages
    {
        public static XElement Envelope(string copMsgId, string msgType, string functionCode, XElement data)
        {
            // The head fields are written in this order; HeaderJobTests reads them back by
            // position.
            return new XElement("SWImpMessage",
                new XElement("SWImpHead", new XElement("CopMsgId", copMsgId), new XElement("MsgType", msgType),
                    new XElement("FunctionCode", functionCode), new XElement("Format", "xml"),
                    new XElement("Compress", "0"), new XElement("Version", "1.0")),
                new XElement("SWImpData", data));
        }

        /// <summary>A declaration (报关单) with goods, containers, a licence, free text, signer and the given attachments.</summary>
        public static XElement Declaration(params string[] pdfNames)
        {
            // SendJobTests checks these values in the JSON output: 0102, CS001, R001, 2001100000,
            // C001 and C002, and 11.
            var dec = XElement.Parse(@"<DecMessage>
  <DecHead><CustomMaster>0102</CustomMaster><IEFlag>I</IEFlag><TradeCode>1101919107</TradeCode><TradeName>示例商行</TradeName><TrafMode>2</TrafMode></DecHead>
  <DecLists><DecList><GNo>1</GNo><CodeTS>2001100000</CodeTS><GName>醋渍黄瓜</GName><DeclPrice>20.13</DeclPrice></DecList></DecLists>
  <DecContainers><Container><ContainerId>C001</ContainerId><ContainerMd>L</ContainerMd></Container><Container><ContainerId>C002</ContainerId><ContainerMd>S</ContainerMd></Container></DecContainers>
  <DecLicenseDocus><LicenseDocu><DocuCode>1</DocuCode><CertCode>11</CertCode></LicenseDocu></DecLicenseDocus>
  <DecFreeTxt><RelId>R001</RelId><VoyNo>V001</VoyNo></DecFreeTxt>
  <DecSign><OperType>A</OperType><ClientSeqNo>CS001</ClientSeqNo></DecSign>
</DecMessage>");
            int i = 1;
            foreach (string pdf in pdfNames)
            {
                // EdocCode counts from 00000001 and has eight digits only up to the ninth PDF.
                // EdocCopId names the PDF inside the zip; EdocID and EdocOwnerName start empty,
                // and the send job fills them.
                dec.Add(new XElement("EdocRealation", new XElement("EdocID"), new XElement("EdocCode", "0000000" + i++),
                    new XElement("EdocFomatType", "US"), new XElement("EdocCopId", pdf), new XElement("EdocOwnerName")));
            }
            return dec;
        }

        public static XElement DecEnvelope(string copMsgId, params string[] pdfNames)
        {
            return Envelope(copMsgId, "SWDEC001", "0", Declaration(pdfNames));
        }

        /// <summary>An MT1101 manifest (function 2) as the manifest system writes it.</summary>
        public static XElement Manifest(string messageId)
        {
            // Tests find MessageID by its local name, so the namespace does not hinder the lookup.
            XNamespace ns = "http://www.chinaport.gov.cn/mft";
            return new XElement(ns + "Manifest",
                new XElement(ns + "Head", new XElement(ns + "MessageID", messageId), new XElement(ns + "FunctionCode", "2"),
                    new XElement(ns + "MessageType", "MT1101"), new XElement(ns + "SenderID", "1101919107")),
                new XElement(ns + "Declaration", new XElement(ns + "BorderTransportMeans", new XElement(ns + "JourneyID", "V001"))));
        }

        /// <summary>A one-page PDF showing the text.</summary>
        public static byte[] Pdf(string text)
        {
            // The text goes unescaped into a PDF string, so it must hold no parentheses or
            // backslashes.
            string content = "BT /F1 24 Tf 72 720 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                // Offsets count characters; they equal byte offsets only because the whole file is
                // ASCII.
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The cross-reference table starts with the free entry for object 0, so it has 5 + 1 =
            // 6 entries.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                // "D10" pads, for example, 9 to 0000000009; with " 00000 n \n" each entry is the
                // required 20 bytes.
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>Writes a zip of the named entries (XElement as XML text, byte[] as is).</summary>
        public static void Zip(string path, params Tuple<string, object>[] entries)
        {
            using (var zip = new ZipFile())
            {
                foreach (var entry in entries)
                {
                    var xml = entry.Item2 as XElement;
                    if (xml != null)
                    {
                        // XElement.ToString writes no XML declaration; the text is stored as
                        // UTF-8.
                        zip.AddEntry(entry.Item1, xml.ToString(), Encoding.UTF8);
                    }
                    else
                    {
                        // Any content that is neither an XElement nor a byte[] throws
                        // InvalidCastException here.
                        zip.AddEntry(entry.Item1, (byte[])entry.Item2);
                    }
                }
                zip.Save(path);
            }
        }

        public static Tuple<string, object> Entry(string name, object content)
        {
            return Tuple.Create(name, content);
        }
    }
}
