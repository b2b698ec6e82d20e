/*
 * Reassembles one text message that arrives split into blocks, each a 128-character header
 * followed by a payload. AddData accepts blocks one at a time. It checks each block against the
 * key taken from the first block, its sequence number, its declared payload length and its own
 * check code. Check then re-validates every stored block and compares the joined payload against
 * the declared total length and the shared check code. On success it caches the joined payload,
 * which GetData returns. The check code and guid are read lazily from the first stored block and
 * cached in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelraLia.Pub.Utils.util;

namespace TelraLia.Pub.WebSocketServer.entity
{
    public class DataBlocks
    {
        /// <summary>
        /// Block count from the header of the most recently accepted block. It stays 0 until a
        /// block is accepted, and HasNext reads 0 as still expecting more.
        /// </summary>
        private int count;

        /// <summary>
        /// Filled from the first stored block by GetCheckCode; empty means not yet read.
        /// </summary>
        private string checkCode = string.Empty;

        private string guid = string.Empty;

        /// <summary>
        /// Accepted blocks in arrival order, so index i holds the block whose header sequence field
        /// is i.
        /// </summary>
        private List<string> messages = new List<string> ();

        /// <summary>
        /// Joined payload, set only when Check succeeds.
        /// </summary>
        private string data = string.Empty;

        public DataBlocks()
        {
        }

        /// <summary>
        /// Header characters 8 to 11 hold the check code shared by all blocks of one message. Any
        /// string shorter than the 128-character header throws.
        /// </summary>
        public static string GetCheckCode(string message)
        {
            if (message.Length < 128)
            {
                throw new Exception("传入的参数(参数长度)错误.");
            }

            string code = message.Substring(8, 4);
            return code;
        }

        /// <summary>
        /// Characters 44 to 79 hold the 36-character identifier that, with the check code, groups
        /// blocks into one message.
        /// </summary>
        public static string GetGuid(string message)
        {
            if (message.Length < 128)
            {
                throw new Exception("传入的参数(参数长度)错误.");
            }

            string g = message.Substring(44, 36);
            return g;
        }

        public static string GetKey(string message)
        {
            return GetCheckCode(message) + GetGuid(message);
        }

        public bool IsEmpty()
        {
            return this.messages.Count == 0;
        }

        /// <summary>
        /// With count 3, two stored blocks give true and three give false; before any block is
        /// accepted count is 0, so the result is true.
        /// </summary>
        public bool HasNext()
        {
            return this.count == 0 || this.count > this.messages.Count;
        }

        /// <summary>
        /// The sequence number the next AddData call will accept.
        /// </summary>
        public int NextBlockNum()
        {
            return this.messages.Count;
        }

        /// <summary>
        /// Returns empty when no block is stored, so an empty GetKey result tells AddData it is
        /// handling the first block.
        /// </summary>
        public string GetCheckCode()
        {
            if (messages.Count == 0)
            {
                return string.Empty;
            }

            if (string.Empty.Equals(this.checkCode))
            {
                checkCode = DataBlocks.GetCheckCode(messages[0]);
            }

            return checkCode;
        }

        public string GetGuid()
        {
            if (this.messages.Count == 0)
            {
                return string.Empty;
            }

            if (string.Empty.Equals(this.guid))
            {
                this.guid = DataBlocks.GetGuid(this.messages[0]);
            }

            return this.guid;
        }

        public string GetKey()
        {
            return this.GetCheckCode() + this.GetGuid();
        }

        /// <summary>
        /// 0 成功 
        /// 2 key值不匹配
        /// 3 数据包自身的校验失败
        /// </summary>
        /// <param name="message"></param>
        public int AddData(string message)
        {
            // For the first block the key is empty and any key passes; later blocks must match
            // characters 8 to 11 and 44 to 79 of the first.
            string key = this.GetKey();
            // 已经有了数据
            if (!string.Empty.Equals(key))
            {
                string key2 = DataBlocks.GetKey(message);
                // key 不匹配. 
                if (!(key.Equals(key2)))
                {
                    return 2;
                }
            }

            // Characters 80 to 83 give the sequence number. Blocks must arrive as 0, 1, 2 and so
            // on; a block out of order returns 3 and is not stored.
            string sn = message.Substring(80, 4);
            int block = Convert.ToInt32(sn);
            // 顺序不匹配, 
            if (block != messages.Count)
            {
                return 3;
            }

            // Characters 32 to 39 give the payload length; for example "00000300" requires a block
            // of exactly 428 characters.
            string len = message.Substring(32, 8);

            int len2 = Convert.ToInt32(len);

            if (len2 + 128 != message.Length)
            {
                return 3;
            }

            string thisCheck = message.Substring(12, 4);
            if (!(thisCheck.Equals(DIGEST.CheckCode(message.Substring(128)))))
            {
                return 3;
            }

            string messagesnum = message.Substring(40, 4);
            // Taken from every accepted block, so the latest block's count wins.
            this.count = Convert.ToInt32(messagesnum);

            // 添加
            this.messages.Add(message);
            return 0;
        }

        public string GetData()
        {
            // When nothing is cached, Check runs first. If it fails, the payloads are joined
            // without validation and the result is not cached.
            if (this.data == null || string.Empty.Equals(this.data))
            {
                if (0 == this.Check())
                {
                    return this.data;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string m in this.messages)
                    {
                        sb.Append(m.Substring(128));
                    }
                    return sb.ToString();
                }
            }
            else
            {
                return this.data;
            }
        }

        ///<summary>
        /// 校验收到的全部数据块.
        /// </summary>
        /// <returns>
        /// 0 成功, 
        /// 1 没有收到数据块
        /// 2 文件校验值不匹配,
        /// 3 单个块的校验值不匹配, 
        /// 4 长度不匹配
        ///</returns>

        public int Check()
        {
            if (this.messages.Count == 0)
            {
                return 1;
            }

            // Called for its side effect of filling checkCode and guid, which the loop below
            // compares against.
            this.GetKey();
            long l = 0;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.messages.Count; i++)
            {
                string message = this.messages[i];
                // 检验CheckCode
                string code = message.Substring(8, 4);
                if (!this.checkCode.Equals(code))
                {
                    return 2;
                }

                // 检验guid
                string g = message.Substring(44, 36);
                if (!this.guid.Equals(g))
                {
                    return 2;
                }

                // 检验flagLen
                string len = message.Substring(16, 16);
                // A value of 0 means not yet read. Characters 16 to 31 give the whole message's
                // payload length, and every block must repeat it.
                if (l == 0)
                {
                    l = Convert.ToInt64(len);
                }
                else if (Convert.ToInt64(len) != l)
                {
                    return 2;
                }

                // 检验数量
                string messagesnum = message.Substring(40, 4);
                int messagesnum2 = Convert.ToInt32(messagesnum);
                // The declared count must equal the number of stored blocks, so Check returns 2
                // while blocks are still missing.
                if (messagesnum2 != this.messages.Count)
                {
                    return 2;
                }

                string sn2 = message.Substring(80, 4);
                int sn3 = Convert.ToInt32(sn2);
                if (sn3 != i)
                {
                    return 2;
                }

                string l2_1 = message.Substring(32, 8);
                int l2_2 = Convert.ToInt32(l2_1);
                string data = message.Substring(128);
                if (l2_2 != data.Length)
                {
                    return 3;
                }

                string s3_1 = message.Substring(12, 4);
                if (!(s3_1.Equals(DIGEST.CheckCode(data))))
                {
                    return 3;
                }

                sb.Append(data);
            }

            string checkCode2 = DIGEST.CheckCode(sb.ToString());
            // Payloads of 300 and 128 characters need a declared total of 428.
            if (l != sb.Length)
            {
                return 4;
            }

            // The check code of the joined payload must equal the shared one; only then is the
            // payload cached for GetData.
            if (this.checkCode.Equals(checkCode2))
            {
                this.data = sb.ToString();
                return 0;
            }
            else
            {
                return 4;
            }
        }
    }
}
