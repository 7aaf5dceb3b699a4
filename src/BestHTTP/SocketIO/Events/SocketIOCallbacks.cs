namespace BestHTTP.SocketIO.Events
{
    /// <summary>
    /// Delegate for event callbacks 
    /// </summary>
    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);
    /// <summary>
    /// Same signature as SocketIOAckCallback, but the two delegate types are not interchangeable.
    /// </summary>
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
}
