/*
 * Drives the main menu. Initialize binds buttons and app-data events once. Open shows the view and
 * refreshes scores, coins and the leaderboard tabs, and Close starts the exit animation.
 * AdvanceTime must be called every frame: it counts down transitionTimer to fire the animator's
 * completion triggers, hides the view after closing, and each frame re-evaluates login, ad, coin
 * and time-challenge visibility. Friend high scores are rebuilt from appData.friends into
 * highScoreViews whenever friend or leaderboard data change, and the theme and language handlers
 * restyle the view. Initialize must run before Open, since Open depends on the references and
 * appData set there.
 */
using datas;
using references;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using Facebook.Unity;
using PlayFab.ClientModels;
using PlayFab;

namespace views.ui
{	
	public class MainMenuScreen : GameScreen
	{		
		/// <summary>
		/// Seconds. It seeds stateTimer in Initialize, and multiplied by 6 it gives the 0.6-second
		/// close transition used by Close.
		/// </summary>
		const float OPEN_DURATION = 0.1f;
		
		public MainMenuState state;
		public MainMenuSubscreenType subscreen;
		public GameObject view;
		public MainMenuReferences references;
		public float stateTimer;
		/// <summary>
		/// Holds one view per friend entry. HighScoresChangedHandler rebuilds it, ClearHighscores
		/// empties it, and ThemeChangedHandler restyles each entry.
		/// </summary>
		public List<HighScoreView> highScoreViews;
		public float createParticleTimer;
		
		/// <summary>
		/// Animator trigger hashes, filled in Initialize through Animator.StringToHash so that
		/// SetTrigger calls pass an int instead of a string.
		/// </summary>
		public int OPEN_STARTED;
		public int OPEN_COMPLETED;
		public int CLOSE_STARTED;
		public int CLOSE_COMPLETED;
		public int REWARD;
		/// <summary>
		/// isOpening and isClosing are exclusive phases that AdvanceTime counts down with
		/// transitionTimer. isActive stays true from Open until the close countdown finishes, and
		/// it gates all per-frame work.
		/// </summary>
		public bool isOpening;
		public bool isClosing;
		public float transitionTimer;
		public bool isActive;
		/// <summary>
		/// Displayed coin count. AdvanceTime eases it toward appData.coins, so balance changes
		/// count up instead of jumping.
		/// </summary>
		public float fakeCoins;

		public MainMenuScreen ()
		{
		}
		
		/// <summary>
		/// Must run once before Open. It wires listeners and resolves the scene view; calling it
		/// again would add duplicate listeners to every button and event.
		/// </summary>
		public override void Initialize(AppController appController, AppData appData)
		{
			this.appController = appController;
			this.appData = appData;
			
			highScoreViews = new List<HighScoreView>();
			
			stateTimer = OPEN_DURATION;
			state = MainMenuState.IS_OPENING;
			
			// The view comes from the shared References singleton, so references below is only
			// usable if that object carries a MainMenuReferences component.
			view = References.instance.mainMenu;
			references = view.GetComponent<MainMenuReferences>();
			
			references.playButton.onClick.AddListener (PlayClickedHandler);
			references.optionsButton.onClick.AddListener (OptionsClickedHandler);
			references.facebookConnectButton.onClick.AddListener (FBConnectClickedHandler);
			references.timeChallengeTabButton.onClick.AddListener (TimeChallengeTabClickedHandler);
			references.standardTabButton.onClick.AddListener (StandardTabClickedHandler);
			references.watchAdButton.onClick.AddListener (WatchAdClickedHandler);
			references.themeButton.onClick.AddListener (ThemeClickedHandler);
			references.removeAdButton.onClick.AddListener (RemoveAdClickedHandler);
			references.rateButton.onClick.AddListener (RateClickedHandler);
			references.editorButton.onClick.AddListener (EditorClickedHandler);

			references.timeChallengeButton.onClick.AddListener (TimeChallengeClickedHandler);
			references.timeChallengeDisabledButton.onClick.AddListener (TimeChallengeDisabledClickedHandler);

			OPEN_STARTED = Animator.StringToHash ("OpenStarted");
			OPEN_COMPLETED = Animator.StringToHash ("OpenCompleted");
			CLOSE_STARTED = Animator.StringToHash ("CloseStarted");
			CLOSE_COMPLETED = Animator.StringToHash ("CloseCompleted");
			REWARD = Animator.StringToHash ("Reward");

			// These subscriptions stay active while the menu is hidden. Both high-score events
			// share one handler because it refreshes both score texts.
			appData.fbLoggedInEvent.AddListener(FBLoggedInHandler);
			appData.leaderboardUpdateEvent.AddListener(LeaderboardUpdateHandler);
			appData.themeChangedEvent.AddListener (ThemeChangedHandler);
			appData.leaderboardChangedEvent.AddListener (OpenLeaderboardChangedHandler);
			appData.friendsChangedEvent.AddListener (HighScoresChangedHandler);
			appData.adRemovedEvent.AddListener (AdRemovedHandler);
			appData.highScoreChangedEvent.AddListener (UserHighscoreChangedHandler);
			appData.tcHighScoreChangedEvent.AddListener (UserHighscoreChangedHandler);
			appData.languageChangedEvent.AddListener (LanguageChangedHandler);
			AdManager.videoAvailabilityChangedEvent.AddListener (VideoAvailabilityChangedHandler);

			// Starts hidden; Open activates the view.
			view.SetActive (false);
			references.editorButton.gameObject.SetActive (false);

			// Applies the current theme and language now, because the events only fire on later
			// changes.
			ThemeChangedHandler ();
			LanguageChangedHandler ();
		}
		
		public override void Open()
		{	
			isActive = true;
			isOpening = true;
			isClosing = false;
			// The open phase lasts 1.16 seconds before OPEN_COMPLETED fires. Close sets the
			// animator speed to 1.5, so it is reset to 1 here.
			transitionTimer = 1.16f;
			references.animator.speed = 1f;
			
			// Restyles the tabs for the current leaderboard before friends are reordered by it and
			// the high-score list is rebuilt.
			OpenLeaderboardChangedHandler (appData.openLeaderboard, true);

			appController.ReorderFriendsBasedOn (appData.openLeaderboard);
			HighScoresChangedHandler ();
			
			view.SetActive(true);
			references.animator.SetTrigger (OPEN_STARTED);
			
			references.defaultHighscoreText.text = appData.highScore.ToString ();
			references.timeChallengeHighscoreText.text = appData.tcHighScore.ToString ();
			references.watchAdCoinRewardText.text = "+" + appData.videoCoinReward.ToString(); 

			// Snaps the eased coin display to the real balance, so opening never animates from a
			// stale value.
			fakeCoins = appData.coins;
			references.coinsText.text = Mathf.Floor(fakeCoins).ToString ();

			// Re-applies remove-ads and video-button visibility from the current flags when the
			// menu is shown.
			AdRemovedHandler ();
			VideoAvailabilityChangedHandler ();
		}
		
		/// <summary>
		/// Does not hide the view itself. AdvanceTime hides it once the 0.6-second timer
		/// (OPEN_DURATION*6) expires, and until then isClosing makes the play, options and
		/// time-challenge clicks return early.
		/// </summary>
		public override void Close()
		{	
			isClosing = true;
			isOpening = false;
			transitionTimer = OPEN_DURATION*6f;
			references.animator.speed = 1.5f;
			references.animator.SetTrigger (CLOSE_STARTED);
		}
		
		private void OptionsClickedHandler()
		{
			if(isClosing)
			{
				return;
			}

			appController.OpenPopup (PopupType.OPTIONS);
			SoundManager.PlaySFX (References.instance.sounds.settings, 0.5f);
		}
		
		/// <summary>
		/// Returns early while closing, so clicks during the exit animation do nothing. Otherwise
		/// it clears the screen and starts or continues a standard game.
		/// </summary>
		private void PlayClickedHandler()
		{
			if(isClosing)
			{
				return;
			}

			appController.ChangeScreen (ScreenType.NONE);
			appController.StartOrContinueStandardGame (0.6f);			
			SoundManager.PlaySFX (References.instance.sounds.play, 0.5f);
		}

		public void TimeChallengeClickedHandler()
		{
			if(isClosing)
			{
				return;
			}

			appController.ChangeScreen (ScreenType.NONE);
			appController.StartTimeChallenge ();
			SoundManager.PlaySFX (References.instance.sounds.play, 0.5f);
		}

		/// <summary>
		/// Per-frame update. After the close countdown finishes it does nothing until Open runs
		/// again.
		/// </summary>
		public override void AdvanceTime(float dt)
		{
			if(!isActive)
			{
				return;
			}

			if (isOpening)
			{
				// Example: with a dt of 0.016, the 1.16-second open timer reaches zero after about
				// 73 frames. OPEN_COMPLETED then fires once, because isOpening is cleared.
				transitionTimer -= dt; 
				if(transitionTimer <= 0)
				{
					isOpening = false;
					references.animator.SetTrigger (OPEN_COMPLETED);
				}
			}
			
			else if (isClosing)
			{
				transitionTimer -= dt; 
				if(transitionTimer <= 0)
				{
					isClosing = false;
					isActive = false;
					references.animator.SetTrigger (CLOSE_COMPLETED);
					view.SetActive (false);
					// Returns so the now-hidden view gets no further updates this frame.
					return;
				}
			}

			// Login state is polled every frame. Logged-in users see friend scores; others see the
			// login panel, with the connect button disabled while a login is in progress.
			if(FBManager.IsLoggedIn())
			{
				references.highScoresPanel.SetActive (true);
				references.loginPanel.SetActive (false);
			}
			else
			{
				references.highScoresPanel.SetActive (false);
				references.loginPanel.SetActive (true);

				if(FBManager.isLoggingIn)
				{
					references.facebookConnectButton.enabled = false;
				}
				else
				{
					references.facebookConnectButton.enabled = true;
				}
			}

			// Hides the video button for early players: those with fewer sessions than
			// numSessionsBeforeAd and a standard high score under 500. Example: 2 sessions of 3
			// and a score of 400 hide it, while a score of 500 shows it if a video is available.
			// This overrides VideoAvailabilityChangedHandler, which ignores these limits.
			if(appData.numSessions < appData.numSessionsBeforeAd && appData.highScore < 500)
			{
				references.watchAdButton.gameObject.SetActive (false);
			}
			else
			{
				references.watchAdButton.gameObject.SetActive (AdManager.isVideoAvailable);
			}

			// Each frame eases by a fraction dt*4 of the remaining gap. At a dt of 0.016 that is
			// 6.4 percent, so going from 0 to 100 coins shows 6 after the first frame.
			fakeCoins = Mathf.Lerp (fakeCoins, appData.coins, dt*4f);

			// The Lerp only approaches the target, so once within one coin it snaps to the exact
			// balance.
			if (Mathf.Abs (fakeCoins - appData.coins) < 1) 
			{
				fakeCoins = appData.coins;
			}

			references.coinsText.text = Mathf.Floor(fakeCoins).ToString ();

			// When the mode is unlocked, the live button shows, plus the tutorial hint and new
			// icon until the player has played once or has a score. When locked, the disabled
			// button shows, and it opens the unlock popup.
			if (appController.IsModeUnlocked (GameMode.TIME_CHALLENGE)) 
			{
				references.timeChallengeButton.gameObject.SetActive (true);
				references.timeChallengeDisabledButton.gameObject.SetActive (false);

				if (appData.numTimeChallengesPlayed > 0 || appData.tcHighScore > 0) 
				{
					references.timeChallengeTutorialObject.SetActive (false);
					references.timeChallengeNewIcon.gameObject.SetActive (false);
				}
				else 
				{
					references.timeChallengeTutorialObject.SetActive (true);
					references.timeChallengeNewIcon.gameObject.SetActive (true);
				}
			} 
			else 
			{
				references.timeChallengeTutorialObject.SetActive (false);
				references.timeChallengeNewIcon.gameObject.SetActive (false);
				references.timeChallengeButton.gameObject.SetActive (false);
				references.timeChallengeDisabledButton.gameObject.SetActive (true);
			}
		}

		/// <summary>
		/// Linear search that compares each view's friendData with ==. Returns null when no view
		/// shows that friend.
		/// </summary>
		public HighScoreView GetHighScoreView(FriendData friendData)
		{
			for (int i = 0; i < highScoreViews.Count; ++i) 
			{
				if (highScoreViews [i].friendData == friendData)
				{
					return highScoreViews [i];
				}
			}

			return null;
		}

		/// <summary>
		/// Rebuilds the list from scratch. Old views are removed first; then one view per friend is
		/// created, themed and parented under highscoreGroup without keeping world position, so its
		/// local layout applies inside the group.
		/// </summary>
		public void HighScoresChangedHandler ()
		{
			ClearHighscores ();

			references.defaultHighscoreText.text = appData.highScore.ToString ();
			references.timeChallengeHighscoreText.text = appData.tcHighScore.ToString ();

			if (appData.friendsLoaded)
			{
				references.facebookConnectObject.SetActive (false);

				// Iterates friends in reverse, so views join the group from last friend to first.
				// The entry equal to appData.self is marked as the user.
				for (int i = appData.friends.Count-1; i >= 0; i--) 
				{
					HighScoreView highscoreView = new HighScoreView (appData.friends [i], References.instance.highscoreItemPrefab,appData.openLeaderboard);
					highscoreView.Create ();
					highscoreView.SetTheme (appData.theme);
					highscoreView.view.transform.SetParent(references.highscoreGroup.transform, false);
					highScoreViews.Add (highscoreView);

					if (appData.friends [i] == appData.self) 
					{
						highscoreView.SetAsUser (true);
					}
				}
			}
			else
			{
				// When friends have not loaded, only the connect prompt shows.
				references.facebookConnectObject.SetActive (true);
				references.defaultHighscoreText.text = appData.highScore.ToString ();
			}
		}

		/// <summary>
		/// Removes each view starting from the end, then empties the list so GetHighScoreView
		/// cannot return a removed view.
		/// </summary>
		public void ClearHighscores()
		{
			for (int i = highScoreViews.Count-1; i >= 0; i--) 
			{
				highScoreViews [i].Remove ();
			}

			highScoreViews.Clear ();
		}

		public void FBConnectClickedHandler()
		{
			appController.LoginToFacebook ();
		}

		public void FBLoggedInHandler(bool result)
		{

		}
		
		/// <summary>
		/// Any leaderboard update rebuilds the whole list, whatever the statistic or result.
		/// </summary>
		public void LeaderboardUpdateHandler(string statisticName, bool result)
		{
			HighScoresChangedHandler ();
		}
		
		/// <summary>
		/// Reassigns every themed sprite and color and restyles existing high-score views. It then
		/// re-runs tab styling, because the tab backgrounds also come from the theme.
		/// </summary>
		public void ThemeChangedHandler()
		{
			Theme theme = appData.theme;
			references.logo_m_1.sprite = theme.logo_m1;
			references.logo_m_2.sprite = theme.logo_m2;
			references.logo_i_1.sprite = theme.logo_i1;
			references.logo_i_2.sprite = theme.logo_i2;
			references.logo_n_1.sprite = theme.logo_n1;
			references.logo_n_2.sprite = theme.logo_n2;
			references.logo_end_1.sprite = theme.logo_end_1;
			references.logo_end_2.sprite = theme.logo_end_2;
			references.logo_end_3.sprite = theme.logo_end_3;
			references.logo_end_4.sprite = theme.logo_end_4;
			references.playButton.image.sprite = theme.play;
			references.optionsButton.image.sprite = theme.options;
			references.standardIcon.sprite = theme.standardTabIcon;
			references.timeChallengeIcon.sprite = theme.timeChallengeTabIcon;
			references.highScoreBackground.sprite = theme.leaderboardBackground;
			references.defaultHighscoreIcon.sprite = theme.standardScoreIcon;
			references.defaultHighscoreText.color = theme.defaultHighscoreText;
			references.facebookConnectText.color = theme.facebookConnectColor;
			references.loginBackground.sprite = theme.leaderboardBackground;
			references.coinsIcon.sprite = theme.coinMedium;
			references.removeAdButton.image.sprite = theme.removeAdsIcon;
			references.rateButton.image.sprite = theme.rate;
			references.themeButton.image.sprite = theme.changeThemeIcon;
			references.coinsText.color = theme.coinTextColor;
			
			for(int i = 0; i < highScoreViews.Count; ++i)
			{
				highScoreViews[i].SetTheme (theme);
			}

			OpenLeaderboardChangedHandler (appData.openLeaderboard, true);
		}

		public void StandardTabClickedHandler()
		{
			appController.SetOpenLeaderboard (StatisticNames.ALL_TIME_SCORES);
		}

		public void TimeChallengeTabClickedHandler()
		{
			appController.SetOpenLeaderboard (StatisticNames.TC_ALL_TIME);
		}

		/// <summary>
		/// The active tab gets the theme's active background and a full-alpha icon and text; the
		/// other tab drops to 0.8 alpha. Any other statistic name leaves the tabs unchanged.
		/// </summary>
		public void OpenLeaderboardChangedHandler(string statisticName, bool val)
		{
			Theme theme = appData.theme;

			if (statisticName == StatisticNames.ALL_TIME_SCORES) 
			{
				references.standardTabBg.sprite = theme.leaderboardTabActive;
				references.timeChallengeTabBg.sprite = theme.leaderboardTabInactive;

				references.timeChallengeIcon.color = new Color (1,1,1,0.8f);
				references.timeChallengeTabText.color = new Color (1,1,1,0.8f);

                references.standardIcon.color = new Color (1, 1, 1, 1);
                references.standardTabText.color = new Color (1, 1, 1, 1);
			} 
			else if (statisticName == StatisticNames.TC_ALL_TIME) 
			{
				references.standardTabBg.sprite = theme.leaderboardTabInactive;
				references.timeChallengeTabBg.sprite = theme.leaderboardTabActive;

				references.timeChallengeIcon.color = new Color (1,1,1,1);
				references.timeChallengeTabText.color = new Color (1,1,1,1);

                references.standardIcon.color = new Color (1, 1, 1, 0.8f);
                references.standardTabText.color = new Color (1, 1, 1, 0.8f);
			}
		}

		/// <summary>
		/// Shows the button whenever a video is available. AdvanceTime re-applies the session and
		/// score limits on the next frame.
		/// </summary>
		public void VideoAvailabilityChangedHandler()
		{
			references.watchAdButton.gameObject.SetActive (AdManager.isVideoAvailable);
		}

		/// <summary>
		/// Logs the click with the session count and prior watches after requesting the video;
		/// coins are granted only in RewardVideoHandler.
		/// </summary>
		public void WatchAdClickedHandler()
		{
			AdManager.ShowRewardVideo (RewardVideoHandler);

			Dictionary<string, object> events = new Dictionary<string, object> ();
			events.Add ("type", "from_menu");
			events.Add ("num_sessions", appData.numSessions);
			events.Add ("watched_before", appData.rewardedVideosWatched);

			PFManager.WritePlayerEvent (EventNames.REWARD_AD_CLICKED,events);
		}

		/// <summary>
		/// Only SUCCESS grants coins. The watch count is incremented before logging, so
		/// watched_before here is one higher than in the matching click event.
		/// </summary>
		public void RewardVideoHandler(WatchVideoResultEnum result)
		{
			if (result == WatchVideoResultEnum.SUCCESS)
			{
				appData.rewardedVideosWatched++;
				references.watchAdAnimator.SetTrigger(REWARD);
				appController.AddCoins (appData.videoCoinReward);

				Dictionary<string, object> events = new Dictionary<string, object> ();
				events.Add ("type", "from_menu");
				events.Add ("num_sessions", appData.numSessions);
				events.Add ("watched_before", appData.rewardedVideosWatched);
				PFManager.WritePlayerEvent (EventNames.REWARD_AD_SUCCESS,events);
			}
		}

		public void ThemeClickedHandler()
		{
			appController.OpenPopup (PopupType.THEME);
			SoundManager.PlaySFX (References.instance.sounds.settings, 0.5f);
		}

		public void RemoveAdClickedHandler()
		{
			appController.OpenPopup (PopupType.REMOVE_ADS);
			SoundManager.PlaySFX (References.instance.sounds.settings, 0.5f);
		}

		/// <summary>
		/// Opens the rating page and logs the current session count with the click.
		/// </summary>
		public void RateClickedHandler()
		{
			Application.OpenURL ("market://details?id=com.example.puzzlegame");
			Dictionary<string, object> events = new Dictionary<string, object> ();
			events.Add ("num_sessions", appData.numSessions);
			PFManager.WritePlayerEvent (EventNames.RATE_CLICKED,events);
		}

		/// <summary>
		/// Hides the remove-ads button once ads are removed.
		/// </summary>
		public void AdRemovedHandler()
		{
			references.removeAdButton.gameObject.SetActive(!appData.adsRemoved);
		}	

		/// <summary>
		/// Updates only the two score texts; the friend list is refreshed separately.
		/// </summary>
		public void UserHighscoreChangedHandler()
		{
			references.defaultHighscoreText.text = appData.highScore.ToString ();
			references.timeChallengeHighscoreText.text = appData.tcHighScore.ToString ();
		}

		public void EditorClickedHandler()
		{
		}

		/// <summary>
		/// Tab labels are upper-cased with the app's culture, so casing follows the chosen
		/// language.
		/// </summary>
		public void LanguageChangedHandler()
		{
			references.facebookConnectText.text = LM.Get ("K_FB_CONNECT");
			references.timeChallengeTutorialText.text = LM.Get ("K_TC_TUTORIAL");
			references.standardTabText.text = LM.Get("K_TAB_STANDARD_MODE").ToUpper(appData.cultureInfo);
			references.timeChallengeTabText.text = LM.Get("K_TAB_TIME_CHALLENGE_MODE").ToUpper(appData.cultureInfo);
		}

		public void TimeChallengeDisabledClickedHandler()
		{
			appController.OpenPopup (PopupType.UNLOCK_MODE);
		}
	}
}
