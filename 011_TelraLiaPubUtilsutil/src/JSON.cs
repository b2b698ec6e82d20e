/*
 * Turns .NET values into JavaScript literal text and parses JSON back through JsonParser.
 * encodeObject dispatches on the runtime type and recurses into dictionaries and arrays. Strings
 * are escaped by toJsString with '<' and '>' forced into \x escapes, and dictionary keys stay
 * unquoted when isValidID accepts them. DateTime becomes a new Date(...) call and exceptions new
 * Error(...), while other values go through invariant-culture Convert.ToString, so 1.5 prints as
 * 1.5 in any locale. Because of these forms the output is JavaScript and not always strict JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// JSON转化相关工具
    /// </summary>
    public class JSON
    {
        /// <summary>
        /// 将文本内容经过JavaScript编码后输出到SB中
        /// </summary>
        /// <param name="sb">字符串缓冲</param>
        /// <param name="text">要编码的文本</param>
        /// <param name="delim">字符串的分解符号(' | ")</param>        
        public static void toJsString(StringBuilder sb, String text, char delim)
        {
            // With no forced characters, only the delimiter, backslash, tab, CR and LF are
            // escaped.
            toJsString(sb, text, delim, null);
        }

        /// <summary>
        /// 将文本内容经过JavaScript编码后输出到SB中
        /// </summary>
        /// <param name="sb">字符串缓冲</param>
        /// <param name="text">要编码的文本</param>
        /// <param name="delim">字符串的分解符号(' | ")</param>        
        /// <param name="forecEncodeChars">强制需要对所有HTML特殊字符进行编码的字符</param>
        public static void toJsString(StringBuilder sb, String text, char delim, String forecEncodeChars)
        {
            // Null text emits a bare null with no delimiters.
            if (text == null)
            {
                sb.Append("null");
                return;
            }

            sb.Append(delim);
            int l = text.Length;
            for (int i = 0; i < l; i++)
            {
                char ch = text[i];
                // The delimiter gets a backslash and is then appended below; with '"', He said
                // "hi" becomes "He said \"hi\"", while single quotes pass through.
                if (ch == delim)
                {
                    sb.Append('\\');
                }
                else
                {
                    switch (ch)
                    {
                        // The backslash is written here and the original one below, doubling it.
                        case '\\':
                            sb.Append('\\');
                            break;
                        case '\t':
                            sb.Append('\\');
                            ch = 't';
                            break;
                        case '\r':
                            sb.Append('\\');
                            ch = 'r';
                            break;
                        case '\n':
                            sb.Append('\\');
                            ch = 'n';
                            break;
                        default:
                            // Forced characters below 255 become \x and two uppercase hex digits,
                            // so '<' gives \x3C and '>' gives \x3E; continue skips the plain
                            // append below.
                            if (forecEncodeChars != null && forecEncodeChars.IndexOf(ch) >= 0)
                            {
                                if (ch < 255)
                                {
                                    int hex = ch >> 4, n = ch & 0xF;
                                    sb.Append("\\x")
                                        .Append((char)(hex >= 10 ? hex - 10 + 'A' : hex + '0'))
                                        .Append((char)(n >= 10 ? n - 10 + 'A' : n + '0'));

                                    continue;
                                }

                                int h1 = (ch >> 12) & 0xF, h2 = (ch >> 8) & 0xF, h3 = (ch >> 4) & 0xF, h4 = ch & 0xF;
                                sb.Append("\\u")
                                    .Append((char)(h1 >= 10 ? h1 - 10 + 'A' : h1 + '0'))
                                    .Append((char)(h2 >= 10 ? h2 - 10 + 'A' : h2 + '0'))
                                    .Append((char)(h3 >= 10 ? h3 - 10 + 'A' : h3 + '0'))
                                    .Append((char)(h4 >= 10 ? h4 - 10 + 'A' : h4 + '0'));
                                continue;
                            }
                            break;
                    }
                }
                sb.Append(ch);
            }
            sb.Append(delim);
        }

        /// <summary>
        /// 判断是否都是0,从指定的索引开始判断
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        private static bool isAllZero(int[] arr, int from)
        {
            for (; from < arr.Length; from++)
            {
                if (arr[from] != 0) { return false; }
            }
            return true;
        }

        /// <summary>
        /// 判断字段是否是一个可用的ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool isValidID(String id)
        {
            // Null or empty is rejected; the first character must pass
            // StrUtils.isJavaIdentifierStart and each later one isJavaIdentifierPart.
            int len = id == null ? 0 : id.Length;
            if (len == 0 || !StrUtils.isJavaIdentifierStart(id[0])) { return false; }

            for (int i = 1; i < len; i++)
            {
                if (!StrUtils.isJavaIdentifierPart(id[i])) { return false; }
            }

            return true;
        }

        /// <summary>
        /// 将对象编码成JSON格式
        /// </summary>        
        /// <param name="sb">字符串缓冲区</param>
        /// <param name="v">要编码成字符串的对象</param>        
        public static void encodeObject(StringBuilder sb, Object v) { encodeObject(sb, v, false); }

        /// <summary>
        /// 将对象编码成JSON格式
        /// </summary>        
        /// <param name="sb">字符串缓冲区</param>
        /// <param name="v">要编码成字符串的对象</param>
        /// <param name="forceQuoteName">是否强制对对象的名称加双引号</param>
        public static void encodeObject(StringBuilder sb, Object v, bool forceQuoteName)
        {
            // Strings are checked first and use double quotes with '<' and '>' forced into
            // escapes.
            if (v is String)
            {
                toJsString(sb, (String)v, '"', "<>");
                return;
            }
            else if (v is DateTime)
            {
                DateTime d = (DateTime)v;
                // The month is written minus one to suit JavaScript's zero-based Date months, so
                // March (Month 3) is written as 2. A value at exactly midnight gives three
                // arguments, any other time seven, down to milliseconds.
                sb.Append("new Date(").Append(d.Year).Append(',')
                    .Append(d.Month - 1).Append(',').Append(d.Day);
                if (d.Hour > 0 || d.Minute > 0 || d.Second > 0 || d.Millisecond > 0)
                {
                    sb.Append(',').Append(d.Hour).Append(',').Append(d.Minute).Append(',').Append(d.Second).Append(',').Append(d.Millisecond);
                }
                sb.Append(")");
                return;
            }
            else if (v is IDictionary)
            {
                IDictionary o = (IDictionary)v;
                sb.Append('{');
                int i = 0;
                // i tracks whether a comma is needed before the next pair.
                foreach (Object key in o.Keys)
                {
                    if (i > 0) { sb.Append(','); }
                    // With forceQuoteName, every key is quoted, even ones that are valid
                    // identifiers.
                    if (!forceQuoteName && isValidID(key.ToString()))
                    {
                        // Unquoted keys are valid identifiers; quoted keys are escaped like
                        // string values.
                        sb.Append(key).Append(':');
                    }
                    else { toJsString(sb, key.ToString(), '"', "<>"); sb.Append(':'); }

                    // Nested values keep the caller's forceQuoteName.
                    encodeObject(sb, o[key], forceQuoteName);
                    i++;
                }
                sb.Append('}');
                return;
            }
            else if (v is Array)
            {
                Array arr = (Array)v;
                sb.Append('[');
                // GetValue with one index means only one-dimensional arrays are handled; a
                // multi-dimensional one makes it throw.
                for (int i = 0, len = arr.Length; i < len; i++)
                {
                    if (i > 0) { sb.Append(','); }
                    encodeObject(sb, arr.GetValue(i), forceQuoteName);
                }
                sb.Append(']');
                return;
            }
            else if (v is char || v is Char)
            {
                // Characters are written in single quotes with no forced escapes.
                toJsString(sb, v.ToString(), '\'');
                return;
            }
            else if (v is Exception)
            {
                sb.Append("new Error(");
                // Only the exception message is kept, as a double-quoted string.
                toJsString(sb, ((Exception)v).Message, '"');
                sb.Append(')');
                return;
            }
            else if (v is bool || v is Boolean)
            {
                // True and False become the JavaScript literals true and false.
                sb.Append(v.ToString().ToLower());
                return;
            }
            else { sb.Append(v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// 将一个对象使用JSON格式编码,返回编码后的字符串
        /// </summary>
        /// <param name="v">要编码的对象</param>        
        /// <returns>返回经JSON编码后的字符串</returns>
        public static String encode(object v)
        {
            // Always encodes with unquoted identifier keys where allowed.
            StringBuilder sb = new StringBuilder();
            encodeObject(sb, v);
            return sb.ToString();
        }

        /// <summary>
        /// 将JSON格式的字符串转化为一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">json字符串数据</param>
        /// <returns>返回根据指定的字符串生成的对象</returns>
        public static T decode<T>(String json)
        {
            // The parser returns IDictionary<string, object> for objects and object[] for arrays,
            // so T must match the input or the cast throws.
            return (T)new JsonParser(json).parse();
        }
    }
}
