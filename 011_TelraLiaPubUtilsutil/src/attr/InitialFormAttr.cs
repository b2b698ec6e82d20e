using System;

namespace TelraLia.Pub.Utils.attr
{
    /// <summary>
    /// 标记插件方法在调用前需要的窗体: 由服务在界面线程上创建一次并按方法名缓存, AutoShowForm 时显示.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class InitialFormAttr : Attribute
    {
        /// <summary>
        /// formType is stored as given and not checked here.
        /// </summary>
        public InitialFormAttr(Type formType)
        {
            FormType = formType;
        }

        public Type FormType { get; private set; }

        /// <summary>
        /// False unless set where the attribute is applied.
        /// </summary>
        public bool AutoShowForm { get; set; }
    }
}
