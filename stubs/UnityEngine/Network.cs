// Stand-in for the Unity engine: legacy networking and the master server, between processes of the game on this
// machine. A server listens on TCP 127.0.0.1:port; every message is one length-prefixed record, read by a background
// thread and delivered on the main thread at the start of the next frame (Network.Pump). The host list is a folder of
// small files, one per registered server: GAME_MASTER_SERVER_PATH, by default "hexgame-hosts" in the temporary folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine {

	public sealed class Network {
		const byte Call = 0, Bye = 1, Welcome = 2, Refused = 3;
		static readonly Type[] argTypes = { typeof(int), typeof(float), typeof(bool), typeof(string), typeof(byte[]), typeof(Vector3) };

		/// <summary>One TCP connection: to the server on a client, to one client on the server.</summary>
		class Peer {
			internal TcpClient tcp;
			internal BinaryWriter writer;
			internal BinaryReader reader;
			internal NetworkPlayer player;
			internal int session;
		}

		// sync guards peers, buffered and every write; session changes on each start and end, so that what a thread of an
		// earlier connection still posts is dropped.
		static readonly object sync = new object();
		static NetworkPeerType state = NetworkPeerType.Disconnected;
		static int session, maxConnections, nextPlayer;
		static TcpListener listener;
		static List<Peer> peers = new List<Peer>();
		static List<byte[]> buffered = new List<byte[]>();
		static ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
		internal static int port;

		static Network() { AppDomain.CurrentDomain.ProcessExit += delegate { Close(); }; }

		public static bool isServer { get { return state == NetworkPeerType.Server; } }
		public static bool isClient { get { return state == NetworkPeerType.Client; } }
		public static NetworkPeerType peerType { get { return state; } }
		public static string incomingPassword { get; set; }
		public static bool HavePublicAddress() { return false; }
		public static void InitializeSecurity() { }

		/// <summary>Listens on 127.0.0.1:port for at most `connections` clients; OnServerInitialized follows.</summary>
		public static NetworkConnectionError InitializeServer(int connections, int port, bool useNat) {
			TcpListener l = new TcpListener(IPAddress.Loopback, port);
			try { l.Start(); } catch (SocketException) { return NetworkConnectionError.CreateSocketOrThreadFailure; }
			int s;
			lock (sync) {
				listener = l; maxConnections = connections; Network.port = port; nextPlayer = 1;
				state = NetworkPeerType.Server;
				s = ++session;
			}
			Run(() => Accept(l, s));
			Post(s, () => Engine.Broadcast("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		/// <summary>The server's accept thread: a joiner gets the buffered RPCs, or is refused when the server is full.</summary>
		static void Accept(TcpListener l, int s) {
			while (true) {
				TcpClient c;
				try { c = l.AcceptTcpClient(); } catch (Exception) { return; }
				Peer p = Open(c, s);
				lock (sync) {
					if (s != session || peers.Count >= maxConnections) {
						Write(p, new[] { Refused });
						c.Close();
						continue;
					}
					p.player = new NetworkPlayer(nextPlayer++);
					Write(p, new[] { Welcome });
					foreach (byte[] m in buffered) Write(p, m);
					peers.Add(p);
				}
				Run(() => Read(p));
				Post(s, () => Engine.Broadcast("OnPlayerConnected", p.player));
			}
		}

		/// <summary>Joins the server at 127.0.0.1:host.port; NoError once the server has taken this client.</summary>
		public static NetworkConnectionError Connect(HostData host) {
			TcpClient c = new TcpClient();
			try {
				c.Connect(IPAddress.Loopback, host.port);
				c.ReceiveTimeout = 3000;
				Peer p = Open(c, session + 1);
				if (Receive(p)[0] != Welcome) throw new IOException("refused");
				c.ReceiveTimeout = 0;
				lock (sync) {
					session = p.session;
					state = NetworkPeerType.Client;
					peers.Add(p);
				}
				Run(() => Read(p));
				return NetworkConnectionError.NoError;
			} catch (Exception) {
				c.Close();
				return NetworkConnectionError.ConnectionFailed;
			}
		}

		/// <summary>The server drops a client; with the notification the client hears Disconnected, else LostConnection.</summary>
		public static void CloseConnection(NetworkPlayer player, bool sendDisconnectionNotification) {
			lock (sync) {
				Peer p = peers.Find(x => x.player.index == player.index);
				if (p == null) return;
				peers.Remove(p);
				End(p, sendDisconnectionNotification);
			}
		}

		/// <summary>Ends the server or the connection; this side hears OnDisconnectedFromServer, the other side too.</summary>
		public static void Disconnect() {
			if (state == NetworkPeerType.Disconnected) return;
			Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			Close();
		}

		/// <summary>Closes everything without telling this side's objects (Disconnect, a fresh start, the end of the process).</summary>
		internal static void Close() {
			lock (sync) {
				session++;
				foreach (Peer p in peers) End(p, true);
				peers.Clear();
				buffered.Clear();
				if (listener != null) listener.Stop();
				listener = null;
				state = NetworkPeerType.Disconnected;
			}
			MasterServer.UnregisterHost();
		}

		/// <summary>At the start of each frame: delivers the messages and events that arrived since the last one.</summary>
		internal static void Pump() {
			Action a;
			while (inbox.TryDequeue(out a)) a();
		}

		/// <summary>Queues an action for the main thread, dropped if the connection of that session has ended by then.</summary>
		internal static void Post(Action a) { Post(session, a); }
		static void Post(int s, Action a) { inbox.Enqueue(() => { if (s == session) a(); }); }

		static void Run(ThreadStart f) { new Thread(f) { IsBackground = true }.Start(); }

		static Peer Open(TcpClient c, int s) {
			c.NoDelay = true;
			NetworkStream stream = c.GetStream();
			return new Peer { tcp = c, writer = new BinaryWriter(stream), reader = new BinaryReader(stream), session = s };
		}

		static void Write(Peer p, byte[] m) {
			try {
				p.writer.Write(m.Length);
				p.writer.Write(m);
				p.writer.Flush();
			} catch (Exception) { }
		}

		static byte[] Receive(Peer p) {
			int n = p.reader.ReadInt32();
			byte[] m = p.reader.ReadBytes(n);
			if (m.Length < n || n == 0) throw new EndOfStreamException();
			return m;
		}

		/// <summary>Ends a connection: with a goodbye the peer's reader closes its side, which ends this side's reader.</summary>
		static void End(Peer p, bool bye) {
			if (!bye) { p.tcp.Close(); return; }
			Write(p, new[] { Bye });
			try { p.tcp.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
		}

		/// <summary>A connection's reader thread, until a goodbye, the end of the stream or the connection's close here.</summary>
		static void Read(Peer p) {
			bool bye = false;
			try {
				while (!bye) {
					byte[] m = Receive(p);
					bye = m[0] == Bye;
					if (!bye) Post(p.session, () => Deliver(m));
				}
			} catch (Exception) { }
			bool removed;
			lock (sync) removed = peers.Remove(p);
			p.tcp.Close();
			if (removed) Post(p.session, () => Lost(p, bye));
		}

		static void Lost(Peer p, bool bye) {
			if (isServer) {
				Engine.Broadcast("OnPlayerDisconnected", p.player);
				return;
			}
			Close();
			Engine.Broadcast("OnDisconnectedFromServer", bye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
		}

		static bool Buffered(RPCMode mode) { return mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered; }

		/// <summary>Sends an RPC to the other side (the server keeps the buffered ones for a later joiner).</summary>
		internal static void Send(string name, RPCMode mode, object[] args) {
			if (state == NetworkPeerType.Disconnected) {
				Debug.LogError("Can't send RPC function since no connection was started");
				return;
			}
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(Call);
			w.Write((byte)mode);
			w.Write(name);
			w.Write((byte)args.Length);
			foreach (object a in args) {
				int t = Array.IndexOf(argTypes, a == null ? null : a.GetType());
				if (t < 0) throw new ArgumentException("An RPC cannot send " + a);
				w.Write((byte)t);
				switch (t) {
					case 0: w.Write((int)a); break;
					case 1: w.Write((float)a); break;
					case 2: w.Write((bool)a); break;
					case 3: w.Write((string)a); break;
					case 4: w.Write(((byte[])a).Length); w.Write((byte[])a); break;
					case 5: Vector3 v = (Vector3)a; w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
				}
			}
			byte[] m = ms.ToArray();
			lock (sync) {
				foreach (Peer p in peers) Write(p, m);
				if (isServer && Buffered(mode)) buffered.Add(m);
			}
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered) Invoke(name, args);
		}

		/// <summary>An RPC that arrived, on the main thread: the server keeps a client's buffered ones, then it is called.</summary>
		static void Deliver(byte[] m) {
			BinaryReader r = new BinaryReader(new MemoryStream(m));
			r.ReadByte();
			if (Buffered((RPCMode)r.ReadByte()) && isServer) lock (sync) buffered.Add(m);
			string name = r.ReadString();
			object[] args = new object[r.ReadByte()];
			for (int i = 0; i < args.Length; i++) {
				switch (r.ReadByte()) {
					case 0: args[i] = r.ReadInt32(); break;
					case 1: args[i] = r.ReadSingle(); break;
					case 2: args[i] = r.ReadBoolean(); break;
					case 3: args[i] = r.ReadString(); break;
					case 4: args[i] = r.ReadBytes(r.ReadInt32()); break;
					case 5: args[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
				}
			}
			Invoke(name, args);
		}

		/// <summary>Calls the [RPC] method of that name on the behaviours of the objects that have a NetworkView.</summary>
		static void Invoke(string name, object[] args) {
			bool found = false;
			foreach (GameObject g in Engine.objects.ToArray()) {
				if (g.destroyed || g.asset || g.GetComponent<NetworkView>() == null) continue;
				foreach (Component c in g.components.ToArray()) {
					MethodInfo mi = c is MonoBehaviour ? c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
					if (mi == null || !mi.IsDefined(typeof(RPCAttribute), true) || c.destroyed) continue;
					found = true;
					try {
						mi.Invoke(c, args);
					} catch (Exception e) {
						Engine.LogException(e is TargetInvocationException ? e.InnerException : e);
					}
				}
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to a NetworkView");
		}
	}

	public sealed class NetworkView : Behaviour {
		public NetworkStateSynchronization stateSynchronization { get; set; }
		public void RPC(string name, RPCMode mode, params object[] args) { Network.Send(name, mode, args); }
	}

	/// <summary>The host list: a folder with one file per registered server (game type, name, port), named by its process.</summary>
	public sealed class MasterServer {
		static HostData[] hosts = new HostData[0];
		static string registered;

		static string Folder {
			get {
				string p = Environment.GetEnvironmentVariable("GAME_MASTER_SERVER_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "hexgame-hosts");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		/// <summary>Lists this server (again); OnMasterServerEvent follows.</summary>
		public static void RegisterHost(string gameType, string gameName) {
			if (!Network.isServer) {
				Network.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer));
				return;
			}
			UnregisterHost();
			registered = Path.Combine(Folder, Environment.ProcessId + ".host");
			File.WriteAllLines(registered + ".tmp", new[] { gameType, gameName, Network.port.ToString() });
			File.Move(registered + ".tmp", registered, true);
			Network.Post(() => Engine.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded));
		}

		public static void UnregisterHost() {
			if (registered != null) File.Delete(registered);
			registered = null;
		}

		public static void ClearHostList() { hosts = new HostData[0]; }

		/// <summary>Reads the listed servers of that game type whose process is running and whose port is listening.</summary>
		public static void RequestHostList(string gameType) {
			HashSet<int> listening = new HashSet<int>();
			foreach (IPEndPoint e in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()) listening.Add(e.Port);
			List<HostData> list = new List<HostData>();
			foreach (string f in Directory.GetFiles(Folder, "*.host")) {
				string[] l;
				try { l = File.ReadAllLines(f); } catch (IOException) { continue; }
				string pid = Path.GetFileNameWithoutExtension(f);
				int port;
				if (l.Length < 3 || l[0] != gameType || !int.TryParse(l[2], out port) || !listening.Contains(port) || !Running(pid)) continue;
				list.Add(new HostData { gameType = l[0], gameName = l[1], port = port, guid = pid, ip = new[] { "127.0.0.1" } });
			}
			hosts = list.ToArray();
		}

		public static HostData[] PollHostList() { return hosts; }

		static bool Running(string pid) {
			try {
				using (System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(int.Parse(pid))) return !p.HasExited;
			} catch (Exception) {
				return false;
			}
		}
	}
}
