/*
 * Socket.IO transport contract: open, poll, send one packet or a list, and close, while exposing
 * state, manager and a pending-request flag.
 */
using System.Collections.Generic;

using BestHTTP;
using BestHTTP.Extensions;

namespace BestHTTP.SocketIO.Transports
{
    public interface ITransport
    {
        TransportStates State { get; }

        SocketManager Manager { get; }

        bool IsRequestInProgress { get; }

        void Open();

        void Poll();

        void Send(Packet packet);

        void Send(List<Packet> packets);

        void Close();
    }
}
