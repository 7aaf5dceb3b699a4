// Stand-in for the BestHTTP types that the project's own BestHTTP files name (logger levels, statistics
// flags, Socket.IO and WebSocket types). Nothing in src uses Socket.IO or WebSockets, so those are bare types.
namespace BestHTTP.Logger
{
    public enum Loglevels { All, Information, Warning, Error, Exception, None }
}

namespace BestHTTP.Statistics
{
    [System.Flags]
    public enum StatisticsQueryFlags { Connections = 1, Cache = 2, Cookies = 4, All = Connections | Cache | Cookies }
}

namespace BestHTTP.SocketIO
{
    public sealed class Socket { }

    public sealed class Packet { }

    public sealed class SocketManager { }
}

namespace BestHTTP.SocketIO.Transports
{
    public enum TransportStates { Connecting, Opening, Open, Closed, Paused }
}

namespace BestHTTP.WebSocket.Frames
{
    /// <summary>The frame opcodes of RFC 6455.</summary>
    public enum WebSocketFrameTypes : byte { Continuation = 0, Text = 1, Binary = 2, ConnectionClose = 8, Ping = 9, Pong = 10 }
}
