/*
 * Declares a card service contract whose operations each take a system identifier and return a
 * Json.NET JObject, plus a string-only record describing a PDF file for batch signing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
namespace MITEVEX.Interface
{
    /// <summary>
    /// Carries per-file details into LocalPdfBatchAddSign; every property is an unvalidated string.
    /// </summary>
    public class PdfFileInfo
    {
        public string fileName { get; set; }
        public string datetiem { get; set; }
        public string Edoc_code { get; set; }
        public string Edoc_Name { get; set; }
    }

    public interface ICardService
    {
        JObject SpcInitEnv(string systemId);
        JObject SpcClearEnv(string systemId);
        JObject VerifyPIN(string systemId, string passwd);
        JObject SpcSignData(string systemId, string inputData);
        JObject SpcSignDataAsPEM(string systemId, string inData);
        JObject SpcSignPemDataAsPEM(string systemId, string inData);
        JObject SpcSignDataNoHash(string systemId, string inData);
        JObject SpcSignDataNoHashAsPEM(string systemId, string inData);
        JObject SpcSHA1Digest(string systemId, string szInfo);
        JObject SpcSHA1DigestAsPEM(string systemId, string szInfo);
        /// <summary>
        /// Takes bare file names, whereas LocalPdfBatchAddSign takes PdfFileInfo records; both also
        /// take a shared filePath.
        /// </summary>
        JObject LocalPdfBatchCheck(string systemId, string assono, string filePath, List<string> fileNames);
        JObject LocalPdfBatchAddSign(string systemId, string assono, string filePath, List<PdfFileInfo> filesInfo);
    }
}
