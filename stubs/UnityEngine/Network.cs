// Stand-in for the Unity engine: legacy networking and the master server. Not connected to anything yet: a server
// cannot be started, a connection fails, the host list is empty and an RPC goes nowhere, as when no network is there.
namespace UnityEngine {

	public sealed class Network {
		public static bool isServer { get { return false; } }
		public static bool isClient { get { return false; } }
		public static NetworkPeerType peerType { get { return NetworkPeerType.Disconnected; } }
		public static string incomingPassword { get; set; }
		public static bool HavePublicAddress() { return false; }
		public static void InitializeSecurity() { }
		public static NetworkConnectionError InitializeServer(int connections, int port, bool useNat) { return NetworkConnectionError.CreateSocketOrThreadFailure; }
		public static NetworkConnectionError Connect(HostData host) { return NetworkConnectionError.ConnectionFailed; }
		public static void CloseConnection(NetworkPlayer player, bool sendDisconnectionNotification) { }
		public static void Disconnect() { }
	}

	public sealed class NetworkView : Behaviour {
		public NetworkStateSynchronization stateSynchronization { get; set; }
		public void RPC(string name, RPCMode mode, params object[] args) { }
	}

	public sealed class MasterServer {
		public static void RegisterHost(string gameType, string gameName) { }
		public static void UnregisterHost() { }
		public static void ClearHostList() { }
		public static void RequestHostList(string gameType) { }
		public static HostData[] PollHostList() { return new HostData[0]; }
	}
}
