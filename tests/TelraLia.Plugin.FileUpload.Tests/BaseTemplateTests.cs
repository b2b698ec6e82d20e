using System;
using System.Collections.Generic;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using Xunit;

namespace TelraLia.Plugin.FileUpload.Tests
{
    /// <summary>
    /// The plug-ins' shared argument check and call template.
    /// </summary>
    public class BaseTemplateTests
    {
        private static readonly LoggerHelper logger = new LoggerHelper("BaseTemplateTests");

        private static bool Check(Dictionary<string, object> args, string name, out ResultType result)
        {
            result = new ResultType();
            return BaseTemplate.CheckArgs(ref result, args, name);
        }

        [Fact]
        public void BareNameNeedsOnlyTheKey()
        {
            ResultType result;
            // A bare name only needs the key to be present. An empty value passes.
            Assert.True(Check(new Dictionary<string, object> { { "rootPath", "" } }, "rootPath", out result));

            Assert.False(Check(new Dictionary<string, object>(), "rootPath", out result));
            Assert.False(result.Result);
            Assert.Equal("Err:Base50000", result.Error[1]);
        }

        [Fact]
        public void DollarNameNeedsANonEmptyValue()
        {
            ResultType result;
            // With the "$_" prefix the key is the name after it, and its value must not be empty.
            Assert.True(Check(new Dictionary<string, object> { { "cookies", "a=b" } }, "$_cookies", out result));

            Assert.False(Check(new Dictionary<string, object> { { "cookies", "" } }, "$_cookies", out result));
            Assert.Equal(new object[] { "参数获取失败,args中必须要包含必要的参数:cookies!", "Err:Base50000" }, result.Error);
        }

        [Fact]
        public void EscapingExceptionBecomesTheErrorCode()
        {
            TemplateCallBack fails = (ref ResultType r) => { throw new InvalidOperationException("boom"); };

            // An exception that escapes the callback becomes a failed result. Without a code of
            // its own it gets Err:Base60000.
            var result = BaseTemplate.CheckArgsInvoike(logger, new Dictionary<string, object>(), fails);
            // A code passed in replaces Err:Base60000.
            var withCode = BaseTemplate.CheckArgsInvoike(logger, new Dictionary<string, object>(), "Err:Test1", fails);

            Assert.False(result.Result);
            Assert.Equal("Err:Base60000", result.Error[1]);
            Assert.Equal("Err:Test1", withCode.Error[1]);
        }
    }
}
