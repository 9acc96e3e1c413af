/*
 * Drives the two unlock buttons and the battle button for the character currently shown on the
 * selection wheel. UpdateButtonUI stores the entry and redraws the buttons from its unlock
 * definitions. ButtonPressed acts on the definition at the pressed index and keeps it in a field,
 * which WatchedRewardedAd reads once a rewarded video finishes. The number of videos still needed
 * is kept in PlayerPrefs under each character's head name, so that progress survives restarts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class CharacterSelectButtons : MonoBehaviour 
{
	/// <summary>
	/// Index 0 and 1 line up across these arrays: the button, its image, its text and its gem or
	/// video icon all belong to the same slot.
	/// </summary>
	[SerializeField] private GameObject[] buttons;
	[SerializeField] private Image[] buttonImages;
	[SerializeField] private Text[] buttonTexts;
	[SerializeField] private GameObject[] gemImages,vidImages;
	[SerializeField] private GameObject battleButton;
	[SerializeField] private Color green, blue;

	private CharacterWheel.CharacterEntry curCharacterEntry;


	public void UpdateButtonUI(CharacterWheel.CharacterEntry characterEntry)
	{
		// A null argument keeps the stored entry, so the first call must pass a real one.
		if(characterEntry != null)
		{
			curCharacterEntry = characterEntry;
		}

		// Everything is hidden first so that no slot from the previous character stays visible.
		battleButton.SetActive(false);
		buttons[0].SetActive(false);
		buttons[1].SetActive(false);
		gemImages[0].SetActive(false);
		gemImages[1].SetActive(false);
		vidImages[0].SetActive(false);
		vidImages[1].SetActive(false);


		// An unlocked character shows only the battle button.
		if(curCharacterEntry.IsUnlocked())
		{
			battleButton.SetActive(true);
			return;
		}

		int i = 0;

		foreach(Head.UnlockDefinition def in curCharacterEntry.GetUnlockDefinitions())
		{
			if(i>1){break;}//make sure it doesnt update buttons that do not exist
			buttons[i].SetActive(true);

			switch(def.unlockType)
			{
				case Head.UnlockType.IAP_SINGLE:
					buttonImages[i].color = green;
					buttonTexts[i].text = Purchaser.Instance().GetPrice(def.identifier);
				break;
				case Head.UnlockType.GEMS:
					buttonImages[i].color = blue;
					buttonTexts[i].text = def.count.ToString();
					gemImages[i].SetActive(true);
				break;
				case Head.UnlockType.VIP:
					buttonImages[i].color = blue;
					buttonTexts[i].text = "DIAMOND MEMBERSHIP";

				break;
				case Head.UnlockType.VIDEOS_WATCHED:
					// The stored value counts the videos still needed and defaults to def.count. A
					// stored value of zero or less is raised to 1, so a locked character never
					// shows 0. For example, a count of 3 shows 3 until a video is watched.
					if(PlayerPrefs.GetInt("vidUnlock"+curCharacterEntry.head.name,def.count) < 1)
					{
						PlayerPrefs.SetInt("vidUnlock"+curCharacterEntry.head.name,1);
					}

					buttonImages[i].color = blue;
					buttonTexts[i].text = PlayerPrefs.GetInt("vidUnlock"+curCharacterEntry.head.name,def.count).ToString();
					vidImages[i].SetActive(true);
				break;

				case Head.UnlockType.SHARES:
				case Head.UnlockType.FOLLOW_INSTA:
				case Head.UnlockType.FOLLOW_FACEBOOK:
				case Head.UnlockType.SUBSCRIBE_YOUTUBE:
					//Share to unlock               
					buttonImages[i].color = green;
					buttonTexts[i].text = "FREE";
				break;

			}
			i++;
		}
	}

	/// <summary>
	/// Holds the last pressed definition; WatchedRewardedAd reads its count, so ButtonPressed must
	/// run first.
	/// </summary>
	Head.UnlockDefinition def;
	public void ButtonPressed(int indx)
	{
		def = curCharacterEntry.GetUnlockDefinitions()[indx];

		switch(def.unlockType)
		{
			case Head.UnlockType.IAP_SINGLE:
				Purchaser.Instance ().BuyProductID (def.identifier);
				break;
			case Head.UnlockType.GEMS:
				// Gems are only deducted when the balance covers the cost; otherwise the coin
				// store opens.
				if(GameController.numGems >= def.count)
				{
					GameController.GetGems(-def.count);

					//force the unlock status
					curCharacterEntry.TryUnlockByCount(def.unlockType,def.count);

					curCharacterEntry.Focus(false);
					UpdateButtonUI(curCharacterEntry);

					CurrencyUI.Instance().UpdateUI();

					// Writes PlayerPrefs to disk now, so the gem change and the unlock are stored
					// together.
					PlayerPrefs.Save();
					SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing,1);
				}
				else
				{
					Purchaser.Instance().ShowCoins();
				}

				break;
			case Head.UnlockType.VIP:
				break;
			case Head.UnlockType.VIDEOS_WATCHED:
				
				if(AdController.Instance().IsRewardedVideoAvailable()) 
				{
					AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.CHAR_UNLOCK);
				}
				else
				{
					InfoAnimController.Instance().ShowInfo("No videos currently available");
				}	
						
				break;
		}
	}

	public void WatchedRewardedAd()
	{
		// Decrements the remaining count, starting from def.count if none is stored. For example,
		// 3 becomes 2, and when it reaches 0 the character unlocks.
		PlayerPrefs.SetInt("vidUnlock"+curCharacterEntry.head.name,PlayerPrefs.GetInt("vidUnlock"+curCharacterEntry.head.name,def.count)-1 );
		if(PlayerPrefs.GetInt("vidUnlock"+curCharacterEntry.head.name,def.count) <= 0)
		{
			curCharacterEntry.TryUnlockByCount(Head.UnlockType.VIDEOS_WATCHED,def.count);
			curCharacterEntry.Focus(false);
		}
		
		PlayerPrefs.Save();
		SoundManager.PlaySound2D(GameSound.Menu_unlock,1);
		// Redraws the buttons so the new count, or the battle button, appears.
		UpdateButtonUI(curCharacterEntry);
	}
}
