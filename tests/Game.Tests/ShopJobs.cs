using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopJobs : IDisposable
{
	static readonly string[] Ready = { "wait 1", "answer Accept", "click CloseTutorialButton", "wait 5" };

	// Timers read a fixed clock, so no test depends on the day it runs.
	public ShopJobs()
	{
		UnbiasedTime.StandInNow = new DateTime(2030, 1, 1, 12, 0, 0);
	}

	public void Dispose()
	{
		UnbiasedTime.StandInNow = null;
		UnityPurchasing.TestPays = false;
		Time.timeScale = 1;
		AudioListener.volume = 1;
	}

	/// <summary>A launch (a relaunch when given a run): like a new process, it starts without an earlier run's store connection.</summary>
	static Run Launch(Run run = null)
	{
		typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		if (run == null)
			return new Run().Start();
		Host.Boot(run.Data, null, null);
		return run;
	}

	static string Menu(Run run, params string[] more)
	{
		return run.Type(Ready.Concat(more).ToArray());
	}

	[Fact]
	public void Store_shows_prices_and_purchases_are_declined_unless_a_test_pays()
	{
		using (Run run = Launch())
		{
			Assert.Contains("CoinGroup/Coins1Price \"0.00 USD (stand-in)\"", Menu(run, "click StoreButton", "show"));
			Purchaser.Instance().BuyProductID(Purchaser.kProductID_cowgirl);
			string declined = run.Type("click BuyGemsPackButton", "click BuyNoAdsButton", "wait 0.1");
			Assert.Contains("purchase: torrinex_dinosroyale_gemspack declined", declined);
			Assert.Contains("Product: 'torrinex_dinosroyale_cowgirl', PurchaseFailureReason: PaymentDeclined", declined);
			Assert.Contains("OnPurchaseFailed: FAIL. Product: 'torrinex_dinosroyale_noads', PurchaseFailureReason: PaymentDeclined", declined);
			Assert.Equal(0, GameController.numGems);
			Assert.Equal(0, AdController.noAds);
			Assert.Equal(0, PlayerPrefs.GetInt("cowgirl"));

			UnityPurchasing.TestPays = true;
			Assert.Contains("ConfirmationWindow/Window/Text \"You got 300 gems!\"", run.Type("click StoreButton", "click BuyGemsPackButton", "wait 0.1", "show"));
			Assert.Equal(300, PlayerPrefs.GetInt("numGems"));
			run.Type("click StoreButton", "click BuyNoAdsButton", "wait 0.1");
			Purchaser.Instance().BuyProductID(Purchaser.kProductID_cowgirl);
			run.Type("wait 0.1");
			Assert.Equal(1, PlayerPrefs.GetInt("noAds"));
			Assert.Equal(1, PlayerPrefs.GetInt("cowgirl"));
		}
	}

	[Fact]
	public void Offers_show_with_their_timers_and_the_one_time_offer_hides_when_its_time_runs_out()
	{
		using (Run run = Launch())
		{
			Menu(run);
			GameController.matchesRun = 3;
			GameController.Save();
			Launch(run);
			run.Type("wait 1");
			ServerSideSettings.settings.shouldShowXmasOffer = true;
			string shown = run.Type("show");
			Assert.Contains("OneTimeFrame/offer1/Timer \"48:00:00\"", shown);
			Assert.DoesNotContain("OfferNoThanksButton", shown);
			shown = run.Type("click CloseStoreButton", "wait 5", "click FriendsButton", "click BackButton", "click StoreButton", "show");
			Assert.Contains("STARTMenu/Snow \"Happy holidays!\"", shown);
			Assert.Contains("ChristmasOfferButton", shown);
			Assert.DoesNotContain("purchase:", run.Type("click BuyNoAdsButton"));
			Assert.Contains("offer1/Timer", run.Type("show"));

			UnbiasedTime.StandInNow += TimeSpan.FromMinutes(2880);
			Assert.DoesNotContain("offer1", run.Type("wait 0.1", "show"));
			Assert.Contains("purchase: torrinex_dinosroyale_noads declined", run.Type("click CloseStoreButton", "click StoreButton", "click BuyNoAdsButton"));
			Assert.Contains("santaOffer/BuyChristmasPackButton", run.Type("click ChristmasOfferButton", "show"));
		}
	}

	[Fact]
	public void One_time_offers_come_past_2_then_50_matches_and_no_ads_raises_their_coins()
	{
		using (Run run = Launch())
		{
			Menu(run);
			Purchaser store = Purchaser.Instance();
			GameController.matchesRun = 2;
			store.ShowOneTime();
			Assert.DoesNotContain("OneTimeFrame", run.Type("show"));
			GameController.matchesRun = 3;
			store.ShowOneTime();
			Assert.Contains("offer1/Coins \"300\"", run.Type("show"));
			run.Type("click CloseStoreButton");
			GameController.matchesRun = 50;
			store.ShowOneTime();
			Assert.DoesNotContain("OneTimeFrame", run.Type("show"));
			AdController.noAds = 1;
			GameController.matchesRun = 51;
			store.ShowOneTime();
			string shown = run.Type("show");
			Assert.Contains("offer2/Coins \"700\"", shown);
			Assert.DoesNotContain("offer1", shown);
			Assert.Equal(2, PlayerPrefs.GetInt("iapOffer"));
		}
	}

	[Fact]
	public void An_upgrade_spends_gems_fills_a_star_and_is_saved_and_without_gems_is_refused()
	{
		using (Run run = Launch())
		{
			Menu(run);
			GameController.numGems = 30;
			string shown = run.Type("click GemsButton", "click OpenSpeedButton", "click UpgradeSpeedButton", "show");
			Assert.Equal(10, GameController.numGems);
			Assert.Equal(1, PlayerPrefs.GetInt("speedLevel"));
			Assert.Contains("SpeedPanel/Cost \"40\"", shown);
			Assert.Contains("Currency/Gems \"10\"", shown);
			Assert.Contains("UpgradeBar/Gems \"15\"", run.Type("click FreeGemsButton", "wait 0.1", "show"));
			Transform bar = GameObject.Find("UpgradeBar").transform;
			Assert.True(bar.Find("SpeedRow/Star1").GetComponent<Image>().enabled);
			Assert.False(bar.Find("SpeedRow/Star2").GetComponent<Image>().enabled);
			run.Type("click UpgradeSpeedButton");
			Assert.Equal(15, GameController.numGems);
			Assert.Equal(1, GameController.speedLevel);
		}
	}

	[Fact]
	public void A_costume_box_spends_100_coins_for_a_prize_is_refused_without_and_respins_for_an_ad()
	{
		using (Run run = Launch())
		{
			Menu(run);
			GameController.numCoins = 150;
			run.Type("click PlayButton", "click OpenBoxButton", "wait 1.2");
			// The ratchet loops while the box spins, past the end of its one-second clip.
			Assert.Contains(GameObject.Find("Sounds").GetComponents<AudioSource>(), s => s.isPlaying && s.clip != null && s.clip.name == "PerkSelect_Ratchet");
			run.Type("wait 1.8");
			Assert.Equal(50, PlayerPrefs.GetInt("numCoins"));
			LootBox box = UnityEngine.Object.FindObjectOfType<LootBox>();
			Assert.Equal(1, PlayerPrefs.GetInt(box.lastPrize));
			Assert.Contains("LootBoxMenu/Prize \"" + box.lastPrize + "\"", run.Type("show"));
			box.lastPrize = null;
			Assert.Contains("ad: rewardedVideo", run.Type("click RespinButton", "wait 0.1"));
			Assert.NotNull(box.lastPrize);
			run.Type("click CloseLootBoxButton", "click OpenBoxButton", "wait 3");
			Assert.Equal(50, GameController.numCoins);
			Assert.DoesNotContain("LootBoxMenu", run.Type("show"));
		}
	}

	[Fact]
	public void The_reward_box_opens_for_an_ad_when_its_timer_allows_and_sets_the_next_time()
	{
		using (Run run = Launch())
		{
			Assert.DoesNotContain("PrizeBoxButton", Menu(run, "show"));
			GameController.matchesRun = 1;
			GameController.menuTutorialStatus = 2;
			Assert.Contains("RewardBox/PrizeBoxButton", run.Type("wait 0.1", "show"));
			Assert.Contains("ad: rewardedVideo", run.Type("click PrizeBoxButton", "wait 3"));
			Assert.InRange(GameController.numCoins, 20, 32);
			Assert.Equal(420f, TorrinexTimer.Instance().GetTimeLeft());
			string shown = run.Type("show");
			Assert.Contains("RewardBox/PrizeTimeButton", shown);
			Assert.DoesNotContain("PrizeBoxButton", shown);
			UnbiasedTime.StandInNow += TimeSpan.FromMinutes(7);
			Assert.Contains("RewardBox/PrizeBoxButton", run.Type("wait 0.1", "show"));
		}
	}

	[Fact]
	public void A_rewarded_ad_mutes_the_audio_reaches_its_reward_and_restores_the_sound_setting()
	{
		using (Run run = Launch())
		{
			Menu(run);
			AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.MORE_BATTLE_COINS);
			Assert.Equal(0f, AudioListener.volume);
			string shown = run.Type("wait 0.1", "show");
			Assert.Equal(1f, AudioListener.volume);
			Assert.Contains("STARTMenu/EarnableCoins \"125\"", shown);
			Assert.DoesNotContain("NewEventWindow", shown);
		}
	}

	[Fact]
	public void Each_reward_id_reaches_its_handler()
	{
		using (Run run = Launch())
		{
			Assert.Contains("WatchAgainMenu/WatchAgainButton", Menu(run, "click GemsButton", "click FreeGemsButton", "wait 0.1", "show"));
			Assert.Equal(5, GameController.numGems);
			AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
			run.Type("wait 0.1", "click CloseStoreButton", "click PlayButton");
			Assert.Equal(0, GameController.numCoins);
			AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
			Assert.DoesNotContain("PerkPrompt", run.Type("wait 0.1", "click BonusGunButton", "wait 0.1", "show"));
			Assert.Equal(20, GameController.numCoins);
			run.Type("click BackButton", "click BotsButton", "wait 8", "touch 640 360", "release", "wait 12");
			Assert.Equal("rifleRARE", NetworkedPlayer.myPlayer.GunDescriptors()[3].baseId);
			Assert.Equal("rifleRARE", NetworkedPlayer.myPlayer.GetComponentInChildren<Weapon>().descriptor.baseId);
			Assert.False(PlayerPrefs.HasKey("StartBonusDescriptor"));
		}
	}

	[Fact]
	public void Interstitials_show_only_past_their_cool_down_and_never_with_no_ads()
	{
		using (Run run = Launch())
		{
			string[] toStart = { "click FriendsButton", "click BackButton", "wait 0.1" };
			Assert.DoesNotContain("ad: video", Menu(run, toStart));
			Time.timeScale = 50;
			run.Type("wait 12");
			Assert.Contains("ad: video", run.Type(toStart));
			Assert.DoesNotContain("ad: video", run.Type(toStart));
			AdController.noAds = 1;
			run.Type("wait 7");
			Assert.DoesNotContain("ad: video", run.Type(toStart));
		}
	}

	[Fact]
	public void A_follow_link_opens_and_on_returning_its_prize_unlocks()
	{
		using (Run run = Launch())
		{
			string shown = Menu(run, "click SocialPrizesButton", "click FollowFacebookButton", "wait 0.1", "show");
			Assert.Contains("OpenURL https://www.facebook.com/dinosroyale", shown);
			Assert.Contains("ConfirmationWindow/Window/Text \"Prize Unlocked!\"", shown);
			Assert.DoesNotContain("HatFacebook/Locked", shown);
			Assert.Equal(1, PlayerPrefs.GetInt("hat_facebook"));
		}
	}

	[Fact]
	public void Rate_us_asks_on_its_launches_until_rated_and_the_store_page_opens()
	{
		using (Run run = Launch())
		{
			Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.garsarel.dinosbattleroyale", Menu(run, "click StorePageButton"));
			foreach (int before in new[] { 3, 8, 13 })
			{
				PlayerPrefs.SetInt("gameLaunchesRateUs", before);
				PlayerPrefs.Save();
				Launch(run);
				string shown = run.Type("wait 0.1", "show");
				Assert.Equal(before != 13, shown.Contains("RateUsPrompt/RateYesButton"));
				if (before == 3)
					Assert.DoesNotContain("RateUsPrompt", run.Type("click RateNoButton", "show"));
				if (before == 8)
					Assert.Contains("OpenURL https://store.example/apps/dinosbattleroyale", run.Type("click RateYesButton"));
			}
			Assert.Equal(1, PlayerPrefs.GetInt("DidRateUs"));
		}
	}

	[Fact]
	public void The_promo_downloads_its_icon_and_link_from_the_second_session_and_opens_the_link()
	{
		using (Run run = Launch())
		{
			Assert.DoesNotContain("PromoLinkButton", Menu(run, "show"));
			Launch(run);
			string shown = run.Type("wait 1", "show");
			Assert.Contains("web: GET /crossPromo/icon_GAMENAME.png", shown);
			Assert.Contains("Promo/PromoWidget/PromoLinkButton", shown);
			Assert.Contains("OpenURL https://games.example/promo", run.Type("click PromoLinkButton"));
			Assert.Equal(1, PlayerPrefs.GetInt("promoPressed"));
			Assert.Contains("OpenURL http://more-games.example/", run.Type("wait 5", "click MoreGamesButton"));
		}
	}

	[Fact]
	public void Settings_toggles_persist_pages_go_forward_and_back_and_links_and_restore_answer()
	{
		using (Run run = Launch())
		{
			Menu(run, "click SettingsButton", "click SoundToggle", "click AimAssistToggle", "click InvitesToggle");
			Assert.Equal(0f, AudioListener.volume);
			Assert.Contains("Info/Page1/Text", run.Type("click InfoButton", "show"));
			Assert.Contains("Info/Page2/Text", run.Type("click InfoNextButton", "show"));
			Assert.Contains("Info/Page1/Text", run.Type("click InfoPrevButton", "show"));
			string shown = run.Type("click SettingsBackButton", "click PrivacyButton", "click TermsButton", "click RestorePurchasesButton", "wait 0.1", "show");
			Assert.Contains("MainFrame/SettingsNoAdsButton", shown);
			Assert.Contains("OpenURL https://www.games.example/privacy", shown);
			Assert.Contains("OpenURL https://www.games.example/termsofservice", shown);
			Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = Android", shown);

			Launch(run);
			run.Type("wait 0.1");
			Assert.True(GameObject.Find("Popups/Settings").transform.Find("SettingsPanel/MainFrame/SoundToggle").GetComponent<Animation>().IsPlaying("toggleSlideOff"));
			shown = run.Type("wait 5", "click SettingsButton", "show");
			Assert.Contains("SoundToggle \"SOUND OFF\"", shown);
			Assert.Contains("AimAssistToggle \"AIM_ASSIST OFF\"", shown);
			Assert.Contains("InvitesToggle \"INVITES OFF\"", shown);
			run.Type("click SoundToggle");
			Assert.Equal(1f, AudioListener.volume);
		}
	}
}
