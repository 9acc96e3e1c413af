/*
 * Walks the menus by clicks and dialog answers and checks the printed screen. It covers terms
 * acceptance that persists across a reboot, switching between menus, panels and prompts that open
 * and close, and the trip from a bots match back to the start menu and into an online battle. Each
 * test boots its own Run and types the shared start-up steps before its own.
 */
using UnityEngine;
using Xunit;

public class MenuJobs
{
	[Fact]
	public void Terms_are_asked_until_accepted_and_remembered()
	{
		using (Run run = new Run().Start())
		{
			Assert.Contains("Terms of Service", run.Type("wait 1"));
			// Answering with the terms link opens the web page and asks again, so Accept is still
			// offered.
			string link = run.Type("answer Terms of Service", "wait 1");
			Assert.Contains("OpenURL https://www.studio.example/about/termsofservice", link);
			Assert.Contains("Accept", link);
			run.Type("answer Accept");
			Assert.Equal(1, PlayerPrefs.GetInt("agreedToTOS"));
			Assert.Contains("CloseTutorialButton", run.Type("show"));
			// Rebooting on the same data folder must not ask again, because agreedToTOS was saved.
			Host.Boot(run.Data, null, null);
			Assert.DoesNotContain("Terms of Service", run.Type("wait 1"));
		}
	}

	[Fact]
	public void Intro_opens_the_start_menu_whose_play_button_opens_characters()
	{
		using (Run run = new Run().Start())
		{
			string shown = run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5", "show");
			Assert.Contains("STARTMenu/Title", shown);
			Assert.DoesNotContain("CHARACTERMenu", shown);
			shown = run.Type("click PlayButton", "show");
			Assert.Contains("CHARACTERMenu/Title", shown);
			Assert.DoesNotContain("STARTMenu", shown);
		}
	}

	[Fact]
	public void Menus_switch_back_reload_and_quit()
	{
		using (Run run = new Run().Start())
		{
			run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5", "click FriendsButton");
			Assert.Contains("FRIENDSMenu/Title", run.Type("show"));
			Assert.Contains("STARTMenu/Title", run.Type("click BackButton", "show"));
			run.Type("click ReloadButton", "wait 5");
			Assert.Contains("STARTMenu/Title", run.Type("show"));
			// The quit click must make Host.Command return false.
			Assert.False(Host.Command("click QuitButton"));
		}
	}

	[Fact]
	public void Sign_in_background_matchmaking_panel_scores_list_and_quit_prompt_open_and_close()
	{
		using (Run run = new Run().Start())
		{
			Assert.Contains("STARTMenu/SignInBG", run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5", "show"));
			Assert.DoesNotContain("SignInBG", run.Type("click SignInBG", "show"));
			Assert.DoesNotContain("MatchmakingPanel", run.Type("click MatchmakingButton", "click SquadsButton", "show"));
			Assert.Equal(GameType.SQUAD, GameController.SelectedGameType);
			run.Type("click BotsButton", "wait 1", "click ScoresButton");
			Assert.True(GameObject.Find("ScoresList").activeSelf);
			// While the scores list is open no InputManager exists; it is back once the list is
			// closed and the quit prompt is open.
			Assert.Null(GameObject.Find("InputManager"));
			Assert.Contains("QuitPrompt/Text \"Leave the match? It counts as a death.\"", run.Type("click ScoresButton", "click QuitMatchButton", "show"));
			Assert.NotNull(GameObject.Find("InputManager"));
			// Declining the prompt keeps the match going, and 13 seconds later the prompt has not
			// come back.
			Assert.DoesNotContain("QuitPrompt", run.Type("click QuitNoButton", "wait 13", "show"));
			Assert.Contains("MP_MATCH_OVERMenu", run.Type("click QuitMatchButton", "click QuitYesButton", "wait 4", "show"));
		}
	}

	[Fact]
	public void After_bots_back_on_the_results_opens_start_and_battle_plays_a_scored_online_match()
	{
		using (Run run = new Run().Start())
		{
			run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5", "click BotsButton", "wait 14");
			// No coins at the score's floor: no x3 coins offer.
			Assert.DoesNotContain("AdOffer", run.Type("click QuitMatchButton", "click QuitYesButton", "wait 4", "show"));
			Assert.Contains("STARTMenu/Title", run.Type("click BackButton", "wait 1", "show"));
			// A 5 second online matchmaking length lets the battle be in an online room within the
			// 7 second wait.
			ServerSideSettings.settings.onlineMatchmakingLength = 5f;
			run.Type("click BattleButton", "wait 7");
			Assert.True(PhotonNetwork.inRoom && !PhotonNetwork.offlineMode);
			Assert.Contains("MP_MATCH_OVERMenu/killsLabelText \"Kills\"", run.Type("click QuitMatchButton", "click QuitYesButton", "wait 4", "show"));
			// The XP mission must stand at 10 after both matches.
			Assert.Equal(10, MissionsManager.Progress(MissionGoal.XP));
		}
	}
}
