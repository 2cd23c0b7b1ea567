/*
 * Defines a two-valued MsgYesOrNo enum and an outgoing packet model that pairs raw bytes with a
 * target MAC and counters.
 */
using System;

namespace deviceNameCfg
{
    public enum MsgYesOrNo
    {
        Yes=0,
        /// <summary>
        /// Implicitly 1, following Yes=0.
        /// </summary>
        YesAndNo
    }
}

namespace deviceNameCfg.Model
{
    /// <summary>
    /// 处理数据模型
    /// </summary>
    public class SendData
    {
        public byte[] Data { get; set; }
        public string Mac { get; set; }
        public int IsFlag { get; set; }
        public int BackNum { get; set; }

        public int Type { get; set; }

        public int Number { get; set;}

        public int CfgNo { get; set; }
    }
}
