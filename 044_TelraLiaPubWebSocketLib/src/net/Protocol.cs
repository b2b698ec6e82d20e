namespace TelraLia.Pub.WebSocketLib.net
{
    /// <summary>
    /// 服务协议: ws 为明文, wss 为 TLS 之上的 WebSocket.
    /// </summary>
    public enum Protocol
    {
        Ws,
        Wss
    }
}
