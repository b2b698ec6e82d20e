/*
 * Small helpers: ASCII-only tests for identifier start and part characters, lenient object-to-bool
 * and object-to-int conversions with defaults, and a repeated-character string builder.
 */
using System;
using System.Text;

namespace TelraLia.Pub.Utils.util
{
    public class StrUtils
    {
        public static bool isJavaIdentifierStart(int c)
        {
            return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c == '_' || c == '$';
        }

        public static bool isJavaIdentifierPart(int c)
        {
            return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' ||
            c == '_' || c == '$';
        }




        public static bool Obj2bool(Object v, bool defaultValue)
        {
            if (v == null) return defaultValue;
            if (v is bool)
                return (bool)v;
            if (v is String)
                return ((String)v).ToLower().Equals("true");
            return defaultValue;
        }

        public static int Obj2int(Object v, int defaultValue)
        {
            if (v is Int32)
                return (int)v;
            if (v is Int64)
                return (int)(long)v;
            // Strings go through Int32.Parse, so text that is not a valid integer throws instead
            // of returning the default; Int64 values outside the int range are truncated by the
            // cast.
            if (v is String)
                return Int32.Parse((String)v);
            return defaultValue;
        }


        public static String NewString(char c, int count) {
            StringBuilder s = new StringBuilder();
            // A zero or negative count returns an empty string.
            for (; count > 0; count--) {
                s.Append(c);
            }
            return s.ToString();
        }

    }
}
