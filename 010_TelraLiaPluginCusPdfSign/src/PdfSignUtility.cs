/*
 * Provides two static helpers for the signing code: a lookup that supplies a document name from a
 * code when none is given, and a generator of increasing sequence numbers. The generator keeps
 * lastTimestamp and sequence under one lock. Each value combines whole seconds since the Unix
 * epoch with a counter that allows up to 10000 values per second. When a second's counter runs
 * out, the generator waits for the clock to move on.
 */
namespace TelraLia.Plugin.Cus.PdfSign
{
    using System;

    public class PdfSignUtility
    {
        /// <summary>
        /// Guards lastTimestamp and sequence together, so nextSequence reads and updates them as
        /// one unit.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// Counter within the current second; every returned value carries it in the range 0 to
        /// 9999.
        /// </summary>
        private static volatile int sequence = 0;
        /// <summary>
        /// Second used for the previous value. Starting at -1 means the first call always takes the
        /// reset branch.
        /// </summary>
        private static long lastTimestamp = -1L;
        
        /// <summary>
        /// A caller-supplied name wins; the code is consulted only when the name is null, empty or
        /// only whitespace.
        /// </summary>
        public static string GetEDocName(string EDocCode, string EDocName)
        {
            // The name is returned untrimmed, so any surrounding spaces are kept.
            if (!(string.IsNullOrEmpty(EDocName) || (EDocName.Trim().Length <= 0))) {
                return EDocName;
            }

            // Codes are matched exactly as eight-digit strings, leading zeros included. A null
            // code falls through to default.
            switch (EDocCode)
            {
                case "00000001":
                    EDocName = "发票";
                    break;

                case "00000002":
                    EDocName = "装箱清单";
                    break;

                case "00000003":
                    EDocName = "提（运）单";
                    break;

                case "00000004":
                    EDocName = "合同";
                    break;

                // These three codes share the generic name that default also returns.
                case "00000005":
                case "00000006":
                case "00000007":
                    EDocName = "其它";
                    break;

                case "00000008":
                    EDocName = "委托报关协议";
                    break;

                case "00000009":
                    EDocName = "原产地证据文件";
                    break;

                case "00000010":
                    EDocName = "载货清单（舱单）";
                    break;

                case "10000001":
                    EDocName = "代理报关委托协议";
                    break;

                case "10000002":
                    EDocName = "减免税货物税款担保";
                    break;

                case "10000003":
                    EDocName = "减免税货物税款担保延期";
                    break;

                case "20000011":
                    EDocName = "兽医（卫生）证书";
                    break;

                case "20000012":
                    EDocName = "动物检疫证书";
                    break;

                case "20000013":
                    EDocName = "植物检疫证书";
                    break;

                case "20000014":
                    EDocName = "装运前检验证书";
                    break;

                case "20000015":
                    EDocName = "重量证书";
                    break;

                case "20000016":
                    EDocName = "ＴＣＫ检验证书";
                    break;

                case "20000017":
                    EDocName = "熏蒸证书";
                    break;

                case "20000018":
                    EDocName = "放射性物质合格证明";
                    break;

                case "20000019":
                    EDocName = "木材发货检验码";
                    break;

                case "20000020":
                    EDocName = "水果预检验证书";
                    break;

                case "20000021":
                    EDocName = "中转进境证明";
                    break;

                case "20000022":
                    EDocName = "检测报告";
                    break;

                case "20000023":
                    EDocName = "危险特性分类鉴别";
                    break;

                case "20000024":
                    EDocName = "型式试验报告";
                    break;

                case "20000025":
                    EDocName = "原料检疫证明";
                    break;

                case "20000026":
                    EDocName = "微生物检测报告";
                    break;

                case "20000027":
                    EDocName = "出口水产品检验";
                    break;

                case "50000001":
                    EDocName = "企业提供的证明";
                    break;

                case "50000002":
                    EDocName = "企业提供的声明";
                    break;

                case "50000003":
                    EDocName = "企业提供的标签";
                    break;

                case "50000004":
                    EDocName = "企业提供的其他";
                    break;

                case "50000005":
                    EDocName = "农业转基因生物安全";
                    break;

                case "50000006":
                    EDocName = "引进种子苗木审批单";
                    break;

                case "50000007":
                    EDocName = "远洋自补水产品";
                    break;

                case "50000008":
                    EDocName = "特种设备制造许可";
                    break;

                case "50000009":
                    EDocName = "进口化妆品卫生许可";
                    break;

                case "50000010":
                    EDocName = "特殊医学用途";
                    break;
                     
                case "50000011":
                    EDocName = "保健食品注册";
                    break;
                case "50000012":
                    EDocName = "捕捞船舶登记";
                    break;
                case "50000013":
                    EDocName = "化妆品生产许可";
                    break;
                case "50000014":
                    EDocName = "特殊化妆品卫生许可";
                    break;

                case "60000001":
                    EDocName = "民用爆炸品进口";
                    break;

                case "60000002":
                    EDocName = "民用爆炸品出口";
                    break;

                case "60000003":
                    EDocName = "军品出口许可证";
                    break;

                case "60000004":
                    EDocName = "人类遗传材料";
                    break;

                case "60000005":
                    EDocName = "古生物化石";
                    break;

                case "60000006":
                    EDocName = "密码出口许可";
                    break;

                case "60000007":
                    EDocName = "援外项目任务";
                    break;

                case "60000008":
                    EDocName = "医疗用毒性药品";
                    break;

                case "60000009":
                    EDocName = "放射性药品";
                    break;

                case "60000010":
                    EDocName = "血液出口批件";
                    break;

                case "60000011":
                    EDocName = "化学品环境管理登记";
                    break;

                case "70000001":
                    EDocName = "唛码";
                    break;
                case "80000001":
                    EDocName = "企业符合性声明";
                    break;
                case "80000002":
                    EDocName = "抑制剂或稳定剂情况说明";
                    break;
                case "80000003":
                    EDocName = "危险公示标签";
                    break;
                case "80000004":
                    EDocName = "安全数据单";
                    break;
                // Any unlisted code, for example "99999999", gets the same generic name as codes
                // 00000005 to 00000007.
                default:
                    EDocName = "其它";
                    break;
            }
            return EDocName;
        }

        /// <summary>
        /// 生成多场景下,全局唯一的流水编号
        /// </summary>
        public static long nextSequence()
        {
            long timestamp;
                
            // Reading the clock, comparing with lastTimestamp and updating must happen as one
            // step. Otherwise two threads in the same second could return the same value.
            lock (LockObj)
            {
                timestamp = timeGen();

                // A second call within the same second increments the counter: at second 1234 with
                // sequence 2, this call yields 12340003.
                if (lastTimestamp == timestamp)
                {
                    System.Threading.Interlocked.Increment(ref sequence);
                    // A counter of 10000 would give timestamp*10000+10000, which equals the first
                    // value of the next second. Instead, the thread waits for that second and
                    // restarts the counter at 0.
                    if (sequence >= 10000)
                    {
                        // The wait happens inside the lock, so every other caller blocks until the
                        // clock moves on.
                        timestamp = tilNextSeconds(lastTimestamp);
                        sequence = 0;
                    }
                }
                else
                {
                    // Any different second, later or earlier, restarts the counter at 0.
                    sequence = 0;
                }
                // Stored after any wait, so the next call compares against the second actually
                // used.
                lastTimestamp = timestamp;
                // For timestamp 1234 and sequence 7 the result is 12340007; the low four decimal
                // digits always hold the counter.
                return timestamp * 10000 + sequence;
            }
        }

        /// <summary>
        /// 返回以秒为单位的当前时间
        /// </summary>
        private static long timeGen()
        {
            // The cast truncates the fraction, so every call within one UTC second gets the same
            // value.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// 等到下一秒的时间
        /// </summary>
        private static long tilNextSeconds(long lastTimestamp)
        {
            // Polls every 50 ms until the clock reports a second strictly after lastTimestamp,
            // then returns that second.
            long timestamp = timeGen();
            while (timestamp <= lastTimestamp)
            {
                System.Threading.Thread.Sleep(50);
                timestamp = timeGen();
            }
            return timestamp;
        }
    }
}
