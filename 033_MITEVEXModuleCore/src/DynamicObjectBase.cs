/*
 * Backs dynamic members with a name-to-value dictionary: a write always stores or replaces the
 * value, and a read of an unknown name either creates it as an empty string or, with auto
 * properties off, fails. Because such a read adds the name, ContainsKey also turns true for names
 * that were only read, never written.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace MITEVEX.Module.Core
{
    public class DynamicObjectBase : DynamicObject
    {

        private Dictionary<string, object> _InnerObject = new Dictionary<string, object>();

        /// <summary>
        /// 是否启用自动成员机制
        /// </summary>
        private bool _AutoProperty = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="autoProperty">是否启用成员机制</param>
        public DynamicObjectBase(bool autoProperty = true)
        {
            _AutoProperty = autoProperty;
        }

        /// <summary>
        /// 重写获取成员方法
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            bool isSuccess = true;

            // e.g. with autoProperty on, reading Phone before any write returns "" and stores
            // Phone, so later reads return the same "".
            if (!_InnerObject.TryGetValue(binder.Name, out result))
            {
                if (_AutoProperty)
                {
                    result = string.Empty;
                    _InnerObject.Add(binder.Name, result);
                }
                else
                {
                    // Returning false makes the dynamic access fail in the caller's binder.
                    isSuccess = false;
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// 重写设置成员方法
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {

            _InnerObject[binder.Name] = value;

            return true;
        }

        /// <summary>
        /// 是否包括关键词字典
        /// </summary>
        /// <param name="key">需要判断的关键词</param>
        /// <returns>包括返回真，否则返回假</returns>
        public bool ContainsKey(string key)
        {
            return _InnerObject.ContainsKey(key);
        }
    }
}
