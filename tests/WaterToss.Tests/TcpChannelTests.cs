/*
 * Checks a TCP round trip over loopback, then a connect that fails. A connector dials a listener,
 * the accepted socket becomes the server channel, and the client sends a packet holding a string
 * and an int. Handlers registered under "client", "server" and "bad" only fire during frames,
 * which World.Until runs.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Melvezo;
using Xunit;

namespace WaterToss.Tests
{
    public class TcpChannelTests
    {

        [Fact]
        public void Channels_carry_framed_packets_over_loopback()
        {
            World.StartView("Main : Melvezo.InitialExecution\n");
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // connecting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpChannel client = null;
            byte[] received = null;
            GameSystem.s_instance.RegisterHandler<TcpChannelConnector.Connected>(m => client = m.TheChannel, "client");
            GameSystem.s_instance.RegisterHandler<TcpChannel.Received>(m => received = m.ThePacket.Data, "server");

            new TcpChannelConnector("client").InitiateConnect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = new TcpChannel("server");
            server.Open(listener.AcceptTcpClient());
            // The Connected message arrives on a later frame, so client stays null until frames
            // run.
            World.Until(() => client != null);
            var packet = new Packet();
            packet.Writer.Write("hello");
            packet.Writer.Write(42);
            Assert.True(client.Send(packet));
            World.Until(() => received != null);
            listener.Stop();

            // Reads must follow the write order, string then Int32, or the bytes are misread.
            var reader = new BinaryReader(new MemoryStream(received));
            Assert.Equal("hello", reader.ReadString());
            Assert.Equal(42, reader.ReadInt32());

            // A connect that cannot start (no such port) is reported failed, and the connector is free again.
            var connector = new TcpChannelConnector("bad");
            TcpChannelConnector.Connected failed = null;
            GameSystem.s_instance.RegisterHandler<TcpChannelConnector.Connected>(m => failed = m, "bad");
            // 70000 is above the highest TCP port, 65535, yet InitiateConnect still returns true;
            // the failure comes later as a Connected message.
            Assert.True(connector.InitiateConnect("127.0.0.1", 70000));
            World.Until(() => failed != null, 60);
            Assert.False(failed.IsSuccess);
            Assert.False(connector.IsConnecting);
        }
    }
}
