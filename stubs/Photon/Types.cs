// Stand-in for Photon PUN classic's small types (no Photon cloud here): enums, error codes, options, lobby, auth values.
using System;
using ExitGames.Client.Photon;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
/// <summary>
/// Each member's value here is its position in the list, so au is 4 and none is 12. In PUN classic
/// au is 5 and none is 4, so a region stored or cast as a number does not match PUN's.
/// </summary>
public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, @in, ru, rue, none }
public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }
public enum ClientState { Uninitialized, PeerCreated, Authenticating, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }
public enum DisconnectCause { ExceptionOnConnect, SecurityExceptionOnConnect, Exception, DisconnectByServerTimeout, DisconnectByClientTimeout, DisconnectByServerLogic, InvalidAuthentication, MaxCcuReached, InvalidRegion }
public enum MatchmakingMode : byte { FillRoom, SerialMatching, RandomMatching }
public enum LobbyType : byte { Default, SqlLobby, AsyncRandomLobby }
public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public class ErrorCode
{
	public const int GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, NoRandomMatchFound = 32760, GameDoesNotExist = 32758;
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public class AuthenticationValues
{
	public string UserId { get; set; }
	public AuthenticationValues() { }
	public AuthenticationValues(string userId) { UserId = userId; }
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
	public string Name = "";
	public LobbyType Type;
	public TypedLobby() { }
	public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
}

public class RoomOptions
{
	public byte MaxPlayers { get; set; }
	public byte maxPlayers { get { return MaxPlayers; } set { MaxPlayers = value; } }
	public bool IsOpen { get; set; } = true;
	public bool isOpen { get { return IsOpen; } set { IsOpen = value; } }
	public bool IsVisible { get; set; } = true;
	public bool isVisible { get { return IsVisible; } set { IsVisible = value; } }
	public Hashtable CustomRoomProperties { get; set; }
	public Hashtable customRoomProperties { get { return CustomRoomProperties; } set { CustomRoomProperties = value; } }
	public string[] CustomRoomPropertiesForLobby = new string[0];
	public bool PublishUserId { get; set; }
}
