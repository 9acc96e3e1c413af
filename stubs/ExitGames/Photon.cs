// Stand-in for the ExitGames Photon client library's basic types (no Photon client here): Hashtable and two enums.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }
		public Hashtable(int capacity) : base(capacity) { }
		public new object this[object key] { get { object v; TryGetValue(key, out v); return v; } set { base[key] = value; } }
	}

	public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }
	public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}
