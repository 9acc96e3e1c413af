/*
 * Builds the shop side of the menus at runtime under the boot's popups and its start and character
 * menus. Each object is made with Obj, Img, Label or Btn, and its reference is handed to the
 * owning component through Set by field name, so those strings must match the fields. BuildShop
 * makes the store canvas, offers, rewarded-ad hooks, prize box, costume panels and perk prompt,
 * gets the store's upgrade bar and settings from BuildUpgrades and BuildSettings, then calls
 * BuildSocial last. It needs boot.menus to hold START and CHARACTER menus, and purchaser and
 * lootBoxMenu to be set beforehand.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Reward = AdController.RewardID;

// The shop's part: the store canvas and its offers, upgrades, prize boxes, rewarded ads, social prizes, rate-us, promo and settings.
public static partial class Scenes
{
	static GameObject Img(string name, Transform parent, bool active = true)
	{
		GameObject g = Obj(name, parent, active);
		g.AddComponent<Image>();
		return g;
	}

	static Transform MenuOf(Boot boot, MenuType type)
	{
		// If no menu has this type, Find returns null and reading .transform throws.
		return boot.menus.Find(m => m.menuType == type).transform;
	}

	/// <summary>A holiday object and its regular twin, switched by the server's Christmas setting.</summary>
	static GameObject Xmas(Transform parent, GameObject xmas)
	{
		// Adds two siblings under the parent, a ChristmasObject and an empty "Regular" object. The
		// holiday object passed in stays where its caller made it and is returned unchanged for
		// chaining.
		Obj("Christmas", parent).AddComponent<ChristmasObject>().Set("xmasObj", xmas).Set("regularObj", Obj("Regular", parent));
		return xmas;
	}

	static partial void BuildShop(Boot boot)
	{
		AdController ads = boot.ads;
		Transform popups = boot.popups.transform, start = MenuOf(boot, MenuType.START), chars = MenuOf(boot, MenuType.CHARACTER);
		Purchaser store = purchaser;

		// The store canvas: the regular frame (coins and gems tabs) and the one-time frame (special and Christmas offers).
		GameObject canvas = Obj("StoreCanvas", popups, false);
		Transform c = canvas.transform;
		Btn("CloseStoreButton", c, "CLOSE", store.Dismiss);
		Btn("CoinsTabButton", c, "COINS", store.ShowCoins);
		Btn("GemsTabButton", c, "GEMS", store.ShowGems);
		// The regular frame starts visible and the one-time frame hidden. Both coin and gem groups
		// also start hidden until a tab is chosen.
		GameObject regular = Obj("RegularFrame", c), oneTime = Obj("OneTimeFrame", c, false);
		GameObject coinGroup = Obj("CoinGroup", regular.transform, false), gemGroup = Obj("GemGroup", regular.transform, false);
		Transform cg = coinGroup.transform, gg = gemGroup.transform, r = regular.transform, o = oneTime.transform;
		store.Set("canvas", canvas).Set("regularFrame", regular).Set("oneTimeFrame", oneTime).Set("coinGroup", coinGroup).Set("gemGroup", gemGroup)
			.Set("coinTab", Img("CoinTab", c)).Set("gemTab", Img("GemTab", c, false)).Set("confirmFrame", Obj("ConfirmFrame", c));
		// Builds the field names coins1Text through pack3Text; the coin and gem labels sit in
		// their groups, the pack labels on the regular frame.
		for (int i = 1; i <= 3; i++)
		{
			store.Set("coins" + i + "Text", Label("Coins" + i + "Price", cg, "")).Set("gems" + i + "Text", Label("Gems" + i + "Price", gg, ""))
				.Set("pack" + i + "Text", Label("Pack" + i + "Price", r, ""));
		}
		Btn("BuyGemsPackButton", cg, "300 GEMS", store.BuyGemsPack);
		Btn("BuyNoAdsButton", cg, "NO ADS", store.BuyNoAds);
		store.Set("freeGemsButton", Btn("FreeGemsButton", gg, "FREE GEMS", () => ads.ShowRewardedVideoAd(Reward.FREE_GEMS)).gameObject);
		store.Set("christmasOfferButton", Xmas(r, Btn("ChristmasOfferButton", r, "CHRISTMAS OFFER", store.ShowChristmasOffer).gameObject));

		// Offers 1 and 2 are the one-time offers (each with its countdown); 3 is never picked; the santa offer is Christmas's.
		string[] offers = { "offer1", "offer2", "offer3", "santaOffer" }, offerCharacters = { "character1", "character2", "character3", "santaCharacter" };
		// The first three offers each get a countdown label and a buy button that purchases the
		// no-ads product id. The santa offer instead buys the gems pack.
		for (int i = 0; i < offers.Length; i++)
		{
			Transform offer = Obj(offers[i], o, false).transform;
			store.Set(offers[i], offer.gameObject).Set(offerCharacters[i], Img(offerCharacters[i], o, false));
			if (i < 3)
			{
				Label("Timer", offer, "").gameObject.AddComponent<SpecialOfferTimer>();
				Btn("BuyOffer" + (i + 1) + "Button", offer, "BUY", () => store.BuyProductID(Purchaser.kProductIDNoAds));
			}
			else
				Btn("BuyChristmasPackButton", offer, "BUY", store.BuyGemsPack);
		}
		// The coins text inside each offer is the one that ShowSpecialOffer fills for it.
		store.Set("specialOffer2Coins", Label("Coins", o.Find("offer1"), "")).Set("specialOffer1Coins", Label("Coins", o.Find("offer2"), ""))
			.Set("christmasPackText", Label("Price", o.Find("santaOffer"), "")).Set("offerDismiss", Btn("OfferNoThanksButton", o, "NO THANKS", store.Dismiss).gameObject);

		// Created hidden. Its close button only deactivates it, while the watch button asks for
		// another free-gems video.
		WatchAgainMenu watchAgain = Obj("WatchAgainMenu", c, false).AddComponent<WatchAgainMenu>();
		Label("Text", watchAgain.transform, "+5 gems! Watch another video?");
		Btn("WatchAgainButton", watchAgain.transform, "WATCH", () => ads.ShowRewardedVideoAd(Reward.FREE_GEMS));
		Btn("CloseWatchAgainButton", watchAgain.transform, "CLOSE", () => watchAgain.gameObject.SetActive(false));
		// The upgrade bar goes inside the gem group, and the settings panel under the popups.
		store.Set("upgradeBar", BuildUpgrades(gg)).Set("settingsMenu", BuildSettings(popups, start, store));
		Btn("StoreButton", start, "STORE", store.ShowCoins);
		Btn("GemsButton", start, "GEMS", store.ShowGems);
		// The holiday greeting and its regular twin both sit on the start menu.
		Xmas(start, Label("Snow", start, "Happy holidays!").gameObject);

		// The timed free reward box and the battle-coins window on the start menu.
		RewardBox box = Obj("RewardBox", start).AddComponent<RewardBox>();
		Transform b = box.transform;
		// Each of the four animators gets its own child named after its field.
		foreach (string a in new[] { "anim", "timeAnim", "availableAnim", "coinAmount" })
			box.Set(a, Obj(a, b).AddComponent<Animator>());
		Image fill = Img("Fill", b).GetComponent<Image>();
		box.Set("availableText", Label("Available", b, "FREE PRIZE").gameObject).Set("fillTimer", fill)
			.Set("prizeButton", Btn("PrizeBoxButton", b, "OPEN", box.WatchVidForReward)).Set("timeButton", Btn("PrizeTimeButton", b, "NEXT PRIZE", box.CheckTime))
			.Set("timerText", Label("Timer", b, "")).Set("coinPrizeText", Label("CoinPrize", b, ""));
		GameObject events = Obj("NewEventWindow", start);
		Label("Text", events.transform, "More battle coins: watch a video for +25");
		Btn("MoreBattleCoinsButton", events.transform, "WATCH", () => ads.ShowRewardedVideoAd(Reward.MORE_BATTLE_COINS));
		// The ad controller keeps these three objects so rewarded-video results can reach them.
		ads.Set("watchAgainMenu", watchAgain).Set("rewardBox", box).Set("newEventWindow", events);

		// The costume boxes and the bonus-gun perk on the character menu.
		PrizePanel prize = Obj("PrizePanel", chars).AddComponent<PrizePanel>();
		Transform p = prize.transform;
		// The spinning blocker starts hidden, points back to the panel, and is the panel's only
		// ray blocker.
		GameObject blocker = Obj("Spinning", p, false);
		blocker.AddComponent<PrizeSpin>().Set("panel", prize);
		GameObject alert = Obj("Alert", p);
		prize.Set("lootBox", lootBoxMenu).Set("anim", p.gameObject.AddComponent<Animation>()).Set("rayBlockers", new[] { blocker })
			.Set("fill", Img("Fill", p).GetComponent<Image>()).Set("coinNum", Label("CoinNum", p, "")).Set("alert", alert)
			.Set("alertNum", Label("BoxesAvailable", alert.transform, "")).Set("readyColor", Color.yellow)
			.Set("button", Btn("OpenBoxButton", p, "COSTUME BOX (100 COINS)", prize.OpenPrizeCrate).gameObject.AddComponent<Image>());
		// The respin button goes on the loot box menu, which is built before this method runs.
		Btn("RespinButton", lootBoxMenu.transform, "SPIN AGAIN (VIDEO)", () => ads.ShowRewardedVideoAd(Reward.RE_SPIN));
		PremiumPrizePanel premium = Obj("PremiumPrizePanel", chars).AddComponent<PremiumPrizePanel>();
		// Both premium buttons get no click action; each pairs with a "Coming soon" label.
		foreach (string k in new[] { "blue", "purple" })
			premium.Set(k + "Button", Btn(k == "blue" ? "BlueBoxButton" : "PurpleBoxButton", premium.transform, k.ToUpper() + " BOX", null))
				.Set(k + "Disabled", Label(k + "Disabled", premium.transform, "Coming soon").gameObject);
		PerkPrompt perk = Obj("PerkPrompt", chars).AddComponent<PerkPrompt>();
		// The bonus rifle is a reward descriptor with capacity 45 and damage and fire-rate stats
		// of 0.9.
		perk.Set("bonusGun", new Weapon.WeaponDescriptor { baseId = "rifleRARE", type = Weapon.Type.HEAVY, rarity = Rarity.RARE, projectileType = E_EFFECTTYPE.BULLET_LONG, isReward = true, capacity = 45, damageStat = 0.9f, rateOfFireStat = 0.9f });
		Label("Text", perk.transform, "Watch a video to start your next match with a rare rifle");
		Btn("BonusGunButton", perk.transform, "WATCH", () => ads.ShowRewardedVideoAd(Reward.POWER_UP));

		BuildSocial(popups, start);
	}

	/// <summary>The four upgrades (speed, armour, ammo, coin multiplier): stars on the bar, a panel each with cost and upgrade button.</summary>
	static UpgradeBar BuildUpgrades(Transform parent)
	{
		UpgradeBar bar = Obj("UpgradeBar", parent).AddComponent<UpgradeBar>();
		// One price per star: 20 doubling each time up to 320.
		bar.price = new[] { 20, 40, 80, 160, 320 };
		string[] kinds = { "speed", "armor", "ammo", "coins" };
		UnityAction[] open = { bar.OpenSpeedPanel, bar.OpenArmorPanel, bar.OpenAmmoPanel, bar.OpenCoinsPanel };
		UnityAction[] buy = { bar.UpgradeSpeedPressed, bar.UpgradeArmorPressed, bar.UpgradeAmmoPressed, bar.UpgradeCoinPressed };
		for (int i = 0; i < kinds.Length; i++)
		{
			// K is the capitalised kind, e.g. "speed" gives "Speed", naming SpeedRow and
			// SpeedPanel.
			string k = kinds[i], K = char.ToUpper(k[0]) + k.Substring(1);
			Transform row = Obj(K + "Row", bar.transform).transform;
			GameObject panel = Obj(K + "Panel", bar.transform, false);
			Transform pt = panel.transform;
			Btn("Open" + K + "Button", row, K.ToUpper(), open[i]);
			// Stars1 sit on the always-visible row and Stars2 inside the panel. The coins kind
			// uses the field coinMultEnabled instead of coinsEnabled.
			bar.Set(k + "Stars1", Stars(row)).Set(k + "Stars2", Stars(pt)).Set(k + "Panel", panel).Set(k + "Cost", Label("Cost", pt, ""))
				.Set(k + "Button", Btn("Upgrade" + K + "Button", pt, "UPGRADE", buy[i]).gameObject).Set(i == 3 ? "coinMultEnabled" : k + "Enabled", Label("Affordable", pt, "!").gameObject);
			// panel is declared inside the loop body, so each close button hides its own panel.
			Btn("Close" + K + "Button", pt, "CLOSE", () => panel.SetActive(false));
		}
		bar.Set("gemsText", Label("Gems", bar.transform, ""));
		return bar;
	}

	static Image[] Stars(Transform parent)
	{
		Image[] s = new Image[5];
		for (int i = 0; i < s.Length; i++)
			s[i] = Img("Star" + (i + 1), parent).GetComponent<Image>();
		return s;
	}

	/// <summary>The settings panel: sound, aim-assist and invite toggles, info and help pages, legal links, restore and no-ads.</summary>
	static SettingsMenu BuildSettings(Transform popups, Transform start, Purchaser store)
	{
		SettingsMenu settings = Obj("Settings", popups).AddComponent<SettingsMenu>();
		GameObject bg = Obj("SettingsPanel", settings.transform, false), main = Obj("MainFrame", bg.transform), info = Obj("Info", bg.transform, false), help = Obj("Help", bg.transform, false);
		Transform m = main.transform;
		settings.Set("settingsBG", bg).Set("mainFrame", main).Set("info", info).Set("help", help);
		// The loop index is cast to SettingsToggle.Setting, so the names must follow that enum's
		// order 0, 1, 2.
		string[] anims = { "soundToggleAnim", "aimAssistToggleAnim", "inviteToggleAnim" }, names = { "SoundToggle", "AimAssistToggle", "InvitesToggle" };
		for (int i = 0; i < names.Length; i++)
		{
			SettingsToggle t = Btn(names[i], m, "", null).gameObject.AddComponent<SettingsToggle>();
			// The button is made with no action, and its click is bound here to the toggle on the
			// same object.
			t.GetComponent<Button>().onClick.AddListener(t.Toggle);
			t.Set("setting", (SettingsToggle.Setting)i).Set("anim", t.gameObject.AddComponent<Animation>());
			settings.Set(anims[i], t.GetComponent<Animation>());
		}
		// Hides one page, shows the next, and tells the settings menu whether the move was forward
		// or back.
		UnityAction<GameObject, GameObject, bool> go = (from, to, forward) => { from.SetActive(false); to.SetActive(true); if (forward) settings.MenuForward(); else settings.MenuBack(); };
		Btn("InfoButton", m, "INFO", () => go(main, info, true));
		Btn("HelpButton", m, "HELP", () => go(main, help, true));
		Label("Text", help.transform, "Drag on the left to move, on the right to shoot. Be the last one standing.");
		// Only the first info page starts visible; the next and previous buttons swap between the
		// two.
		GameObject page1 = Obj("Page1", info.transform), page2 = Obj("Page2", info.transform, false);
		Label("Text", page1.transform, "Loot weapons and armour, stay inside the zone.");
		Label("Text", page2.transform, "Upgrades and costumes are in the store.");
		Btn("InfoNextButton", page1.transform, "NEXT", () => go(page1, page2, true));
		Btn("InfoPrevButton", page2.transform, "PREVIOUS", () => go(page2, page1, false));
		Btn("PrivacyButton", m, "PRIVACY POLICY", settings.ShowPrivacyPolicy);
		Btn("TermsButton", m, "TERMS OF SERVICE", settings.ShowTOS);
		Btn("RestorePurchasesButton", m, "RESTORE PURCHASES", settings.RestorePurchases);
		settings.Set("noAdButton", Btn("SettingsNoAdsButton", m, "NO ADS", store.BuyNoAds).gameObject);
		Btn("SettingsBackButton", bg.transform, "BACK", settings.Dismiss);
		Btn("SettingsButton", start, "SETTINGS", settings.Toggle);
		return settings;
	}

	/// <summary>The follow prizes, the rate-us prompt, the store page, more games and the cross-promotion.</summary>
	static void BuildSocial(Transform popups, Transform start)
	{
		// The prize panel starts hidden and opens from the start menu's FREE PRIZES button.
		SocialPrize social = Obj("SocialPrizes", popups, false).AddComponent<SocialPrize>();
		Transform s = social.transform;
		social.Set("idFacebook", "dinosroyale").Set("urlTwitter", "https://social.example/twitter/dinosroyale").Set("urlYoutube", "https://social.example/video/dinosroyale")
			.Set("urlDiscord", "https://social.example/chat/dinosroyale").Set("urlReddit", "https://social.example/forum/dinosroyale").Set("urlInstagram", "https://social.example/photos/dinosroyale");
		string[] prizes = { "Facebook", "Twitter", "Youtube", "RateUs" };
		for (int i = 0; i < prizes.Length; i++)
		{
			ClothingPanelEntry e = Obj("Hat" + prizes[i], s).AddComponent<ClothingPanelEntry>();
			e.Set("clothingId", "hat_" + prizes[i].ToLower()).Set("lockObject", Label("Locked", e.transform, "LOCKED").gameObject);
			// The first three entries open their follow pages and the fourth the rate-us flow,
			// each receiving its own entry, which the lambda captures per loop pass.
			UnityAction<ClothingPanelEntry> open = i == 0 ? social.OpenFacebook : i == 1 ? social.OpenTwitter : i == 2 ? social.OpenYoutube : social.OpenRateUs;
			// The first three buttons are named Follow plus the service; the fourth is just
			// RateUsButton.
			Btn((i < 3 ? "Follow" : "") + prizes[i] + "Button", e.transform, prizes[i].ToUpper(), () => open(e));
		}
		Btn("DiscordButton", s, "DISCORD", social.OpenDiscord);
		Btn("RedditButton", s, "REDDIT", social.OpenReddit);
		Btn("InstagramButton", s, "INSTAGRAM", social.OpenInstagram);
		Btn("CloseSocialPrizesButton", s, "CLOSE", () => social.gameObject.SetActive(false));
		Btn("SocialPrizesButton", start, "FREE PRIZES", () => social.gameObject.SetActive(true));

		RateUsPrompt rate = Obj("RateUs", popups).AddComponent<RateUsPrompt>();
		GameObject prompt = Obj("RateUsPrompt", rate.transform, false);
		Label("Text", prompt.transform, "Enjoying the game? Rate us!");
		Btn("RateYesButton", prompt.transform, "YES", rate.PressedYes);
		Btn("RateNoButton", prompt.transform, "NO", rate.PressedNo);
		rate.Set("prompt", prompt).Set("appStoreLinkAnd", "https://store.example/apps/dinosbattleroyale");
		Button page = Btn("StorePageButton", start, "STORE PAGE", null), more = Btn("MoreGamesButton", start, "MORE GAMES", null);
		// Each button gets its handler component first, then a click listener pointing at that
		// component.
		page.onClick.AddListener(page.gameObject.AddComponent<StorePageButton>().OnClick);
		more.onClick.AddListener(more.gameObject.AddComponent<TalroDor.OpenMoreGames>().OnClicked);

		GameObject promoRoot = Obj("Promo");
		// The promo root has no parent and is added to persistent.
		persistent.Add(promoRoot);
		PromoButton promo = promoRoot.AddComponent<PromoButton>();
		promoRoot.AddComponent<Animation>();
		promo.objectToTexture = Obj("PromoIcon", promoRoot.transform);
		promo.objectToTexture.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		promo.widget = Obj("PromoWidget", promoRoot.transform, false);
		// Both promo buttons live inside the widget, which starts hidden.
		Btn("PromoLinkButton", promo.widget.transform, "NEW GAME!", promo.OnClick);
		Btn("PromoCloseButton", promo.widget.transform, "X", promo.OnKill);
	}
}
