using Microsoft.Practices.Prism.PubSubEvents;

namespace MITEVEX.Imp.Common.Event
{
    /// <summary>
    /// 发送和接收数量事件
    /// </summary>
    public class SendOrRopNumEvent : PubSubEvent<SendOrRopNumData>
    {
    }

    /// <summary>
    /// Carries a progress count against a total, with UniqueKey telling apart concurrent send or
    /// receive runs.
    /// </summary>
    public class SendOrRopNumData
    {

        /// <summary>
        /// 已发送接收的文件数
        /// </summary>
        public int SendOrRopNum { get; set; }

        /// <summary>
        /// 总发送接收的文件数
        /// </summary>
        public int SendOrRopTotalNum { get; set; }

        /// <summary>
        /// 文件发送或者接收的唯一键值
        /// </summary>
        public string UniqueKey { get; set; }
    }
}
