/*
 * Turns a connected TcpClient into a stream of framed packets. Each frame is a 4-byte int header,
 * read and written with BitConverter, followed by that many body bytes; the negative header values
 * -1 and -2 are heartbeat and close signals rather than lengths. The async read and write
 * callbacks run off the main loop and touch shared state only under syncRoot: they queue finished
 * packets in receivedPackets or move the state forward. ProcessingChore runs once per LateUpdate
 * frame. It dispatches queued packets as Received messages, checks heartbeats, and carries out any
 * close a callback asked for. Open must succeed before Send; Close either sends the close signal
 * or tears down at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;

using UnityEngine;
using Debug = UnityEngine.Debug;

using Melvezo;

namespace Melvezo {
	public class TcpChannel {
		//
		public TcpChannel(string name = null) {
			// The signal buffers are static and shared by every channel, so only the first
			// constructed channel builds them; closeSignal is assigned beside heartBeatSignal, so
			// the one null check covers both.
			if(heartBeatSignal==null) {
				heartBeatSignal = BitConverter.GetBytes((int)Signal.HeartBeat);			// -1
				closeSignal = BitConverter.GetBytes((int)Signal.Close);				// -2
			}
			this.channelName = name;
			this.heartBeatInterval = kHeartBeatIntervalDefault;
			this.heartBeatTimeout = kHeartBeatTimeoutDefault;
			// Starts the channel in Closed with empty queues; Client is still null here, so
			// nothing is closed.
			this.Reset();
		}

		//-------------------------------------------------------

		public class Opened : MessageBase {
			public EndPoint RemoteAddr;
		}

		public class Received : MessageBase {
      public Packet ThePacket;
		}

		public class Closed : MessageBase {
			public bool Gracefully;
			public string CloseString;
		}

		//-------------------------------------------------------

		const int kHeaderBytesServer = 4;
		const float kHeartBeatIntervalDefault = 3f;
		const float kHeartBeatTimeoutDefault = 9f;

		//-------------------------------------------------------

		string channelName;

		/// <summary>
		/// Closing means an error or end of stream that the chore tears down non-gracefully;
		/// ClosingGracefully means our close signal is being written while reads still flow;
		/// ClosedGracefully means a close signal was sent or received and the chore will close
		/// gracefully.
		/// </summary>
		enum State {
			Closed = 0,
			Opened = 1,
			Closing = 2,
			ClosingGracefully = 3,
			ClosedGracefully = 4
		}
		State state;

		enum Signal {
			HeartBeat = -1,
			Close = -2
		}
		static byte[]                heartBeatSignal;		// HeartBeat
		static byte[]                closeSignal;		// Close

		/// <summary>
		/// bodyLength and bytesRead serve both the header phase and the body phase; bytesRead
		/// counts bytes gathered so far in the current phase and restarts at zero for each phase.
		/// </summary>
		int    bodyLength;
		int    bytesRead;
		byte[] headerBuffer = new byte[kHeaderBytesServer];
		Packet receivingPacket;
		byte[] receivingBuffer;

		/// <summary>
		/// sendingPackets holds packets whose body write has not completed, so Reset can return
		/// them to the pool; receivedPackets is filled by read callbacks; pendingPackets is the
		/// batch the chore dispatches.
		/// </summary>
		List<Packet> sendingPackets = new List<Packet>();
		List<Packet> receivedPackets = new List<Packet>();
		List<Packet> pendingPackets = new List<Packet>();
		object       syncRoot = new object();

		Chore processingChore;		// processing

		// dispatch
		Received receivedMsg = new Received();
		Opened   openedMsg = new Opened();
		Closed   closedMsg = new Closed();

		//
		public string Name {
			// Dispatches are keyed by Name (falling back to the channel itself when null).
			// Renaming an open channel is therefore announced as a graceful Closed under the old
			// name, followed by Opened under the new name.
			set {
				string name = value;
				if(channelName==name) {
					return;
				}
				lock(this.syncRoot) {
					if(!IsOpened) {
						this.channelName = name;
						return;
					}
					this.closedMsg.Gracefully = true;
					this.closedMsg.CloseString = "Name Changed";
					GameSystem.Dispatch(this.closedMsg, (object)this.Name ?? this, this);

					this.channelName = name;
					this.openedMsg.RemoteAddr = this.RemoteAddress;
					GameSystem.Dispatch(this.openedMsg, (object)this.Name ?? this, this);
				}
			}
			get { return this.channelName; }
		}

		public bool IsOpened {
			get { return this.state==State.Opened; }
		}

		/// <summary>
		/// Covers only the transitional states: a fully reset channel in Closed reports false here
		/// and in IsOpened.
		/// </summary>
		public bool IsClosed {
			get { return this.state==State.Closing || this.state==State.ClosingGracefully || this.state==State.ClosedGracefully; }
		}

		//
		TcpClient client;
		public TcpClient Client {
			get { return this.client; }
			private set { this.client = value; }
		}

		/// <summary>
		/// These dereference Client, so they throw while Client is null, before Open or after
		/// Reset.
		/// </summary>
		public NetworkStream NetworkStream {
			get { return this.Client.GetStream(); }
		}

		public Socket Socket {
			get { return this.Client.Client; }
		}

		public EndPoint RemoteAddress {
			get { return this.Socket.RemoteEndPoint; }
		}

		bool useHeartBeat;
		public bool To_UseHeartBeat {
			set { this.useHeartBeat = value; }
			get { return this.useHeartBeat; }
		}

		/// <summary>
		/// Compared against TimeEx.currentTime; with the defaults of 3 and 9, three missed
		/// heartbeat intervals trip the timeout.
		/// </summary>
		public float To_HeartBeatInterval {
			set { this.heartBeatInterval = value; }
			get { return this.heartBeatInterval; }
		}

		public float To_HeartBeatTimeout {
			set { this.heartBeatTimeout = value; }
			get { return this.heartBeatTimeout; }
		}

		/// <summary>
		/// HeartBeatTime is the last time we wrote a packet or a heartbeat; AliveCheckTime is the
		/// last time the chore saw incoming data.
		/// </summary>
		float heartBeatTime;
		public float HeartBeatTime {
			private set { this.heartBeatTime = value; }
			get { return this.heartBeatTime; }
		}

		float aliveCheckTime;
		public float AliveCheckTime {
			private set { this.aliveCheckTime = value; }
			get { return this.aliveCheckTime; }
		}

		//-------------------------------------------------------

		public bool Open(TcpClient client) {
			// An unconnected client is refused without touching state. Reopening an open channel
			// first closes the old connection non-gracefully, then both clocks are stamped so the
			// timeout counts from now. Then Opened is dispatched, the chore starts and the first
			// header read is issued.
			if(!client.Connected) {
				return false;
			}
			lock(this.syncRoot) {
				try {
					if(IsOpened)	this.DoClose(false);

					this.state    = State.Opened;
					this.Client = client;
					this.openedMsg.RemoteAddr = this.RemoteAddress;

					float currTick = TimeEx.currentTime;
					this.HeartBeatTime = currTick;
					this.AliveCheckTime = currTick;
					this.closeReason = string.Empty;

					GameSystem.Dispatch(this.openedMsg, (object)this.Name ?? this, this);

					this.InitiateProcessing();		// start processing chore

					this.ReadHeader();
				} catch(Exception e) {
					Debug.LogException(e);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A non-graceful close tears down at once. A graceful one acts only while Opened: it sends
		/// the close signal and leaves teardown to the chore once the write completes, so repeated
		/// calls while closing do nothing.
		/// </summary>
		public void Close(bool graceFully = true) {
			lock(this.syncRoot) {
				try {
					if(this.state==State.Closed)
						return;

					if(graceFully==false) {
						DoClose(false);
						return;
					}

					if(this.state==State.Opened) {		// not closing..
						SendCloseSignal();
					}
				} catch(Exception e) {
					Debug.LogException(e);
				}
			}
		}

		public bool Send(Packet packet) {
			lock(this.syncRoot) {
				if(!IsOpened) {
					Debug.LogWarning("TcpChannel.Send(): Not Connected");
					return false;
				}

				try {
					this.HeartBeatTime = TimeEx.currentTime;

					// packet.Length is the body size, and SetHeader writes it into the packet's
					// header bytes. Both writes are issued back to back under the lock, so no
					// other Send on this channel issues a write between them.
					int bodyLength = (int)packet.Length;

					packet.SetHeader(bodyLength);

					// header
					byte[] headerBytes = packet.Header;
					this.NetworkStream.BeginWrite(headerBytes, 0, headerBytes.Length, Handler_WriteHeader, packet);

					// body
					byte[] bodyBytes = packet.RawBuffer;
					this.NetworkStream.BeginWrite(bodyBytes, 0, bodyLength, Handler_WriteBody, packet);

					// Once Send succeeds the caller gives up the packet; it stays here until
					// Handler_WriteBody returns it to the pool.
					this.sendingPackets.Add(packet);		// for check..
				} catch(Exception e) {
					Debug.LogException(e);
					// A failed send only marks the channel Closing; the chore performs the close
					// on its next frame.
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Every callback returns early once the channel has left Opened, so completions that
		/// arrive after a close leave the state alone.
		/// </summary>
		void Handler_WriteHeader(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					if(!IsOpened) {
						return;
					}
					this.NetworkStream.EndWrite(result);
				} catch(Exception e) {
					Debug.LogException(e);
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
				}
			}
		}

		void Handler_WriteBody(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					if(!IsOpened) {
						return;
					}
					this.NetworkStream.EndWrite(result);

					var packet = result.AsyncState as Packet;
					this.sendingPackets.Remove(packet);
					DebugSystem.packetPool.Despawn(packet);
				} catch(Exception e) {
					Debug.LogException(e);
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
				}
			}
		}

		void Handler_ReadHeader(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					if(!IsOpened) {
						return;
					}

					int bytes = this.NetworkStream.EndRead(result);
					// A read of zero bytes means the peer ended the stream without a close signal,
					// so it is treated as a non-graceful close.
					if(bytes==0) {	// graceful close
						this.state = State.Closing;
						RecordCloseReason();
						return;
					}
					this.bytesRead += bytes;

					// The header may arrive in pieces. For example, if 1 byte arrives, bytesRead
					// becomes 1 and the next read asks for 3 bytes at offset 1.
					if(this.bytesRead < kHeaderBytesServer) {
						this.NetworkStream.BeginRead(this.headerBuffer, this.bytesRead, (kHeaderBytesServer-this.bytesRead), Handler_ReadHeader, null);
						return;
					}

					//
					this.bodyLength = BitConverter.ToInt32(this.headerBuffer, 0);

					//
					if(this.bodyLength == (int)Signal.HeartBeat) {
						// A heartbeat only flags liveness for the chore and goes straight back to
						// reading a header, without taking a packet from the pool.
						this.gotHeartBeat = true;
						ReadHeader();
						return;
					}

					//
					if(this.bodyLength == (int)Signal.Close) {		// graceful close
						// No further read is issued after the peer's close signal; the chore then
						// closes gracefully.
						this.state = State.ClosedGracefully;
						return;
					}

					//
					ReadBody();
				} catch(Exception e) {
					Debug.LogException(e);
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
				}
			}
		}

		void Handler_ReadBody(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					if(!IsOpened) {
						return;
					}

					int bytes = this.NetworkStream.EndRead(result);
					if(bytes==0) {	// graceful close
						this.state = State.Closing;
						RecordCloseReason();
						return;
					}

					this.bytesRead += bytes;
					// A 100-byte body that arrives as 60 bytes then 40 bytes is read as a second
					// request for 40 bytes at offset 60.
					if(this.bytesRead < this.bodyLength) {
						this.NetworkStream.BeginRead(this.receivingBuffer, this.bytesRead, (this.bodyLength-this.bytesRead), Handler_ReadBody, null);
						return;
					}

					// The finished packet now belongs to the queue; receivingPacket is cleared so
					// Reset will not despawn it.
					this.receivedPackets.Add(this.receivingPacket);		// add to receivQ
					this.receivingPacket = null;

					ReadHeader();
				} catch(Exception e) {
					Debug.LogException(e);
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
				}
			}
		}

		void Handler_WriteHeartBeatSignal(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					if(!IsOpened) {
						return;
					}
					this.NetworkStream.EndWrite(result);
				} catch(Exception e) {
					Debug.LogException(e);
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
				}
			}
		}

		void Handler_WriteCloseSignal(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					// This handler also runs in ClosingGracefully, so it has no IsOpened check; a
					// completed close write moves the state to ClosedGracefully.
					this.NetworkStream.EndWrite(result);
					this.state = State.ClosedGracefully;
				} catch(Exception e) {
					Debug.LogException(e);
					this.state = State.Closing;
					RecordCloseReason(e.StackTrace);
				}
			}
		}

		//-------------------------------------------------------

		// Processing

		IEnumerator ProcessingChore() {
			yield return WaitFor.LateUpdateFrame;

			while(true) {
				float currTick = TimeEx.currentTime;

				lock(this.syncRoot) {
					switch(this.state) {
					case State.Closed:
						yield break;
					case State.Opened:
						if(To_UseHeartBeat) {
							// Check RECVING
							if(this.receivedPackets.Count>0 || this.gotHeartBeat ) {
								AliveCheckTime = currTick;
								this.gotHeartBeat = false;
							} else {
								if(this.AliveCheckTime + To_HeartBeatTimeout < currTick) {
									closeReason = "No Heartbeat";
									// Time Out
									DoClose(false);
									yield break;
								}
							}

							// Send
							if(this.HeartBeatTime + To_HeartBeatInterval < currTick) {
									SendHeartBeatSignal();
									this.HeartBeatTime = currTick;
							}
						}
						RetrieveMessages();		// retrieve messages received			
						break;
					case State.ClosingGracefully:
					// Packets that arrive while our close signal is being written are still handed
					// to the handlers.
					RetrieveMessages();		// retrieve messages received	-- last shot
						break;
					case State.Closing:
						DoClose(false);
						yield break;
					case State.ClosedGracefully:
						DoClose(true);
						yield break;
					default:
						Debug.LogError("TcpChannel.ProcessingChore(): Can't reach here");
						yield break;
					}
				}

				// Dispatch runs outside the lock, so socket callbacks are not held up while
				// handlers run.
				DispatchMessages();		// dispatch messages received

				yield return WaitFor.LateUpdateFrame;
			}
		}

		//
		float heartBeatInterval;
		float heartBeatTimeout;

		/// <summary>
		/// Closes and drops the client, returns the partly read packet and all unsent packets to
		/// the pool, stops the chore unless it is Ready, and empties the queues.
		/// </summary>
		void Reset() {
			this.state    = State.Closed;
			if
				(this.Client != null)
			{
				this.Client.Close();
				this.Client = null;
			}
			this.bodyLength    = 0;
			this.bytesRead    = 0;
			this.receivingBuffer    = null;
			if
				(this.receivingPacket!=null)
			{
				DebugSystem.packetPool.Despawn(this.receivingPacket);
				this.receivingPacket = null;
			}
			this.HeartBeatTime = 0f;
			this.AliveCheckTime = 0f;
			if
				(this.processingChore!=null && this.processingChore.state!=Chore.StateType.Ready)
			{
					this.processingChore.Reset();
			}
			this.gotHeartBeat = false;

			for(int idx=0; idx<this.sendingPackets.Count; idx++) {
				DebugSystem.packetPool.Despawn(this.sendingPackets[idx]);
			}
			this.sendingPackets.Clear();
			this.receivedPackets.Clear();
			this.pendingPackets.Clear();
		}

		/// <summary>
		/// Every finished body or heartbeat loops back here, so exactly one read is outstanding
		/// while the channel is open.
		/// </summary>
		void ReadHeader() {
			this.bytesRead = 0;
			this.bodyLength = 0;

			this.NetworkStream.BeginRead(
				this.headerBuffer, 0, kHeaderBytesServer,
				Handler_ReadHeader,
				null
			);
		}

		/// <summary>
		/// Takes a pooled packet sized to the header's length and reads straight into its
		/// RawBuffer.
		/// </summary>
		void ReadBody() {
			int bodyLength = this.bodyLength;
			this.bytesRead = 0;

			this.receivingPacket = DebugSystem.packetPool.Spawn(bodyLength);
			this.receivingPacket.SetLength(bodyLength);

			this.receivingBuffer = this.receivingPacket.RawBuffer;

			this.NetworkStream.BeginRead(
				this.receivingBuffer, 0, bodyLength,
				Handler_ReadBody,
				null
			);
		}

		/// <summary>
		/// Hands any received packets to their handlers before Reset empties the queues, then
		/// reports Closed with the recorded reason through ReserveSyncDispatch.
		/// </summary>
		void DoClose(bool gracefully) {
			RetrieveMessages();
			DispatchMessages();

			Reset();

			this.closedMsg.Gracefully = gracefully;
			this.closedMsg.CloseString = closeReason;
			GameSystem.ReserveSyncDispatch(this.closedMsg, (object)this.Name ?? this, this);
		}

		void SendHeartBeatSignal() {
			this.NetworkStream.BeginWrite(heartBeatSignal, 0, heartBeatSignal.Length, Handler_WriteHeartBeatSignal, null);	// header - HeartBeat Pingpong
		}

		void SendCloseSignal() {
			// The state changes before the write, so IsOpened turns false at once and later Send
			// calls are refused.
			this.state = State.ClosingGracefully;
			this.NetworkStream.BeginWrite(closeSignal, 0, closeSignal.Length, Handler_WriteCloseSignal, null);		// header - Close
		}

		void InitiateProcessing() {
			// The chore is created once per channel and executed again on each Open.
			if(this.processingChore==null) {
				this.processingChore = Chore.Create(ProcessingChore);
			}
			this.processingChore.Execute();
		}

		void RetrieveMessages() {
			// Callers hold syncRoot; the batch moved here is later dispatched without the lock.
			this.pendingPackets.AddRange(this.receivedPackets);
			this.receivedPackets.Clear();
		}

		void DispatchMessages() {
			for(int idx=0; idx<this.pendingPackets.Count; idx++) {
				this.receivedMsg.ThePacket = this.pendingPackets[idx];
				GameSystem.Dispatch(this.receivedMsg, (object)this.Name ?? this, this);
				DebugSystem.packetPool.Despawn(this.receivedMsg.ThePacket);
			}
			this.pendingPackets.Clear();
		}

		string closeReason;

		bool gotHeartBeat;

		/// <summary>
		/// When no reason is given, the current stack trace is recorded, so end-of-stream closes
		/// still show where they were detected.
		/// </summary>
		void RecordCloseReason(string reason = null) {
			if(reason==null) {
				var stackTrace = new StackTrace();
				reason = stackTrace.ToString();
			}
			this.closeReason = reason;
		}

		/// <summary>
		/// Writes the length, then each byte in decimal; for example, {1, 2} gives "2: 1 2 ".
		/// </summary>
		string DumpString(byte[] buff) {
			var str = new StringBuilder();
			str.Append(buff.Length + ": ");
			for(int idx=0; idx<buff.Length; idx++) {
				byte b = buff[idx];
				str.Append(b);
				str.Append(' ');
			}
			return str.ToString();
		}
	}
}
