using System;
using System.IO;
using System.Text;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// Hand-written lexer over a TextReader. Field c is a one-char lookahead: 0 means empty, and
    /// read() refills it only when empty, so code must set c = 0 to consume a char.
    /// </summary>
    public class LexTokenizer
    {
        //These are members for the basic tokenizer class
        private int lineNo = 1;
        private StringBuilder lineText = new StringBuilder();
        private char strDelim = '"';
        private char strDelim2 = '\0'; //alt delim. 0=none
        private readonly TextReader reader = null;
        private bool enableNewLineInString = false;
        private bool caseSensitive = true;
        public Object endToken = null;  //what to return from nextToken() on EOF
        /// <summary>
        /// Holds the last char read, -1 at EOF, or 0 when consumed. A real NUL in the input is
        /// therefore seen as empty and read again.
        /// </summary>
        private int c = 0;  //char buffer

        public LexTokenizer(TextReader reader)
        {
            this.reader = reader;
        }

        public LexTokenizer(String text)
        {
            reader = new StringReader(text);
        }

        /// <summary>
        /// Returns the buffered char without consuming it. Calling read() twice with no c = 0
        /// between gives the same char both times.
        /// </summary>
        public int read()
        {

            // A newline starts a fresh lineText, so getLineText() holds only the chars read since
            // the last '\n'.
            if (c == 0)
            {
                c = reader.Read();
                if (c >= 0)
                    lineText.Append((char)c);
                if (c == '\n')
                {
                    lineNo++;
                    lineText = new StringBuilder();
                }
            }
            return c;
        }

        public int getLineNo()
        {
            return lineNo;
        }

        public String getLineText()
        {
            return lineText.ToString();
        }




        /// <summary>
        /// Set syntax is like "a-zA-Z0-9". For example, "0-9a-f" holds the ranges 0..9 and a..f. A
        /// trailing "x-" with no upper bound runs up to 0x100.
        /// </summary>
        private static bool charInSet(int c,String set)
        {
            int n = set.Length;
            for(int i=0; i<n; )
            {   //syntax is "...a-zA-Z..."
                if(i<n-1 && set[i+1]=='-')
                {           //a char range
                    int lo = set[i];
                    int hi = i+2<n ? set[i+2] : 0x100;
                    if(lo<=c && c<=hi) return true;
                    i += 3;
                }
                else if(c== set[i++]) return true;
            }
            return false;
        }

        public static bool isIdentifierStart(char c)
        {   //java says know char: JLS 3.8.1. 
            return StrUtils.isJavaIdentifierStart(c);
        }

        public static bool isIdentifierPart(char c)
        {
            return StrUtils.isJavaIdentifierPart(c);
        }





        //return word with chars in [set] , call this for int constants [0-9] or real number [0-9.]
        public String getWord(String set)
        {
            StringBuilder s = new StringBuilder();
            // Stops on EOF (-1) or an empty buffer. The char that fails the set stays buffered for
            // the next reader.
            while(read()>0)
            {
                if(set==null && isIdentifierPart((char)c) ||
                    set!=null && charInSet(c,set))
                {
                    s.Append((char)c);
                    c = 0;
                }
                else break;
            }
            return s.ToString();
        }

        public void setStringDelim(char d)
        {// double delim
            strDelim=d;
        }

        public void setStringDelim2(char d)
        {// single delim
            strDelim2=d;
        }

        /// <summary>
        /// Reads up to max hex digits and stops at the first non-hex char, leaving it buffered. For
        /// example, \x4 followed by 'g' gives 0x04. Any bits above 16 are lost in the cast to char.
        /// </summary>
        protected char readXChar(int max)
        {
            int n=0;
            for(int i=0;i<max;i++)
            {
                read();
                if('0'<=c && c<='9')
                {
                    n = (n<<4)|(c-'0');
                    c = 0;
                }
                else if('a'<=c && c<='f')
                {
                    n = (n<<4)|(10+(c-'a'));
                    c = 0;
                }
                else if('A'<=c && c<='F')
                {
                    n = (n<<4)|(10+(c-'A'));
                    c=0;
                }
                else
                    break;
            }
            return (char)n;
        }

        public void setEnableNewLineInString(bool enableNewLineInString) {
            this.enableNewLineInString = enableNewLineInString;
        }


        //supports C# notation of \x?? and \u???? only
        protected String readString(char strDelim)
        {
            // Consumes the opening delimiter. It returns null if the next char is not strDelim.
            if(read()!=strDelim) return null;
            c = 0;
            StringBuilder s=new StringBuilder(512);
            while (true)
            {
                if ((c = read()) == strDelim)
                {
                    c = 0;
                    break;
                }
                // 0x5C is the backslash. After an escape, any char with no case in the switch
                // (such as the quote or the backslash itself) is appended as is.
                if (c == 0x5C)
                {
                    c = 0;
                    read();
                    switch (c)
                    {
                        case 'x':
                            c = 0;
                            // continue skips the shared append below, because readXChar has
                            // already consumed its digits and left the next char buffered.
                            s.Append(readXChar(2));
                            continue;
                        case 'u':
                            c = 0;
                            s.Append(readXChar(4));
                            continue;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                    } //switch
                    s.Append((char)c);
                    c = 0;
                    continue;
                } //if
                // An unterminated string ends at EOF, or at a newline unless that is enabled. The
                // newline stays buffered and is not consumed here.
                if ((c == '\n' && !this.enableNewLineInString) || c == -1) break;
                s.Append((char)c);
                c = 0;
            }
            return s.ToString();
        }

        /// <summary>
        /// Returns Int32, Int64, Double, bool, string, char, Lex, or endToken at EOF. endToken is
        /// handed back once and then reset to null.
        /// </summary>
        public Object getToken()
        {
            while(read()!=-1)
            {
                if('0'<=c && c<='9')
                {   //a number
                    String w;
                    if(c=='0')
                    {   //0[xX]hexnum
                        c = 0;
                        // After "0x", digits are parsed as hex. An 'L' suffix gives Int64.
                        // Otherwise the value is folded into int, so 0xFFFFFFFF becomes -1.
                        if(read()=='x' || c=='X')
                        {
                            c = 0;
                            w = getWord("0-9a-fA-F");
                            if(read()=='l' || c=='L')
                            {
                                c = 0;
                                return Int64.Parse(w,System.Globalization.NumberStyles.HexNumber);
                            }
                            ///////////////////parse integer
                            while(w.Length>8 && w[0]=='0') w = w.Substring(1);
                            if(w.Length>0 && w[0]>='8')
                                return (int)Int64.Parse(w,System.Globalization.NumberStyles.HexNumber);
                            return Int32.Parse(w,System.Globalization.NumberStyles.HexNumber);
                        }
                    }
                    // After a lone '0' has been consumed, this word may be empty. That is why the
                    // empty-string cases below are treated as 0.
                    w = getWord("0-9");
                    if(read()=='.')
                    {   //real number
                        c = 0;
                        String m = getWord("0-9");
                        if(read()=='e' || c=='E')
                        {
                            c = 0;
                            bool neg = false;
                            if((neg=read()=='-') || c=='+') c=0;
                            return Double.Parse(w+'.'+m+'E'+(neg?"-":"")+getWord("0-9"));
                        }
                        // Double.Parse uses the current culture. With a comma as the decimal
                        // separator, "1.5" can parse differently or throw.
                        return Double.Parse(w+'.'+m);
                    }
                    if(read()=='l' || c=='L')
                    {
                        c = 0;
                        return w.Length==0?0L:Int64.Parse(w);
                    }
                    if(read()=='e' || c=='E')
                    {
                        c = 0;
                        bool neg = false;
                        if((neg=read()=='-') || c=='+') c=0;
                        return Double.Parse((w.Length==0?"0":w)+'E'+(neg?"-":"")+getWord("0-9"));
                    }
                    int iv;
                    return w.Length==0 ? 0 : Int32.TryParse(w, out iv) ? (object)iv : Int64.Parse(w);
                }
                else if(isIdentifierStart((char)c))
                {   //a C# identifier
                    String w = getWord(null);
                    if(!caseSensitive)
                        w = w.ToLower();
                    // true, false and null come back as bool and Lex.NULL. Case-insensitive mode
                    // lowercases first, so "TRUE" also matches.
                    if(w.Equals("true")) return true;
                    else if(w.Equals("false")) return false;
                    else if(w.Equals("null")) return Lex.NULL;
                    return new Lex(Lex.ID,w);
                }
                else if(c==strDelim || c==strDelim2)
                {   //string constant
                    return readString((char)c);
                }
                else if(c=='\'')
                {   //char constant
                    c = 0;
                    char d = (char)read();
                    c = 0;
                    // "''" yields '\0'. Any bad char literal returns null, which is also what EOF
                    // returns while endToken is null.
                    if(d=='\'') return '\0';
                    read();
                    if(d=='\\')
                    {
                        char p = (char)c;
                        c = 0;
                        read();
                        switch(p)
                        {
                        case 'x': c=0; d=readXChar(2); break;
                        case 'u': c=0; d=readXChar(4); break;
                        case 'n': d = '\n'; break;
                        case 'r': d = '\r'; break;
                        case 't': d = '\t'; break;
                        case '\'': d = '\''; break;
                        case 'b': d = '\b'; break;
                        }
                    }
                    if (c == '\'')
                    {
                        c = 0;
                        return d;
                    }

                    return null;
                }

                // Any other char is consumed here. Whitespace and control chars at or below ' '
                // are dropped silently.
                int c1 = c;
                c = 0;

                if(c1=='/')
                {   //comment
                    read();
                    if(c=='/')
                    {   //to EOL
                        // A line comment consumes its newline too, and EOF (-1) ends the loop.
                        do{ c=0; read(); }while(c!='\n' && c > 0);
                        c = 0;
                        continue;
                    }
                    else if(c=='*')
                    {   //until */
                        do
                        {
                            c=0;
                            if(read()=='*')
                            {
                                c=0;
                                if(read()=='/' || c <= 0)
                                    break;
                            }
                        }while(c > 0);
                        c=0;
                        continue;
                    }
                }

                if(c1>' ')
                {
                    // Refills the lookahead before returning. The returned token does not use it.
                    read();
                    return new Lex(Lex.CHAR,(char)c1);
                }
            }
            Object t=endToken;
            endToken=null;
            return t;
        }
    }

    /// <summary>
    /// Token for identifiers (ID), single symbol chars (CHAR), and the shared NULL singleton.
    /// </summary>
    public sealed class Lex
    {
        public const int NULLCONST=0, CHAR=1, ID=2;
        public static Lex NULL=new Lex(NULLCONST,null);

        public readonly int type;
        public readonly Object value;
        public Lex(int type, Object value)
        {
            this.type = type;
            this.value = value;
        }

        public override string ToString()
        {
            if(type==NULLCONST) return "null";
            if(type==CHAR) return "'"+value+"'";
            if(type==ID) return "id("+value+")";
            return "???";
        }
    }
}
