using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A match on an AR table: while one exists the game is in AR mode. Every player's ArClient
/// registers here; the local client becomes ready for sync once all are ready, synced once all are
/// ready for sync, and movement stays frozen until every client is synced.
/// </summary>
public class ArMatchManager : MonoBehaviour {
	public static bool inArMode, freeze;
	public static ArMatchManager Instance { get; private set; }
	List<ArClient> clients = new List<ArClient>();

	// The level's AR parts (this board, its READY button) are there in AR mode only.
	void Awake() {
		if (!GameController.arMode) {
			DestroyImmediate(gameObject);
			return;
		}
		Instance = this;
		inArMode = true;
	}

	// Each client brings its own ArClient to the table.
	void Start() {
		PhotonNetwork.Instantiate("Prefabs/ArClient", Vector3.zero, Quaternion.identity, 0);
	}

	void OnDestroy() {
		inArMode = freeze = false;
	}

	public void ToggleReady() {
		ArClient.mine.ToggleReady();
	}

	public void RegisterClient(ArClient client) {
		if (!clients.Contains(client)) clients.Add(client);
	}

	public void UnregisterClient(ArClient client) {
		clients.Remove(client);
	}

	void Update() {
		bool ready = clients.Count > 0, forSync = ready, synced = ready;
		foreach (ArClient c in clients) {
			ready &= c.ready;
			forSync &= c.readyForSync;
			synced &= c.synced;
		}
		if (ArClient.mine != null) {
			ArClient.mine.readyForSync = ready;
			ArClient.mine.synced = forSync;
		}
		freeze = !synced;
	}
}
