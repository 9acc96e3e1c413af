using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar over a player's head: follows the head it is given, fills with the player's health, and
/// for teammates shows their slot number in the team colour. Hide and Show switch the bar itself,
/// so this component stays findable.
/// </summary>
public class HealthBar : MonoBehaviour {
	[SerializeField] GameObject bar;
	[SerializeField] Image fill;
	[SerializeField] Text teamNumber;
	[SerializeField] Vector3 offset = Vector3.up;
	Transform target;
	NetworkedPlayer player;

	void Awake() {
		player = GetComponentInParent<NetworkedPlayer>();
	}

	public void SetTarget(Transform target) {
		this.target = target;
	}

	public void Show() {
		bar.SetActive(true);
	}

	public void Hide() {
		bar.SetActive(false);
	}

	public void MarkAsTeamMember(int teamIndex, Color color) {
		teamNumber.text = teamIndex.ToString();
		teamNumber.color = color;
		teamNumber.gameObject.SetActive(true);
	}

	void LateUpdate() {
		if (target != null) transform.position = target.position + offset;
		if (player != null && player.maxHealth > 0) fill.fillAmount = player.health / player.maxHealth;
	}
}
