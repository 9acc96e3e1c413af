/*
 * Keeps the player's best-rank loadout in PlayerPrefs as JSON and renders a posed character
 * wearing it into a picture that can be shared. On Start, MakeHighestSnapshot loads or creates the
 * saved record and passes it to MakeSnapshot. MakeSnapshot rebuilds the character under bodyParent
 * and starts a coroutine that renders the snapshot camera after a short delay. ProcessSnapshot
 * copies snapshotRenderTexture into a Texture2D shown on the snapshot renderers. Share attaches
 * that texture to a native share sheet and unlocks a prize entry once sharing succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using VoxelBusters.NativePlugins.Internal;
using VoxelBusters.NativePlugins;

public class HighScoreSnapshot : MonoBehaviour
{
	/// <summary>
	/// Static, so other code can read the saved rank without the instance; 1000 is also the rank
	/// written into default records.
	/// </summary>
	public static int highestRank = 1000;

	[SerializeField] private Camera camera;
	[SerializeField] private MeshRenderer[] snapshotRenderers;
	[SerializeField] private Image snapshotImage;
	[SerializeField] private Transform bodyParent;
	[SerializeField] private RenderTexture snapshotRenderTexture;
	[SerializeField] private MenuMatchOverMP mmo;
	[SerializeField] private Text rankText;
	[SerializeField] private GameObject[] rankPlaqueImages;
	[SerializeField] private Image frame;

	private Texture2D snapshotTexture;

	/// <summary>
	/// The last instance to run Awake wins, and DontDestroyOnLoad keeps it alive across scene
	/// loads.
	/// </summary>
	private static HighScoreSnapshot _instance;
	/// <summary>
	/// Holds the rank from the most recent MakeSnapshot call; Share uses it for the ordinal in the
	/// match-over message.
	/// </summary>
	private int lastRank;

	/// <summary>
	/// Holds the entry passed to Share, which FinishedSharing unlocks if sharing succeeds.
	/// </summary>
	private ClothingPanelEntry prizeEntry;

	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	public static HighScoreSnapshot Instance()
	{
		return _instance;
	}

	// Use this for initialization
	void Start()
	{
		MakeHighestSnapshot();
	}

	/// <summary>
	/// If the stored JSON parses, highestRank takes its rank and that loadout is rendered. If the
	/// key is missing, empty or unparsable, a default record is written back and rendered, and
	/// highestRank is left unchanged on those paths. The default record has rank 1000, the
	/// currently selected head, no armor and the default weapon.
	/// </summary>
	public void MakeHighestSnapshot()
	{
		HighScoreInfo hsi;
		if (PlayerPrefs.HasKey("highScoreInfo"))
		{
			string serialized = PlayerPrefs.GetString("highScoreInfo");
			if (!string.IsNullOrEmpty(serialized))
			{
				hsi = JsonUtility.FromJson<HighScoreInfo>(serialized);
				if (hsi != null)
				{
					highestRank = hsi.rank;
					makeSnapshot(hsi.headId, hsi.armor, hsi.guns, hsi.rank);
					return;
				}
			}

			hsi = new HighScoreInfo();
			hsi.rank = 1000;
			hsi.headId = Head.SelectedHeadId();
			hsi.armor = new Clothing.ClothingComboDescriptor[0];
			hsi.guns = new Weapon.WeaponDescriptor[]{Weapon.defaultDescriptor};

			serialized = JsonUtility.ToJson(hsi);
			if (!string.IsNullOrEmpty(serialized))
			{
				PlayerPrefs.SetString("highScoreInfo", serialized);
			}
		}
		else
		{
			hsi = new HighScoreInfo();
			hsi.rank = 1000;
			hsi.headId = Head.SelectedHeadId();
			hsi.armor = new Clothing.ClothingComboDescriptor[0];
			hsi.guns = new Weapon.WeaponDescriptor[]{Weapon.defaultDescriptor};

			string serialized = JsonUtility.ToJson(hsi);
			if (!string.IsNullOrEmpty(serialized))
			{
				PlayerPrefs.SetString("highScoreInfo", serialized);
			}
		}

		MakeSnapshot(hsi.headId, hsi.armor, hsi.guns, hsi.rank);
	}

	void Update()
	{
	}

	/// <summary>
	/// Nothing here compares against the previous record, so any call replaces it, and nothing is
	/// re-rendered. highestRank changes only when serialization produced text, which keeps it
	/// matching the saved record.
	/// </summary>
	public void SaveInfo(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
	{
		HighScoreInfo hs = new HighScoreInfo();
		hs.rank = rank;
		hs.headId = headId;
		hs.armor = armor;
		hs.guns = guns;

		string serialized = JsonUtility.ToJson(hs);
		if (!string.IsNullOrEmpty(serialized))
		{
			PlayerPrefs.SetString("highScoreInfo", serialized);
			highestRank = hs.rank;
		}
	}

	private void makeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
	{
		MakeSnapshot(headId, armor, guns, rank);
	}

	public void MakeSnapshot(string headId, Clothing.ClothingComboDescriptor[] armor, Weapon.WeaponDescriptor[] guns, int rank)
	{
		// Clears the previous snapshot body before the new one is built.
		foreach (Transform child in bodyParent)
		{
			if (child != bodyParent)
			{
				Destroy(child.gameObject);
			}
		}

		lastRank = rank;
		Head head = Head.Create(headId);
		Body body = head.CreateBody();

		body.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
		// Maps rank to a pose from 0 to 5, where rank 10 or above gives 0 and rank 1 or below
		// gives 5. For rank 4, InverseLerp gives 6/9 ≈ 0.67, Lerp gives 3.33, and rounding gives
		// 3; ranks 2 and 3 round to 4.
		int pose = Mathf.RoundToInt(Mathf.Lerp(0, 5, Mathf.Clamp01(Mathf.InverseLerp(10, 1, rank))));
		body.GetComponentInChildren<Animator>().SetInteger("Pose", pose);

		body.transform.SetParent(bodyParent);
		body.transform.localScale = Vector3.one;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.identity;
		body.RigHead(head);

		body.RigAimUpPivot();

		if (armor != null)
		{
			foreach (var aGroup in armor)
			{
				if (aGroup != null && aGroup.clothingParts != null)
				{
					// Only the first part created in each armor group is rigged with true; later
					// parts of the same group get false.
					bool first = true;
					//Do all parts
					foreach (var aPart in aGroup.clothingParts)
					{
						Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(aPart.id).GetComponent<Clothing>();
						if (clothing != null)
						{
							clothing.type = aGroup.type;
							body.RigClothing(clothing, first, true);
							first = false;
						}
					}
				}
			}
		}

		if (guns != null)
		{
			//weapon selection
			//sort them properly
			var gList = new List<Weapon.WeaponDescriptor>(guns);
			// Puts non-null descriptors first, then higher rarity, then higher type, so gList[0]
			// is the only weapon rigged. For example, with rarities 1, 3, 3 and types 0 and 2 on
			// the rarity-3 pair, rarity 3 with type 2 comes first.
			gList.Sort((Weapon.WeaponDescriptor g1, Weapon.WeaponDescriptor g2) =>
			{
				if (g1 != null && g2 == null) return -1;
				if (g1 == null && g2 != null) return 1;
				if (g1 == null && g2 == null) return 0;
				if (g1.rarity > g2.rarity) return -1;
				if (g1.rarity < g2.rarity) return 1;
				if (g1.type > g2.type) return -1;
				if (g1.type < g2.type) return 1;
				return 0;
			});

			if (gList.Count > 0 && gList[0] != null)
			{
				Weapon weapon = Weapon.CreateFromDescriptor(gList[0]);
				if (weapon != null)
				{
					body.RigWeapon(weapon);
				}
			}
		}

		// Poses 4 and 5 come from rank 3 or lower.
		if (pose >= 4)
		{
			body.GetComponentInChildren<Head>().skipNormalStart = true;
		}

		body.ShowShootingHead();

		StartCoroutine(WaitThenTakeSnapshot(body));
	}

	IEnumerator WaitThenTakeSnapshot(Body body)
	{
		// The body is moved to the "HighScoreSnapshot" layer only after its first frame ends. The
		// 0.15 s wait lets the animator, triggered above, advance before the single manual render.
		yield return new WaitForEndOfFrame();
		Util.SetLayerRecursively(body.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));
		yield return new WaitForSeconds(0.15f);
		TakeSnapshot();
	}

	void TakeSnapshot()
	{
		camera.Render();
	}

	/// <summary>
	/// Does nothing until snapshotRenderTexture is assigned.
	/// </summary>
	public void ProcessSnapshot()
	{
		if (snapshotRenderTexture == null)
		{
			return;
		}

		// A Texture2D is a native Unity object that garbage collection does not reclaim, so the
		// previous snapshot is destroyed before it is replaced.
		if (snapshotTexture != null)
		{
			Destroy(snapshotTexture);
		}

		snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);
		// ReadPixels copies from whichever RenderTexture is active, so this texture is made active
		// only for the read. Apply uploads the read pixels so the materials can draw them.
		RenderTexture.active = snapshotRenderTexture;
		snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
		snapshotTexture.Apply();
		RenderTexture.active = null;

		foreach (MeshRenderer mr in snapshotRenderers)
		{
			mr.gameObject.SetActive(true);
			mr.material.mainTexture = snapshotTexture;
		}

		mmo.ShowPictureButton();
	}

	public void Share(ClothingPanelEntry e = null)
	{
		// Before ProcessSnapshot has run there is no image to attach.
		if (snapshotTexture == null)
		{
			return;
		}

		string appUrl = "https://play.google.com/store/apps/details?id=com.example.game";

		ShareSheet _shareSheet = new ShareSheet();

		// On the match-over menu the message includes lastRank as an ordinal; elsewhere a generic
		// line is used. Both versions end with the store link.
		if (MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
		{
			_shareSheet.Text = Localizer.String("gr_189", false, Util.OrdinalSuffix(lastRank)) + appUrl;
		}
		else
		{
			_shareSheet.Text = Localizer.String("gr_65") + " " + appUrl;
		}

		_shareSheet.AttachImage(snapshotTexture);

		// Display the share UI
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();

		NPBinding.Sharing.ShowView(_shareSheet, FinishedSharing);

		// Each call replaces prizeEntry, and a call without an entry stores null, so a later
		// success unlocks only the most recent entry.
		prizeEntry = e;
	}

	void FinishedSharing(eShareResult _result)
	{
		Debug.Log("Finished sharing\n");
		Debug.Log("Share Result = " + _result);

		// Only a completed share with a pending entry unlocks it and opens the confirmation.
		if (_result == eShareResult.SHARED && prizeEntry != null)
		{
			prizeEntry.Unlock();
			ConfirmationWindow.Instance().Open(Localizer.String("gr_1"));
		}
	}

	/// <summary>
	/// JsonUtility reads and writes only the public fields of serializable types like this one.
	/// </summary>
	[System.Serializable]
	public class HighScoreInfo
	{
		public int rank;
		public string headId;
		public Clothing.ClothingComboDescriptor[] armor;
		public Weapon.WeaponDescriptor[] guns;
	}
}
