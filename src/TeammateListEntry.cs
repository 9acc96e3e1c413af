using UnityEngine;
using UnityEngine.UI;

/// <summary>One row of the teammate list: icon and name in the row's colours, in the dead colour once the teammate is dead.</summary>
public class TeammateListEntry : MonoBehaviour {
	[SerializeField] Image icon;
	[SerializeField] Text nameText;
	NetworkedPlayer player;
	Color iconColor, nameColor, deadColor;

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void Populate(NetworkedPlayer player, Color iconColor, Color nameColor, Color deadColor) {
		this.player = player;
		this.iconColor = iconColor;
		this.nameColor = nameColor;
		this.deadColor = deadColor;
		if (player != null) nameText.text = player.name;
		gameObject.SetActive(true);
		Update();
	}

	void Update() {
		bool alive = player != null && !player.isDead;
		icon.color = alive ? iconColor : deadColor;
		nameText.color = alive ? nameColor : deadColor;
	}
}
