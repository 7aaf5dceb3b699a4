using System;

namespace BestHTTP.WebSocket.Frames
{
    /// <summary>
    /// Interface for all outgoing frames.
    /// </summary>
    public interface IWebSocketFrameWriter
    {
        WebSocketFrameTypes Type { get; }

        /// <summary>
        /// Get takes no arguments and returns the frame's bytes as an array.
        /// </summary>
        byte[] Get();
    }
}
