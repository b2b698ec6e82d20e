using System;
using System.Collections.Generic;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.WebSocketServer.entity;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Pub.WebSocketServer.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, so the servers and ports they
    /// start do not overlap.
    /// </summary>
    [Collection("server")]
    public class ChunkTests
    {
        /// <summary>Splits a payload into BLOCKTXT chunks with the 128-character header of entity/DataBlocks.cs.</summary>
        private static List<string> Chunks(string payload, int size, string guid)
        {
            var list = new List<string>();
            // Ceiling division: a 101-character payload in 50-character chunks gives 3 chunks (50,
            // 50, 1), and an empty payload gives none.
            var count = (payload.Length + size - 1) / size;
            for (var i = 0; i < count; i++)
            {
                var data = payload.Substring(i * size, Math.Min(size, payload.Length - i * size));
                // Header layout: "BLOCKTXT" (0-7), payload check code (8-11), chunk check code
                // (12-15), total length (16-31), chunk length, chunk count, guid, chunk index. It
                // is padded to 128 characters before the data.
                var header = "BLOCKTXT" + DIGEST.CheckCode(payload) + DIGEST.CheckCode(data)
                    + payload.Length.ToString("D16") + data.Length.ToString("D8") + count.ToString("D4") + guid + i.ToString("D4");
                list.Add(header.PadRight(128) + data);
            }
            return list;
        }

        [Fact]
        public void ChunkedMessageIsAcknowledgedChunkByChunkThenHandled()
        {
            // Three hundred CJK characters make the payload 345 characters, so it splits into 3
            // chunks of 120, 120 and 105. Lengths are counted in chars, not bytes.
            var payload = "{\"_id\":7,\"_method\":\"echo\",\"args\":{\"text\":\"" + new string('数', 300) + "\"}}";
            var chunks = Chunks(payload, 120, Guid.NewGuid().ToString());
            using (var client = WsClient.Connect(LocalComponent.Port))
            {
                // Discards the "open" greeting that every new connection receives first.
                client.Next();
                for (var i = 0; i < chunks.Count; i++)
                {
                    client.SendMessage(chunks[i]);
                    var ack = client.Next();
                    Assert.Equal("_nextBlock", (string)ack["_method"]);
                    Assert.Equal("0", (string)ack["_status"]);
                    // Only the acknowledgement of the last chunk carries finish = true.
                    Assert.Equal(i == chunks.Count - 1, (bool)ack["_args"]["Data"][0]["finish"]);
                }
                // The message is handled only after the final chunk, and its echo must equal the
                // reassembled payload in compact JSON.
                Assert.Equal(payload, client.Next().ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        [Fact]
        public void ChunkWithWrongCheckCodeIsAnsweredWithStatus3()
        {
            var chunks = Chunks("{\"_id\":1,\"_method\":\"echo\"}" + new string(' ', 100), 60, Guid.NewGuid().ToString());
            // Overwrites characters 12-15, the chunk's own check code, so only that field is
            // wrong.
            var bad = chunks[0].Substring(0, 12) + "ZZZZ" + chunks[0].Substring(16);
            using (var client = WsClient.Connect(LocalComponent.Port))
            {
                client.Next();
                client.SendMessage(bad);
                var ack = client.Next();
                Assert.Equal("3", (string)ack["_status"]);
                Assert.Contains("Err:Base30010", string.Join("|", ack["_args"]["Error"]));
            }
        }

        [Fact]
        public void AddDataRefusesForeignOutOfOrderAndMisSizedChunks()
        {
            var guid = Guid.NewGuid().ToString();
            var chunks = Chunks(new string('a', 50) + new string('b', 50) + "c", 50, guid);
            var blocks = new DataBlocks();
            // The codes follow the test name. Index 1 before 0 is refused, and so is a chunk from
            // another guid, one longer than its header says, or index 2 while index 1 is missing.
            Assert.Equal(3, blocks.AddData(chunks[1]));
            Assert.Equal(0, blocks.AddData(chunks[0]));
            Assert.Equal(2, blocks.AddData(Chunks(new string('x', 101), 50, Guid.NewGuid().ToString())[1]));
            Assert.Equal(3, blocks.AddData(chunks[1] + "extra"));
            Assert.Equal(3, blocks.AddData(chunks[2]));
            // Only chunk 0 was accepted, so the block is still incomplete.
            Assert.True(blocks.HasNext());
        }

        [Fact]
        public void CheckValidatesTheWholePayload()
        {
            // An empty DataBlocks returns 1 from Check.
            Assert.Equal(1, new DataBlocks().Check());
            var guid = Guid.NewGuid().ToString();
            var good = new DataBlocks();
            foreach (var c in Chunks("0123456789", 4, guid))
            {
                Assert.Equal(0, good.AddData(c));
            }
            Assert.Equal(0, good.Check());
            Assert.Equal("0123456789", good.GetData());
            var shortTotal = new DataBlocks();
            foreach (var c in Chunks("0123456789", 4, guid))
            {
                // Replaces characters 16-31, the total length, with 9 while the chunks carry 10
                // characters. Check returns 4.
                shortTotal.AddData(c.Substring(0, 16) + "0000000000000009" + c.Substring(32));
            }
            Assert.Equal(4, shortTotal.Check());
        }

        [Fact]
        public void CheckCodeIsCrc16CcittOfTheUtf8Bytes()
        {
            // "29B1" is the standard check value of CRC-16/CCITT with initial value FFFF. The
            // empty input returns that initial value.
            Assert.Equal("29B1", DIGEST.CheckCode("123456789"));
            Assert.Equal("FFFF", DIGEST.CheckCode(""));
        }
    }
}
