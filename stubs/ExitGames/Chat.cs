// Stand-in for Photon Chat (no chat cloud here): the chat clients of this process are the whole chat cloud;
// each client's callbacks are queued and reach its listener in Service().
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState { Uninitialized, ConnectingToNameServer, ConnectedToNameServer, Authenticating, Authenticated, DisconnectingFromNameServer, ConnectingToFrontEnd, ConnectedToFrontEnd, DisconnectingFromFrontEnd, QueuedComingFromFrontEnd, Disconnecting, Disconnected }

	public static class ChatUserStatus { public const int Offline = 0, Invisible = 1, Online = 2, Away = 3, DND = 4, LFG = 5, Playing = 6; }

	public class AuthenticationValues
	{
		public string UserId { get; set; }
		public AuthenticationValues() { }
		public AuthenticationValues(string userId) { UserId = userId; }
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatChannel
	{
		public readonly string Name;
		public readonly List<string> Senders = new List<string>();
		public readonly List<object> Messages = new List<object>();
		public ChatChannel(string name) { Name = name; }
		public int MessageCount { get { return Messages.Count; } }
		public void Add(string sender, object message) { Senders.Add(sender); Messages.Add(message); }
	}

	public class ChatClient
	{
		static readonly List<ChatClient> online = new List<ChatClient>();
		readonly IChatClientListener listener;
		readonly List<Action> inbox = new List<Action>();
		readonly HashSet<string> subs = new HashSet<string>(), friends = new HashSet<string>();
		int gen, status;
		object statusMsg;
		bool hasMsg;

		public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();
		/// <summary>
		/// The protocol argument is ignored here, whereas Photon Chat uses it to choose the
		/// transport.
		/// </summary>
		public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp) { this.listener = listener; }
		public string ChatRegion { get; set; } = "EU";
		/// <summary>
		/// Only stored in this stub; Photon Chat uses it to send from a background thread.
		/// </summary>
		public bool UseBackgroundWorkerForSending { get; set; }
		public DebugLevel DebugOut { get; set; } = DebugLevel.ERROR;
		public ChatState State { get; private set; }
		public string UserId { get; private set; }
		public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }

		internal static void ResetAll() { online.Clear(); }

		// Host hook for tests: a second chat user (a friend's game) in this process, online at once; its callbacks go nowhere.
		public static ChatClient StandInUser(string userId)
		{
			var c = new ChatClient(new Nobody());
			c.Connect(null, null, new AuthenticationValues(userId));
			c.Service();
			return c;
		}

		class Nobody : IChatClientListener
		{
			public void DebugReturn(DebugLevel level, string message) { }
			public void OnDisconnected() { }
			public void OnConnected() { }
			public void OnChatStateChange(ChatState state) { }
			public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
			public void OnPrivateMessage(string sender, object message, string channelName) { }
			public void OnSubscribed(string[] channels, bool[] results) { }
			public void OnUnsubscribed(string[] channels) { }
			public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
		}

		void Change(ChatState s) { State = s; listener.OnChatStateChange(s); }

		/// <summary>
		/// appId and appVersion are ignored and no name server is contacted, whereas Photon Chat
		/// sends both to its name server when connecting.
		/// </summary>
		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			int g = ++gen;
			online.Remove(this);
			UserId = authValues != null ? authValues.UserId : null;
			State = ChatState.ConnectingToNameServer;
			inbox.Add(() => {
				if (g != gen) return;
				if (PhotonNetwork.StandInFailConnect) { Change(ChatState.Disconnected); listener.OnDisconnected(); return; }
				status = ChatUserStatus.Online; hasMsg = false; statusMsg = null;
				online.Add(this);
				Change(ChatState.ConnectedToFrontEnd);
				listener.OnConnected();
			});
			return true;
		}

		public void Disconnect()
		{
			if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting) return;
			gen++;
			online.Remove(this);
			subs.Clear();
			State = ChatState.Disconnecting;
			inbox.Add(() => { PublicChannels.Clear(); Change(ChatState.Disconnected); listener.OnDisconnected(); });
			foreach (var c in online) if (c.friends.Contains(UserId)) { var u = UserId; c.inbox.Add(() => c.listener.OnStatusUpdate(u, ChatUserStatus.Offline, false, null)); }
		}

		public void Service()
		{
			var now = inbox.ToArray();
			inbox.RemoveRange(0, now.Length);
			foreach (var a in now) a();
		}

		public bool Subscribe(string[] channels)
		{
			if (!CanChat || channels == null || channels.Length == 0) return false;
			foreach (var ch in channels) subs.Add(ch);
			inbox.Add(() => {
				foreach (var ch in channels) if (!PublicChannels.ContainsKey(ch)) PublicChannels[ch] = new ChatChannel(ch);
				listener.OnSubscribed(channels, channels.Select(c => true).ToArray());
			});
			return true;
		}

		public bool Unsubscribe(string[] channels)
		{
			if (!CanChat || channels == null || channels.Length == 0) return false;
			foreach (var ch in channels) subs.Remove(ch);
			inbox.Add(() => { foreach (var ch in channels) PublicChannels.Remove(ch); listener.OnUnsubscribed(channels); });
			return true;
		}

		public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
		{
			if (!CanChat || string.IsNullOrEmpty(channelName)) return false;
			string from = UserId;
			foreach (var c in online.Where(x => x.subs.Contains(channelName)))
				c.inbox.Add(() => {
					ChatChannel ch;
					if (c.PublicChannels.TryGetValue(channelName, out ch)) ch.Add(from, message);
					c.listener.OnGetMessages(channelName, new[] { from }, new[] { message });
				});
			return true;
		}

		// The sender gets its own copy, as the chat service echoes private messages.
		public bool SendPrivateMessage(string target, object message, bool forwardAsWebhook = false)
		{
			if (!CanChat || string.IsNullOrEmpty(target)) return false;
			string from = UserId, chan = from + ":" + target;
			foreach (var c in online.Where(x => x == this || x.UserId == target).ToList())
				c.inbox.Add(() => c.listener.OnPrivateMessage(from, message, chan));
			return true;
		}

		public bool SetOnlineStatus(int status) { return SetOnlineStatus(status, null, true); }

		public bool SetOnlineStatus(int status, object message, bool skipMessage = false)
		{
			if (!CanChat) return false;
			this.status = status;
			if (!skipMessage) { statusMsg = message; hasMsg = true; }
			string u = UserId;
			foreach (var c in online.Where(x => x.friends.Contains(u)))
				c.inbox.Add(() => c.listener.OnStatusUpdate(u, status, !skipMessage, message));
			return true;
		}

		public bool AddFriends(string[] friends)
		{
			if (!CanChat || friends == null || friends.Length == 0) return false;
			foreach (var f in friends)
			{
				this.friends.Add(f);
				var o = online.FirstOrDefault(x => x.UserId == f);
				int st = o == null ? ChatUserStatus.Offline : o.status;
				bool got = o != null && o.hasMsg;
				object m = got ? o.statusMsg : null;
				inbox.Add(() => listener.OnStatusUpdate(f, st, got, m));
			}
			return true;
		}

		public bool RemoveFriends(string[] friends)
		{
			if (!CanChat || friends == null || friends.Length == 0) return false;
			foreach (var f in friends) this.friends.Remove(f);
			return true;
		}
	}
}
