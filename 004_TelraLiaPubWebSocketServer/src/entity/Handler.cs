/*
 * Holds one configured handler entry: a key, an assembly string, a type name and a remark.
 * Equality, hashing and ordering all go by Key alone.
 */
using System;

namespace TelraLia.Pub.WebSocketServer.entity
{
    public class Handler
    {
        private string key;

        private string assemblyString;

        private string type;

        private string remark;

        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        public string AssemblyString
        {
            get { return this.assemblyString; }
            set { this.assemblyString = value; }
        }

        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public string Remark
        {
            get { return this.remark; }
            set { this.remark = value; }
        }

        /// <summary>
        /// Two handlers with the same Key are equal whatever their other fields; null or a
        /// non-Handler object gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Handler h = obj as Handler;
            if (null == h)
            {
                return false;
            }

            return this.Key == h.Key;
        }

        /// <summary>
        /// Orders handlers by ordinal-free string comparison of their keys.
        /// </summary>
        public int CompareTo(Handler other)
        {
            return this.Key.CompareTo(other.Key);
        }

        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }
    }
}
