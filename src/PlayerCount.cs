/*
 * Shows Photon's count of players online and of players in rooms in a text label, refreshed when
 * enabled and whenever Refresh is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCount : MonoBehaviour
{
	[SerializeField]
	Text text;

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		text.text = PhotonNetwork.countOfPlayers.ToString () + " Players Online (" + PhotonNetwork.countOfPlayersInRooms.ToString () + " In Battle)";
	}
}
