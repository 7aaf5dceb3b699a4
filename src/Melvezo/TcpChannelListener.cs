/*
 * Accepts incoming TCP connections and turns each one into a TcpChannel on the main loop.
 * ListenChore resolves this machine's host name, binds a TcpListener to its first address, starts
 * accepting, then reports Listening. Accept callbacks run on socket threads and only append
 * clients to acceptedClients under syncRoot. Once per LateUpdate frame, AnnouceChore calls
 * Announce, which moves those clients out, opens a channel for each and dispatches Accepted.
 * StopListen resets everything, so listening can start again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Melvezo {
	public class TcpChannelListener {

		public class Listening : MessageBase {
			public bool To_Success;
		}

		public class Accepted : MessageBase {
			public bool IsConnected;
			public TcpChannel TheChannel;
		}

		//

		public TcpChannelListener(string name = null) {
			this.Name = name;
		}

		string listenerName;
		public string Name {
			private set { this.listenerName = value; }
			get { return this.listenerName; }
		}

		TcpListener listener;

		Chore listenChore;	// accepting
		Chore announceChore;	// announcing

		public bool IsListening {
			get { return this.listenChore!=null; }
		}

		public bool IsNotificationCapable {
			get { return this.announceChore!=null; }
		}

		string machineName;
		public string MachineName {
			get { return this.machineName; }
			private set { this.machineName = value; }
		}

		int port;
		public int Port {
			private set { this.port = value; }
			get { return this.port; }
		}

		IPAddress address;
		public IPAddress Address {
			private set { this.address = value; }
			get { return this.address; }
		}

		bool useHeartBeat;
		public bool To_UseHeartBeat {
			set { this.useHeartBeat = value; }
			get { return this.useHeartBeat; }
		}

		object syncRoot = new object();
		List<TcpClient> acceptedClients = new List<TcpClient>();		// accepted clients
		List<TcpClient> announcingClients = new List<TcpClient>();

		// Listening

		public bool InitiateListen(int port) {
			// Refused while the address is still being resolved (listenChore) or while clients are
			// being accepted (announceChore).
			if(IsNotificationCapable || IsListening) {
				return false;
			}

			this.listenChore = Chore.Execute(ListenChore, port);

			return true;
		}

		public bool StopListen() {
			Reset();

			return true;
		}

		IEnumerator ListenChore(int port) {
			// obtain ip address
			this.MachineName = Dns.GetHostName(); // obtain my host machine name

			// get my IP address
			var asyncChore = WaitFor.AsyncCallback();
			Dns.BeginGetHostEntry(this.MachineName, asyncChore, null);

			yield return asyncChore;

			Exception exception = null; // SUCCESS
			IPHostEntry hostInfo = null;
			try {
				hostInfo = Dns.EndGetHostEntry(asyncChore.IAsyncResult);
				// Binds only the first address in the host entry, in the order the DNS lookup
				// returned.
				this.Address = hostInfo.AddressList[0];

				this.Port = port;

				this.listener = new TcpListener(this.Address, port);
				this.listener.Start();
				this.listener.BeginAcceptTcpClient(Handler_Accepted, null);		// Chore issues future callback
			} catch(Exception e) {
				exception = e;
				Debug.LogException(exception);
				// On failure the chore reference is cleared and any partly started listener is
				// stopped, so a later InitiateListen can retry.
				this.listenChore = null;
				if(this.listener!=null) {
					this.listener.Stop();
					this.listener = null;
				}
				var failureMsg = new Listening();
				failureMsg.To_Success = false;
				GameSystem.Dispatch(failureMsg, (object)Name ?? this, this);
				yield break;
			}

			//
			this.listenChore = null;

			// chore that keeps announcing accepted clients
			this.announceChore = Chore.Execute(AnnouceChore);

			// send notification
			var notificationMsg = new Listening();
			notificationMsg.To_Success = true;
			GameSystem.Dispatch(notificationMsg, (object)Name ?? this, this);
		}

		IEnumerator AnnouceChore() {
			while(true) {
				yield return WaitFor.LateUpdateFrame;

				Announce();
			}
		}

		void Handler_Accepted(IAsyncResult result) {
			lock(this.syncRoot) {
				try {
					// Server shutdown - don't want to start new work later on
					if(this.listener==null) {
						return;
					}
					var client = this.listener.EndAcceptTcpClient(result);		// current client socket
					if(client==null || client.Connected==false) {
						Debug.LogError("TcpChannelListener.Handler_Accepted(): FAIL: ");
						return;
					}
					this.acceptedClients.Add(client);

					// Each accept re-arms the next one, keeping one accept pending.
					this.listener.BeginAcceptTcpClient(Handler_Accepted, null);		// accept next client connection
				} catch(Exception e) {
					Debug.LogException(e);
				}
			}
		}

		void Reset() {
			lock(this.syncRoot) { 
				// Closes only clients not yet announced; clients already handed to channels belong
				// to those channels.
				for(int idx=0; idx<acceptedClients.Count; idx++) {
					acceptedClients[idx].Close();
				}
				this.acceptedClients.Clear();

				//
				if(this.listenChore!=null) {
					this.listenChore.Reset();
					this.listenChore = null;
				}
				if(this.announceChore!=null) {
					this.announceChore.Reset();
					this.announceChore = null;
				}
				if(this.listener!=null) {
					this.listener.Stop();
					this.listener = null;
				}
				this.Port = 0;
				this.MachineName = null;
				this.Address = null;
			}
		}

		/// <summary>
		/// Logs the machine name and every address it resolves to, separated by " / ", using a
		/// blocking DNS lookup.
		/// </summary>
		void DumpLocalAddresses() {
			// get IP addresses
			IPHostEntry localAddresses = Dns.GetHostEntry(this.MachineName);
			var text = new StringBuilder();
			text.Append(this.MachineName);
			for(int idx=0; idx<localAddresses.AddressList.Length; idx++) {
				text.Append(" / ");
				text.Append(localAddresses.AddressList[idx]);
			}
			Debug.Log(text);
		}

		void Announce() {
			//
			lock(this.syncRoot) {
				// Takes the new clients under the lock, then dispatches outside it, so accept
				// callbacks are not blocked while handlers run.
				this.announcingClients.AddRange(this.acceptedClients);
				this.acceptedClients.Clear();
			}

			//
			for(int idx=0; idx<this.announcingClients.Count; idx++) {
				var theClient = this.announcingClients[idx];

				var notificationMsg = new Accepted();
				notificationMsg.IsConnected = theClient.Connected;
				// A client that disconnected before being announced still yields an Accepted, with
				// IsConnected false and no channel; the heartbeat setting is copied before Open.
				if(notificationMsg.IsConnected)  {
					var newChannel = new TcpChannel(null);
					newChannel.To_UseHeartBeat = this.useHeartBeat;
					newChannel.Open(theClient);
					notificationMsg.TheChannel = newChannel;
				}

				GameSystem.Dispatch(notificationMsg, (object)Name ?? this, this);			}

			this.announcingClients.Clear();
		}
	}
}
