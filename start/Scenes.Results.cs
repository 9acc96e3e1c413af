using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The results: the match-over menu (texts, buttons, trophies, the x3 coins ad offer), the high-score snapshot it shows,
// and the loot box screen.
public static partial class Scenes
{
	/// <summary>The loot box screen (made here; the shop's prize panel opens it too).</summary>
	public static LootBoxMenuController lootBoxMenu;

	/// <summary>The match-over menu's animator clips: OfferRewardedAd shows the x3 coins offer, DismissRewardedAd hides it,
	/// and the GetCoins clip's event sets the coins label (UpdateCoinsValueText).</summary>
	class ResultsClips : MonoBehaviour
	{
		[SerializeField] GameObject offer;

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			if (Fired(animator, "OfferRewardedAd"))
				offer.SetActive(true);
			if (Fired(animator, "DismissRewardedAd"))
				offer.SetActive(false);
			if (Fired(animator, "GetCoins"))
				SendMessage("UpdateCoinsValueText");
		}

		static bool Fired(Animator animator, string trigger)
		{
			bool on = animator.GetBool(trigger);
			animator.ResetTrigger(trigger);
			return on;
		}
	}

	static partial void BuildResults(Boot boot)
	{
		MenuMatchOverMP menu = Menu<MenuMatchOverMP>(boot, MenuType.MP_MATCH_OVER);
		Transform m = menu.transform;
		foreach (string f in "rankTitle rankValueText killsLabelText killCountValueText gearValueText scoreValueText coinsValueText trophyKills".Split(' '))
			menu.Set(f, Label(f, m, ""));
		GameObject buttons = Obj("Continue", m), offer = Obj("AdOffer", m);
		Btn("MenuButton", buttons.transform, "MENU", () => MenusManager.Instance().OpenMenu(MenuType.START));
		Btn("WatchAdButton", offer.transform, "x3 COINS", menu.WatchAdPressed);
		Btn("NoThanksButton", offer.transform, "NO THANKS", menu.NoThanksPressed);
		var trophies = new GameObject[5];
		var titles = new GameObject[5];
		for (int i = 0; i < trophies.Length; i++)
		{
			GameObject t = trophies[i] = Obj("Trophy" + i, m, false);
			titles[i] = Label("Title", t.transform, "Trophy " + (i + 1) + " unlocked!").gameObject;
			Btn("TrophyPrizeButton", t.transform, "+50", () => { menu.TrophyPrizeAccepted(); t.SetActive(false); });
		}
		GameObject picture = Obj("Picture", m, false);
		Button pictureButton = Btn("PictureButton", m, "PICTURE", () => HighScoreSnapshot.Instance().Share(sharePrize));
		pictureButton.onClick.AddListener(pictureButton.gameObject.AddComponent<ShareButton>().Share);
		menu.Set("playAgainButtons", new[] { Btn("PlayAgainButton", buttons.transform, "PLAY AGAIN", () => menu.PlayAgain("")) })
			.Set("continueButtons", buttons).Set("rewardedAdButton", offer).Set("tripleCoinsText", Label("TripleCoins", offer.transform, ""))
			.Set("pictureButton", pictureButton.gameObject.AddComponent<Animator>()).Set("dmAnimator", menu.gameObject.AddComponent<Animator>())
			.Set("confettii", Obj("Confetti", m).AddComponent<ParticleSystem>()).Set("trophies", trophies).Set("trophyTitles", titles)
			.Set("topBands", trophies).Set("midBands", trophies).Set("bottomBands", trophies);
		menu.gameObject.AddComponent<ResultsClips>().Set("offer", offer);

		MeshRenderer quad = picture.AddComponent<MeshRenderer>();
		quad.sharedMaterial = new Material((Shader)null);
		Snapshot<HighScoreSnapshot, SnapshotCamera>("HighScoreSnapshot", "highScoreSnapshot").Set("snapshotRenderers", new[] { quad }).Set("mmo", menu);

		GameObject lootMenu = Obj("LootBoxMenu", boot.popups.transform, false);
		LootBox box = Obj("LootBox", lootMenu.transform).AddComponent<LootBox>().Set("prizeHeadIds", new[] { "cyborg", "kitten" })
			.Set("prizeText", Label("Prize", lootMenu.transform, ""));
		lootBoxMenu = lootMenu.AddComponent<LootBoxMenuController>().Set("lootBox", box);
		Btn("CloseLootBoxButton", lootMenu.transform, "OK", lootBoxMenu.Close);
		menu.Set("lootBox", lootBoxMenu);
		boot.ads.Set("lootbox", box);

		// The results open after the match's scene is gone, so the menus and popups outlive scene loads.
		Object.DontDestroyOnLoad(boot.canvas.gameObject);
		Object.DontDestroyOnLoad(boot.popups);
		persistent.Add(boot.canvas.gameObject);

		// Populate comes before the menu opens, so the menu wakes with the scene (active) and is closed once it has loaded.
		menu.gameObject.SetActive(true);
		UnityAction<Scene, LoadSceneMode> close = null;
		close = (s, mode) => { SceneManager.sceneLoaded -= close; menu.gameObject.SetActive(false); };
		SceneManager.sceneLoaded += close;
	}
}
