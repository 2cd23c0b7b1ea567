/*
 * Declares callback signatures: one for raw UDP receipts with buffer, byte count, socket and
 * sender, and two that push a DeviceInfo with two flags.
 */
using System.Net;
using System.Net.Sockets;
namespace deviceNameCfg.Common
{
    public delegate void DataReceiveHandle(byte[] buffer, int size, UdpClient nUdp, EndPoint Remoter);

    /// <summary>
    /// 推送返回消息显示
    /// </summary>
    /// <param name="rcvData">返回设备数据</param>
    /// <param name="isWC">是否语音播报</param>
    /// <param name="isFK">是否防控</param>
    public delegate void EventRcList(deviceNameCfg.Model.DeviceInfo rcvData, bool isWC, bool isFK);
    /// <summary>
    /// Same signature as EventRcList, so one handler method can be attached to either.
    /// </summary>
    public delegate void EventRcList2(deviceNameCfg.Model.DeviceInfo rcvData, bool isWC, bool isFK);
}
