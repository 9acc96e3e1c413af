/*
 * Triggers an ammo pickup attempt when a locally owned player first touches this trigger. It
 * counts overlapping colliders per player, so further colliders do not trigger repeat attempts.
 */
using UnityEngine;
using System.Collections.Generic;

public class AmmoPickupTrigger : WorldPickupTrigger {
	[SerializeField] AmmoPickup ammoPickup;

	Dictionary<NetworkedPlayer,int> playerContacts = new Dictionary<NetworkedPlayer,int>();

	protected override void OnTriggerEnter(Collider other) {
		NetworkedPlayer networkedPlayer;
		// Only players whose photonView is local are handled. Each client processes its own
		// player.
		if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out networkedPlayer) && networkedPlayer != null && networkedPlayer.photonView.isMine) {
			if (playerContacts.ContainsKey(networkedPlayer)) {
				playerContacts[networkedPlayer]++;
			} else {
				playerContacts.Add(networkedPlayer, 1);
				// The pickup is attempted only when the player's first collider enters. Later
				// overlaps just raise the count.
				networkedPlayer.TryGetAmmo(ammoPickup);
			}
		}
	}

	protected override void OnTriggerExit (Collider other) {
		NetworkedPlayer networkedPlayer;
		if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out networkedPlayer) && networkedPlayer != null && networkedPlayer.photonView.isMine) {
			// The entry is removed once the player's last overlapping collider leaves. The next
			// entry can then attempt a pickup again.
			if (playerContacts.ContainsKey(networkedPlayer) && --playerContacts[networkedPlayer] <= 0) {
				playerContacts.Remove(networkedPlayer);
			}
		}
	}

	public void Enable() {
		this.transform.localPosition = Vector3.zero;
	}

	public void Disable() {
		// Disabling moves the trigger 1000 units along each local axis instead of deactivating it.
		this.transform.localPosition = Vector3.one * 1000;
	}
}
