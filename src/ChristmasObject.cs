/*
 * Shows either a regular or a Christmas variant by activating one object and deactivating the
 * other; either object may be unset.
 */
using UnityEngine;

public class ChristmasObject : MonoBehaviour {

	[SerializeField] GameObject regularObj = default;
	[SerializeField] GameObject xmasObj = default;

	void Start () {
		
	}

	// Each time it shows, it follows the server's Christmas setting.
	void OnEnable () {
		if (ServerSideSettings.CurrentSettings().ShouldShowXmasOffer()) MakeChristmas(); else MakeRegular();
	}
	
	/// <summary>
	/// Public so a variant can be forced; the next enable reapplies the server setting.
	/// </summary>
	public void MakeChristmas()
	{
		if (xmasObj != null) xmasObj.SetActive(true);
		if (regularObj != null) regularObj.SetActive(false);
	}

	public void MakeRegular()
	{
		if (xmasObj != null) xmasObj.SetActive(false);
		if (regularObj != null) regularObj.SetActive(true);
	}
}
