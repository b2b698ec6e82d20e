/*
 * Parses JSON with recursive descent over tokens from LexTokenizer, using the token field as a
 * one-token lookahead: getToken peeks and caches, and setting token to null consumes. parse reads
 * one value and requires nothing to follow it. parseValue hands '[' and '{' to parseArray and
 * parseMap, negates a number after '-', and returns other non-Lex tokens as they are. A null token
 * means end of input, so a JSON null travels as the Lex.NULL sentinel and becomes null only when
 * stored or returned. Errors throw an Exception carrying the lexer's current line text.
 */
using System;
using System.Collections.Generic;


namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// JSON字符解析
    /// </summary>
    public sealed class JsonParser
    {
        /// <summary>
        /// 词法分析器
        /// </summary>
        private readonly LexTokenizer lexTokenizer;
        /// <summary>
        /// 获取要分析的字符串对象
        /// </summary>
        private Object token;

        /// <summary>
        /// 根据json字符串实例化一个分析器
        /// </summary>
        /// <param name="json">Json字符串</param>
        public JsonParser(String json)
        {
            lexTokenizer = new LexTokenizer(json);
        }

        /// <summary>
        /// 获取要分析的字符串
        /// </summary>
        /// <returns></returns>
        private Object getToken()
        {
            // Returns the cached token if one is waiting, otherwise reads the next one and caches
            // it.
            return token == null ? token = lexTokenizer.getToken() : token;
        }

        /// <summary>
        /// 创建分析异常
        /// </summary>
        /// <returns></returns>
        private Exception newParseError()
        {
            // The exception is thrown right here with LexTokenizer.getLineText() for context; the
            // Exception return type lets callers write throw newParseError().
            throw new Exception("Json分析错误：" + lexTokenizer.getLineText());
        }

        /// <summary>
        /// 开始解析
        /// </summary>
        /// <returns></returns>
        public Object parse()
        {
            Object o = parseValue();
            // Empty input fails because the first value is null, and trailing input such as "1 2"
            // fails because a second value parses.
            if (o == null || parseValue() != null)
            {
                throw newParseError();
            }

            return o == Lex.NULL ? null : o;
        }

        /// <summary>
        /// 解析值
        /// </summary>
        /// <returns></returns>
        private Object parseValue()
        {
            Object o = getToken();
            if (o == null) { return null; }

            if (o is Lex)
            {
                Lex l = (Lex)o;
                // A type-0 token is consumed and stands for JSON null.
                if (l.type == 0)//关键词
                {
                    token = null;
                    return Lex.NULL;
                } if (l.type == 1)
                {
                    char sCh = (char)l.value;
                    // After '-' the next value is parsed and negated if it is int, long or double;
                    // "-5" gives -5, while "-[1]" falls through to the parse error.
                    if (sCh == '-')
                    {
                        token = null;
                        object n = parseValue();
                        if (n is int) return -(int)n;
                        if (n is long) return -(long)n;
                        if (n is double) return -(double)n;
                    }
                    if (sCh == '[')
                    {
                        token = null;
                        return parseArray();
                    }
                    if (sCh == '{')
                    {
                        token = null;
                        return parseMap();
                    }
                }
                throw newParseError();
            }

            // Any non-Lex token is consumed and returned unchanged as the value.
            token = null;
            //单词
            return o;
        }

        /// <summary>
        /// 解析数组
        /// </summary>
        /// <returns></returns>
        private Object[] parseArray()
        {
            List<Object> l = new List<Object>();
            while (true)
            {
                Object o = getToken();
                // ']' ends the array; a ',' is consumed only after the first element, so one
                // before it reaches parseValue and fails. "[1,2]" yields an object[] with 1 and 2.
                if (o is Lex && ((Lex)o).type == 1)
                {
                    char sCh = (char)((Lex)o).value;
                    if (sCh == ']') { token = null; break; }
                    if (l.Count > 0 && sCh == ',') { token = null;/*忽略掉逗号*/ }
                }

                //尝试获取数组中的值
                Object v = parseValue();
                if (v == null) { throw newParseError(); }
                // Lex.NULL is stored as null.
                l.Add(v == Lex.NULL ? null : v);
            }
            return l.ToArray();
        }

        /// <summary>
        /// 解析对象
        /// </summary>
        /// <returns></returns>
        private IDictionary<string, Object> parseMap()
        {
            IDictionary<string, Object> map = new Dictionary<string, Object>();
            while (true)
            {
                Object o = getToken();
                if (o is Lex && ((Lex)o).type == 1)
                {
                    char sCh = (char)((Lex)o).value;
                    if (sCh == '}') { token = null; break; }
                    if (map.Count > 0 && sCh == ',') { token = null;/*忽略掉逗号*/ }
                }

                //尝试获取对象的中属性名
                o = getToken();
                String key;
                // A key is either a string token or the string value of a type-2 token; anything
                // else is an error.
                if (o is String) { key = (String)o; }
                else if (o is Lex && ((Lex)o).type == 2) { key = (String)((Lex)o).value; }
                else { throw newParseError(); }
                token = null;

                //冒号
                o = getToken();
                // A ':' must separate key and value.
                if (!(o is Lex && ((Lex)o).type == 1 && (char)((Lex)o).value == ':')) { throw newParseError(); }
                token = null;

                //再获取值
                Object v = parseValue();
                // A missing value is an error, and a repeated key makes Dictionary.Add throw
                // ArgumentException.
                if (v == null) { throw newParseError(); }

                //加入到Map中
                map.Add(key, v == Lex.NULL ? null : v);
            }
            return map;
        }
    }
}
