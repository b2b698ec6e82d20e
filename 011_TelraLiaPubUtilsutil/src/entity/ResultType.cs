using System.Collections.Generic;

namespace TelraLia.Pub.Utils.entity
{
    /// <summary>
    /// 插件及内置方法的返回结果, 序列化为 {"Result":bool,"Data":[...],"Error":[...]}.
    /// </summary>
    public class ResultType
    {
        public bool Result { get; set; }

        /// <summary>
        /// Both lists start empty so addData and addError need no setup; setting either to null
        /// makes them throw.
        /// </summary>
        public List<object> Data { get; set; } = new List<object>();

        public List<object> Error { get; set; } = new List<object>();

        public void addData(object data)
        {
            Data.Add(data);
        }

        public void addError(object error)
        {
            Error.Add(error);
        }
    }
}
