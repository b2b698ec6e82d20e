namespace MITEVEX.Imp.IFormProcessor
{
    /// <summary>
    /// Per-file (or per-run) state handed through the steps of a processor, which is shared and
    /// keeps none itself.
    /// </summary>
    public class FormContext
    {
        public Header Header { get; set; }

        /// <summary>
        /// The folder the attachments sit in (the extracted zip), or the message file itself.
        /// </summary>
        public string TempPath { get; set; }

        public string ClientId { get; set; }

        public string UserId { get; set; }

        public string PlatId { get; set; }

        public string CardPin { get; set; }

        /// <summary>
        /// The form setting's MsgFormat: "xml" or "json".
        /// </summary>
        public string Format2Server { get; set; }

        public string FormId { get; set; }

        public string SystemId { get; set; }

        public string SentBoxPath { get; set; }

        public string FailBoxPath { get; set; }

        public string InBoxPath { get; set; }

        public string RawMessageFileName { get; set; }

        public string RetFormat { get; set; }

        public bool IsHasPDF { get; set; }

        public bool IsPdfCheck { get; set; }

        public bool HasSendBeforeJob { get; set; }

        public bool SendBeforeEnable { get; set; }
    }

    /// <summary>
    /// The values of a message's SWImpHead.
    /// </summary>
    public class Header
    {
        public string CopMsgId { get; set; }

        public string MsgType { get; set; }

        public string FunctionCode { get; set; }

        public string Compress { get; set; }

        public string Format { get; set; }

        public string Version { get; set; }
    }
}
