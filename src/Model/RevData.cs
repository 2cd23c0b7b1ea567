/*
 * Plain holder for a device reply: payload text with the sender's IP and MAC.
 */
namespace deviceNameCfg.Model
{
    /// <summary>
    /// 设备返回数据
    /// </summary>
    public class RevData
    {
        public string Data { get; set; }
        public string Ip { get; set; }
        public string Mac { get; set; }
    }
}
