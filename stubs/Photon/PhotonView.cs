// Stand-in for Photon PUN classic's PhotonView, behaviour bases, stream and message info (no Photon cloud here):
// RPCs and serialization run on this machine only.
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return PhotonView.Get(this); } }
	}

	// Callbacks reach every behaviour by name (see PhotonNetwork); only the ones the game overrides are declared here.
	public class PunBehaviour : MonoBehaviour
	{
		public virtual void OnConnectedToMaster() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
	}
}

public class PhotonView : Photon.MonoBehaviour
{
	[SerializeField] int id;
	public int ownerId;
	public byte group;
	public object[] instantiationData;

	public int viewID { get { return id; } set { Unregister(); id = value; Register(); } }
	public int CreatorActorNr { get { return id / 1000; } }
	public bool isSceneView { get { return CreatorActorNr == 0; } }
	public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }
	public bool isMine { get { return ownerId == PhotonNetwork.player.ID || (owner == null && PhotonNetwork.isMasterClient); } }

	public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }
	public static PhotonView Get(GameObject gameObj) { return gameObj.GetComponent<PhotonView>(); }
	public static PhotonView Find(int viewID) { PhotonView v; return PhotonNetwork.views.TryGetValue(viewID, out v) && v != null ? v : null; }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters) { PhotonNetwork.Rpc(this, methodName, target, null, parameters); }
	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) { PhotonNetwork.Rpc(this, methodName, PhotonTargets.All, targetPlayer, parameters); }

	void Awake() { Register(); }
	void OnDestroy() { Unregister(); }
	internal void Register() { if (id != 0) PhotonNetwork.views[id] = this; }
	internal void Unregister() { PhotonView v; if (PhotonNetwork.views.TryGetValue(id, out v) && ReferenceEquals(v, this)) PhotonNetwork.views.Remove(id); }
	internal void Set(int viewId, int owner, byte grp, object[] data) { id = viewId; ownerId = owner; group = grp; instantiationData = data; }

	// One writing stream for every component of this object that declares OnPhotonSerializeView(PhotonStream, PhotonMessageInfo).
	internal void Serialize()
	{
		// The filled stream is dropped when this returns and nothing ever reads it back, whereas
		// PUN sends what the owner writes to the other clients, whose behaviours get it in a
		// reading stream.
		var s = new PhotonStream(true, null);
		var info = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
		foreach (var c in GetComponents<UnityEngine.MonoBehaviour>())
			foreach (var m in PhotonNetwork.Methods(c.GetType(), "OnPhotonSerializeView"))
				if (m.GetParameters().Length == 2) PhotonNetwork.Call(m, c, new object[] { s, info });
	}
}

public class PhotonStream
{
	readonly List<object> data;
	int pos;
	public PhotonStream(bool write, object[] incomingData) { isWriting = write; data = new List<object>(incomingData ?? new object[0]); }
	public bool isWriting { get; private set; }
	public bool isReading { get { return !isWriting; } }
	public int Count { get { return data.Count; } }
	public void SendNext(object obj) { if (isWriting) data.Add(obj); else Debug.LogError("Error: you cannot write/send to a stream that is in reading mode"); }
	public object ReceiveNext() { if (isWriting) { Debug.LogError("Error: you cannot read this stream for you are writing!"); return null; } return data[pos++]; }
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;
	readonly double time;
	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view) { sender = player; time = timestamp; photonView = view; }
	public double timestamp { get { return time; } }
	public override string ToString() { return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", time, sender); }
}
