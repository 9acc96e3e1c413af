/*
 * Drives the game end to end: each test boots through Started, types command scripts such as
 * click, wait, answer and show, and checks the text each Type call returns against PlayerPrefs and
 * the game's static state. The commands in one Type call run in order, and each later call
 * continues from the menus the earlier steps left open. Some tests set static fields such as
 * GameController.coinMultLevel or numGems directly to reach a case without playing for it.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CharacterJobs
{
	/// <summary>Boots with the terms accepted and the tutorial panels closed: the start menu is open.</summary>
	static Run Started()
	{
		Run run = new Run().Start();
		run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5");
		return run;
	}

	/// <summary>
	/// Reads the stats JSON stored under the playerStats key, so the assertions check what was
	/// saved, not only what is on screen.
	/// </summary>
	static GameController.PlayerStats SavedStats()
	{
		return JsonUtility.FromJson<GameController.PlayerStats>(PlayerPrefs.GetString("playerStats"));
	}

	[Fact]
	public void Results_score_pay_coins_save_stats_offer_triple_coins_and_play_again()
	{
		using (Run run = Started())
		{
			// This is set before the match so that the payout uses coin level 5.
			GameController.coinMultLevel = 5;
			run.Type("click BotsButton", "wait 14");
			string results = run.Type("click QuitMatchButton", "click QuitYesButton", "wait 4", "show");
			// Last of 20, no kills, the start pistol: the score's floor, 5; at coin level 5 that is one coin, three with the ad.
			Assert.Contains("Score 5 reported: True", results);
			Assert.Contains("MP_MATCH_OVERMenu/rankValueText \"20/20\"", results);
			Assert.Contains("MP_MATCH_OVERMenu/killCountValueText \"0\"", results);
			Assert.Contains("MP_MATCH_OVERMenu/scoreValueText \"SCORE: 5\"", results);
			Assert.Contains("MP_MATCH_OVERMenu/coinsValueText \"1\"", results);
			Assert.Contains("MP_MATCH_OVERMenu/AdOffer/TripleCoins \"3\"", results);
			Assert.Equal(1, SavedStats().offlineMatches);
			Assert.Contains("ad: rewardedVideo", run.Type("click WatchAdButton", "wait 1"));
			results = run.Type("show");
			Assert.Contains("MP_MATCH_OVERMenu/coinsValueText \"3\"", results);
			Assert.DoesNotContain("WatchAdButton", results);
			// The ad tripled the shown coins to 3, but nothing is banked yet. The three coins
			// reach numCoins only after Play Again is clicked.
			Assert.Equal(0, PlayerPrefs.GetInt("numCoins"));
			run.Type("click PlayAgainButton", "wait 2");
			// Play Again leaves the ended match behind and stays in offline mode.
			Assert.False(MatchManager.Instance().GameHasEnded());
			Assert.True(PhotonNetwork.offlineMode);
			Assert.Equal(3, PlayerPrefs.GetInt("numCoins"));
		}
	}

	[Fact]
	public void Leaderboard_button_prints_the_board_and_post_score_posts()
	{
		using (Run run = Started())
		{
			Assert.Contains("Score 10 reported: True", run.Type("click PostScoreButton"));
			Assert.Matches("leaderboard highscores: [0-9]+", run.Type("click LeaderboardButton"));
		}
	}

	[Fact]
	public void Stats_window_shows_the_saved_stats()
	{
		using (Run run = Started())
		{
			// The stats are written before Host.Boot, and each value then appears in the stats
			// window. seconds is never set, and 0 is expected for it.
			PlayerPrefs.SetString("playerStats", JsonUtility.ToJson(new GameController.PlayerStats { onlineFirstPlaces = 3, offlineHardWins = 2, onlineKills = 17, offlineMatches = 9 }));
			PlayerPrefs.Save();
			Host.Boot(run.Data, null, null);
			string shown = run.Type("wait 5", "click StatsButton", "show");
			foreach (string s in new[] { "firsts \"3\"", "hardWins \"2\"", "totalKills_On \"17\"", "totalMatches_Off \"9\"", "seconds \"0\"" })
				Assert.Contains("Popups/Stats/StatsWindow/BestScores/" + s, shown);
		}
	}

	[Fact]
	public void Share_sends_the_best_result_snapshot_and_even_a_cancel_unlocks_the_prize()
	{
		using (Run run = Started())
		{
			// Reads the private snapshotTexture field by reflection. If that field is renamed,
			// GetField returns null and the test fails with a NullReferenceException rather than
			// an assertion.
			Texture2D picture = (Texture2D)typeof(ShareSnapshot).GetField("snapshotTexture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ShareSnapshot.Instance());
			Assert.Equal(512, picture.width);
			Assert.Equal(512, picture.height);
			Assert.Contains("share: Come play with me! https://play.google.com/store/apps/details?id=com.example.dinosbattleroyale (image attached)", run.Type("click ShareButton"));
			Assert.Contains("STARTMenu/SharePrize/Lock \"Locked\"", run.Type("show"));
			// Answering CLOSED stands for a cancelled share, yet mask still becomes 1 and the lock
			// is gone.
			string shown = run.Type("answer CLOSED", "show");
			Assert.Equal(1, PlayerPrefs.GetInt("mask"));
			Assert.DoesNotContain("SharePrize/Lock", shown);
			Assert.Contains("ConfirmationWindow/Window/Text \"Prize unlocked!\"", shown);
		}
	}

	[Fact]
	public void Panels_list_heads_locked_or_not_choosing_one_saves_it_rebuilds_the_stand_and_swatches_colour()
	{
		using (Run run = Started())
		{
			// Left while its entries are still being built and opened again, the panel lists each head once.
			string shown = run.Type("click PlayButton", "wait 1", "click HeadsButton", "wait 0.04", "click BackButton", "click PlayButton", "wait 1", "show");
			// Single fails if reopening the panel after the 0.04 second wait listed head1 a second
			// time.
			Assert.Single(shown.Split('\n'), l => l.EndsWith("Heads_head1 \"head1\""));
			Assert.Contains("HeadsPanel/Entries/Heads_head0/Selected \"Selected\"", shown);
			Assert.DoesNotContain("Heads_head1/Lock", shown);
			Assert.Contains("HeadsPanel/Entries/Heads_cowgirl/Lock \"Locked\"", shown);
			// Clicking a locked head only shows how to unlock it, and the selection stays head0.
			Assert.Contains("Info/Text \"Open Costume Boxes to unlock\"", run.Type("click Heads_cowgirl", "show"));
			Assert.Equal("head0", Head.SelectedHeadId());
			run.Type("click Heads_head1", "wait 0.1");
			Assert.Equal("head1", PlayerPrefs.GetString("selectedHead"));
			Assert.Equal("head1", SoldierStand.Instance().GetComponentInChildren<Head>().Id());
			// Exactly one Body means rebuilding the stand replaced the old model rather than
			// adding a second one.
			Assert.Single(SoldierStand.Instance().GetComponentsInChildren<Body>());
			shown = run.Type("click CharactersButton", "wait 1", "show");
			Assert.Contains("CharactersPanel/Entries/Characters_head1/Selected \"Selected\"", shown);
			Assert.Contains("CharactersPanel/Entries/Characters_kitten/Lock \"Locked\"", shown);
			run.Type("click HeadSwatch2");
			Assert.Equal(2, PlayerPrefs.GetInt("headSwatch"));
			Assert.Equal(Color.blue, GameObject.Find("HeadColor").GetComponent<Image>().color);
		}
	}

	[Fact]
	public void Turning_the_wheel_to_an_unlocked_character_selects_it_and_the_wheel_turns_to_a_panel_choice()
	{
		using (Run run = Started())
		{
			// One turn right reaches head1, which is unlocked, so the turn alone selects it and
			// rebuilds the stand.
			run.Type("click WheelRightButton", "wait 0.5");
			Assert.Equal("head1", Head.SelectedHeadId());
			Assert.Equal("head1", SoldierStand.Instance().GetComponentInChildren<Head>().Id());
			// The second turn reaches cowgirl, which is locked, so the selection stays head1.
			run.Type("click WheelRightButton", "wait 0.5");
			Assert.Equal("head1", Head.SelectedHeadId());
			// Choosing head0 in the panel and going back turns the wheel to head0, as
			// CharacterName shows.
			string shown = run.Type("click PlayButton", "wait 1", "click HeadsButton", "wait 1", "click Heads_head0", "click BackButton", "wait 1", "show");
			Assert.Contains("STARTMenu/CharacterName \"head0\"", shown);
			Assert.Equal("head0", Head.SelectedHeadId());
		}
	}

	[Fact]
	public void Unlocks_by_gems_spend_them_by_videos_count_down_and_a_paid_one_stays_locked()
	{
		using (Run run = Started())
		{
			Assert.Contains("CharacterSelect/BattleButton", run.Type("show"));
			string paid = run.Type("click WheelRightButton", "wait 0.5", "click WheelRightButton", "wait 0.5", "click UnlockButton0", "wait 1", "show");
			Assert.Contains("STARTMenu/CharacterName \"cowgirl\"", paid);
			Assert.Contains("purchase: torrinex_dinosroyale_cowgirl declined", paid);
			Assert.Contains("CharacterSelect/UnlockButton0", paid);
			Assert.DoesNotContain("BattleButton", paid);
			Assert.Equal(0, PlayerPrefs.GetInt("cowgirl"));

			// Too few gems: nothing spent, the store opens; enough: spent and unlocked.
			GameController.numGems = 150;
			// The third turn reaches cyborg, which is unlocked with gems. 150 gems are too few, so
			// nothing is spent.
			run.Type("click WheelRightButton", "wait 0.5", "click UnlockButton0");
			Assert.Equal(150, GameController.numGems);
			Assert.Equal(0, PlayerPrefs.GetInt("cyborg"));
			GameController.numGems = 250;
			Assert.Contains("CharacterSelect/BattleButton", run.Type("click UnlockButton0", "show"));
			// 250 gems minus the price leaves 50, so cyborg costs 200.
			Assert.Equal(50, PlayerPrefs.GetInt("numGems"));
			Assert.Equal(1, PlayerPrefs.GetInt("cyborg"));

			// The fourth turn reaches kitten, which is unlocked by videos. The button counts the
			// ads still needed: 3, then 2 after one ad, and the next two ads unlock it.
			run.Type("click WheelRightButton", "wait 0.5");
			Assert.Contains("UnlockButton0 \"3\"", run.Type("show"));
			Assert.Contains("ad: rewardedVideo", run.Type("click UnlockButton0", "wait 0.5"));
			Assert.Contains("UnlockButton0 \"2\"", run.Type("show"));
			string unlocked = run.Type("click UnlockButton0", "wait 0.5", "click UnlockButton0", "wait 0.5", "show");
			Assert.Contains("CharacterSelect/BattleButton", unlocked);
			Assert.Equal(1, PlayerPrefs.GetInt("kitten"));
		}
	}
}
