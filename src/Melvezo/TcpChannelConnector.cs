/*
 * Opens a TCP connection asynchronously inside a Chore coroutine and reports the result by
 * dispatching a Connected message. InitiateConnect stores an optional channel and starts
 * ConnectChore, and a held chore blocks further starts until it ends or Cancel resets it. On
 * success the client is opened on the given channel or a new TcpChannel, which the message
 * carries.
 */
using System;
using System.Collections;
using System.Net.Sockets;

using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Melvezo {
	public class TcpChannelConnector {
		public class Connected : MessageBase {
			public bool IsSuccess;			// is success
			public string ResultString;		// result string
			public TcpChannel TheChannel;	// the channel
		}

		//

		public TcpChannelConnector(string name = null) {
			this.Name = name;
		}

		string connectorName;
		public string Name {
			private set { this.connectorName = value; }
			get { return this.connectorName; }
		}

		TcpClient client;
		Chore connectChore;

		public bool IsConnecting {
			get { return this.connectChore!=null; }
		}

		TcpChannel channel;
		public TcpChannel TheChannel {
			private set { this.channel = value; }
			get { return this.channel; }
		}

		/// <summary>
		/// Initiates the connect.
		/// </summary>
		/// <returns><c>true</c>, if connect was initiated, <c>false</c> otherwise.</returns>
		/// <param name="server">Server.</param>
		/// <param name="port">Port.</param>
		public bool InitiateConnect(string server, int port, TcpChannel channel=null) {
			// Only one connect runs at a time: a repeated call returns false and keeps the earlier
			// channel.
			if(this.connectChore!=null) {
				return false;
			}
			this.TheChannel = channel;
			this.connectChore = Chore.Execute(ConnectChore, server, port);

			return true;
		}

		public bool Cancel() {
			if(this.connectChore==null) {
				return false;
			}
			Reset();

			return true;
		}

		IEnumerator ConnectChore(string server, int port) {
			this.client = new TcpClient();

			var asyncChore = WaitFor.AsyncCallback();
			string errString = null;
			try {
				// If BeginConnect throws, its message becomes errString and the yield below skips
				// the callback wait.
				this.client.BeginConnect(server, port, asyncChore, null);
			} catch(Exception e) {
				Debug.LogException(e);
				errString = e.Message;
			}
			// A connect that could not start fails one step later, once InitiateConnect holds this chore.
			yield return errString == null ? asyncChore : null;

			try
			{
				// An EndConnect failure replaces errString, while IsSuccess comes from
				// client.Connected.
				if (errString == null)
					this.client.EndConnect(asyncChore.IAsyncResult);
			}
			catch(Exception e)
			{
				errString = e.Message;
			}

			//
			var notificationMsg = new Connected();
			notificationMsg.IsSuccess = this.client.Connected;
			notificationMsg.ResultString = errString;
			if(notificationMsg.IsSuccess)
			{
				if(this.TheChannel==null) { 
					this.TheChannel = new TcpChannel();
				}
				this.TheChannel.Open(this.client);
				notificationMsg.TheChannel = this.TheChannel;
			}
			// Name is passed here, or this connector itself when Name is null.
			GameSystem.Dispatch(notificationMsg, (object)Name ?? this, this);

			//
			this.connectChore = null;
			this.client = null;
		}

		/// <summary>
		/// Stops the chore and drops the client and channel references.
		/// </summary>
		void Reset() {
			if(this.connectChore!=null) {
				this.connectChore.Reset();
				this.connectChore = null;
			}
			this.client = null;
			this.TheChannel = null;
		}
	}
}
