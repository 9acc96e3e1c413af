// Stand-in for Photon PUN classic's rooms and players (no Photon cloud here): rooms live in this process, the
// local player is the only human in them.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int actors;
	internal bool keep;
	protected bool openField, visibleField;
	protected byte maxPlayersField;

	internal RoomInfo(string roomName, RoomOptions o)
	{
		Name = roomName;
		openField = o.IsOpen; visibleField = o.IsVisible; maxPlayersField = o.MaxPlayers;
		CustomProperties = new Hashtable();
		PhotonNetwork.Merge(CustomProperties, o.CustomRoomProperties);
		PropertiesListedInLobby = o.CustomRoomPropertiesForLobby ?? new string[0];
	}

	public string Name { get; private set; }
	public string name { get { return Name; } }
	public int PlayerCount { get { return players.Count; } }
	public int playerCount { get { return PlayerCount; } }
	public byte MaxPlayers { get { return maxPlayersField; } }
	public byte maxPlayers { get { return maxPlayersField; } }
	public bool IsOpen { get { return openField; } }
	public bool open { get { return openField; } }
	public bool IsVisible { get { return visibleField; } }
	public bool visible { get { return visibleField; } }
	public Hashtable CustomProperties { get; private set; }
	public Hashtable customProperties { get { return CustomProperties; } }
	public string[] PropertiesListedInLobby { get; private set; }
	public override string ToString() { return string.Format("Room: '{0}' {1}/{2} open:{3} visible:{4}", Name, PlayerCount, MaxPlayers, IsOpen, IsVisible); }
}

public class Room : RoomInfo
{
	internal Room(string roomName, RoomOptions o) : base(roomName, o) { }
	public string[] ExpectedUsers { get; internal set; }
	public new byte MaxPlayers { get { return maxPlayersField; } set { maxPlayersField = value; } }
	public new byte maxPlayers { get { return maxPlayersField; } set { maxPlayersField = value; } }
	/// <summary>
	/// Only stores the flag; PUN also warns outside the current room and sends the change to the
	/// server.
	/// </summary>
	public new bool IsOpen { get { return openField; } set { openField = value; } }
	public new bool open { get { return openField; } set { openField = value; } }
	public new bool IsVisible { get { return visibleField; } set { visibleField = value; } }
	public new bool visible { get { return visibleField; } set { visibleField = value; } }

	// Merges (a null value removes the key) and raises OnPhotonCustomRoomPropertiesChanged(Hashtable) in a later frame.
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		// expectedValues and webForward are ignored, so the merge always happens; PUN has the
		// server compare expectedValues first and apply nothing on a mismatch.
		PhotonNetwork.Merge(CustomProperties, propertiesToSet);
		if (PhotonNetwork.room == this) PhotonNetwork.Notify("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; } = -1;
	public string NickName { get; set; } = "";
	public string name { get { return NickName; } set { NickName = value; } }
	public string UserId { get; internal set; }
	public bool IsLocal { get { return this == PhotonNetwork.player; } }
	public bool isLocal { get { return IsLocal; } }
	public bool IsMasterClient { get { return this == PhotonNetwork.masterClient; } }
	public bool isMasterClient { get { return IsMasterClient; } }
	public Hashtable CustomProperties { get; } = new Hashtable();
	public readonly List<string> StandInReceived = new List<string>();
	public Hashtable customProperties { get { return CustomProperties; } }

	/// <summary>
	/// Only the local player is ever found, and only while in a room; PUN finds any player of the
	/// room by actor number.
	/// </summary>
	public static PhotonPlayer Find(int id) { var p = PhotonNetwork.player; return PhotonNetwork.inRoom && p.ID == id ? p : null; }

	// Merges (a null value removes the key); in a room raises OnPhotonPlayerPropertiesChanged(object[] {player, props}) in a later frame.
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		PhotonNetwork.Merge(CustomProperties, propertiesToSet);
		if (PhotonNetwork.inRoom) PhotonNetwork.Notify("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
	}

	public override string ToString() { return string.Format("#{0:00} '{1}'", ID, NickName); }
}
