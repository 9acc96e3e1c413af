using UnityEngine;

/// <summary>
/// HUD health-pack slot, the sibling of GrenadeSlot: plays the pickup sound when the count rises,
/// toggles every child animator's "Active" flag while a health pickup is compared, and uses a pack
/// when pressed.
/// </summary>
public class HealthSlot : MonoBehaviour {
	[SerializeField] Animator radialAnimator;
	[HideInInspector] public HealthPickup currentComparisonPickup;
	Animator[] animators;
	int lastCount;

	void Awake() {
		animators = GetComponentsInChildren<Animator>();
	}

	public void Populate(int count) {
		if (radialAnimator != null && radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull")) {
			radialAnimator.SetTrigger("Clear");
		}
		if (count > 0 && count > lastCount) {
			SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon, 1f);
		}
		lastCount = count;
	}

	public void SetComparison(HealthPickup forPickup) {
		if (forPickup != null || currentComparisonPickup != null) {
			foreach (var anim in animators) anim.SetBool("Active", forPickup != null);
		}
		currentComparisonPickup = forPickup;
	}

	// Takes the compared health pack (the slot's "take" button), as the weapon and clothing slots do.
	public void TakeComparedHealth() {
		if (currentComparisonPickup != null && NetworkedPlayer.myPlayer != null) {
			currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
		}
	}

	public void UseHealth() {
		if (NetworkedPlayer.myPlayer == null || !NetworkedPlayer.myPlayer.UseHealth()) {
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
		}
	}
}
