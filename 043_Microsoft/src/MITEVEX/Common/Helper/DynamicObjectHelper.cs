/*
 * Reads a named member from an object at run time by calling its TryGetMember through dynamic
 * dispatch, with a binder that ignores case unless told otherwise.
 */
using System;

namespace MITEVEX.Common.Helper
{
    /// <summary>
    /// 获取dynamic对应属性值
    /// </summary>
    public static class DynamicObjectHelper
    {
        private class SomeTempBinder : System.Dynamic.GetMemberBinder
        {
            public SomeTempBinder(String name) : this(name, true) { }
            public SomeTempBinder(String name, Boolean ignoreCase) : base(name, ignoreCase) { }
            public override System.Dynamic.DynamicMetaObject FallbackGetMember(System.Dynamic.DynamicMetaObject target, System.Dynamic.DynamicMetaObject errorSuggestion)
            {
                return target;
            }
        }
        public static Object GetProperty(Object obj, String propertyName)
        {
            Object rValue;
            dynamic d = obj;
            // Bound at run time, so obj must expose TryGetMember(GetMemberBinder, out object), as
            // DynamicObject does; a false result is returned as null.
            if (d.TryGetMember(new SomeTempBinder(propertyName), out rValue))
                return rValue;
            else
                return null;
        }
    }
}
