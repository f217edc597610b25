/*
 * Runs the in-game heads-up display. Initialize is called once to wire buttons and app-wide
 * events, SetGame binds a GameData, and Open and Close then show and hide the view. Each frame,
 * AdvanceTime reads the bound game data to refresh the score, coin pulse, start-boost panel, combo
 * text, tutorial text and time-challenge timer. Open and Close only start a 0.25 second
 * transition; AdvanceTime counts it down, fires the completion triggers and, on close, hides the
 * view. The animator hashes are computed in Initialize, so it must run before Open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using datas;
using references; 
using views;

namespace views.ui
{
	public class GameHudScreen : GameScreen 
	{
		public GameData gameData;
		
		public GameObject view;
		public GameHudReferences references;
		
		/// <summary>
		/// Animator trigger hashes stay zero until Initialize fills them with
		/// Animator.StringToHash.
		/// </summary>
		public int BUMP;
		public int SCALE;
		public int FADE;
		
		public int OPEN_STARTED;
		public int OPEN_COMPLETED;
		public int CLOSE_STARTED;
		public int CLOSE_COMPLETED;
		
		public int SMALL;
		public int MEDIUM;
		public int BIG;
		
		/// <summary>
		/// isOpening and isClosing are never both true; isActive gates all of AdvanceTime, is set
		/// by Open and is cleared only when the close transition ends.
		/// </summary>
		public bool isOpening;
		public bool isClosing;
		public float transitionTimer;
		public bool isActive;
		
		/// <summary>
		/// Counts down from COIN_SCALE_DURATION to drive the coin icon pulse, but only after
		/// coinScaleDelay has run out.
		/// </summary>
		public float coinScaleTimer;
		public float COIN_SCALE_DURATION = .5f;
		
		public float tutorialTextColorFadeTimer;
		
		/// <summary>
		/// Seconds to wait before the pulse starts; CoinsAddedHandler sets it to 1 and Open resets
		/// it to 0.
		/// </summary>
		public float coinScaleDelay;
		
		public Color textColor;
		
		public Color themeColorFlash;
		
		public GameHudScreen()
		{
		}
		
		/// <summary>
		/// Detaches from the previous game's events before binding the new one, so repeated calls
		/// do not stack handlers; passing null only detaches.
		/// </summary>
		public void SetGame(GameData gameData)
		{	
			if (this.gameData != null)
			{
				this.gameData.scoreChangedEvent.RemoveListener(ScoreChangedHandler);
				this.gameData.coinEarnedEvent.RemoveListener(CoinEarnedHandler);
			}
			
			this.gameData = gameData;
			
			if (this.gameData != null)
			{
				this.gameData.coinEarnedEvent.AddListener(CoinEarnedHandler);
				this.gameData.scoreChangedEvent.AddListener(ScoreChangedHandler);
			}
			
			if (this.gameData != null && gameData.isTutorial)
			{
				references.tutorialText.text = LM.Get(TutorialData.TEXTS[gameData.tutorialID]);
				// Tutorial lights up to tutorialID are fully white and later ones are at 40%
				// alpha, so tutorialID 1 lights children 0 and 1. lightsObject needs at least
				// NUM_TUTORIALS children.
				for (int i = 0; i < Constants.NUM_TUTORIALS; i++)
				{
					if (i <= gameData.tutorialID)
					{
						references.lightsObject.transform.GetChild(i).GetComponent<Image>().color = Color.white;
					}
					else
					{
						references.lightsObject.transform.GetChild(i).GetComponent<Image>().color = new Color(1,1,1,.4f);
					}
				}
			}
		}
		
		public override void Initialize(AppController appController, AppData appData)
		{
			this.appController = appController;
			this.appData = appData;
			
			view = References.instance.gameHud;
			// The view stays hidden until Open.
			view.SetActive(false);
			
			references = view.GetComponent<GameHudReferences>();
			references.backButton.onClick.AddListener(BackButtonClickedHandler);
			references.pauseButton.onClick.AddListener(PauseButtonClickedHandler);
			references.startBoostFreeButton.onClick.AddListener(StartBoostFreeClickedHandler);
			references.startBoostCoinButton.onClick.AddListener(StartBoostCoinClickedHandler);
			references.startBoostAdButton.onClick.AddListener(StartBoostAdClickedHandler);
			
			appData.themeChangedEvent.AddListener(ThemeChangedHandler);
			appData.coinsChangedEvent.AddListener(CoinsChangedHandler);
			appData.coinsAddedEvent.AddListener(CoinsAddedHandler);
			appData.languageChangedEvent.AddListener(LanguageChangedHandler);
			
			AdManager.videoAvailabilityChangedEvent.AddListener(VideoAvailabilityChangedHandler);
			
			OPEN_STARTED = Animator.StringToHash("OpenStarted");
			OPEN_COMPLETED = Animator.StringToHash("OpenCompleted");
			CLOSE_STARTED = Animator.StringToHash("CloseStarted");
			CLOSE_COMPLETED = Animator.StringToHash("CloseCompleted");
			
			BUMP = Animator.StringToHash("Bump");
			SCALE = Animator.StringToHash("Scale");
			FADE = Animator.StringToHash("Fade");
			
			SMALL = Animator.StringToHash("Small");
			MEDIUM = Animator.StringToHash("Medium");
			BIG = Animator.StringToHash("Big");
			
			// Applies the current theme and language right away, because these handlers otherwise
			// run only on later changes.
			ThemeChangedHandler();
			LanguageChangedHandler();
		}
		
		public override void Open()
		{
			// Without game data, Open logs and returns, leaving isActive false so AdvanceTime does
			// nothing.
			if (gameData == null)
			{
				Debug.Log("Can not create game hud without setting game data.");
				return;
			}
			
			isActive = true;
			
			isOpening = true;
			isClosing = false;
			transitionTimer = 0.25f;
			
			// The banner shows only when it is enabled, the session count is past the threshold
			// and ads are not removed.
			if (appData.showBanner && appData.numSessions > appData.numSessionsBeforeAd && !appData.adsRemoved)
			{
				AdManager.ShowBanner();
			}
			
			view.SetActive(true);	
			references.animator.SetTrigger(OPEN_STARTED);
			
			references.scoreText.text = gameData.scoreToShow.ToString();
			
			// Recording mode stops the animator and makes the whole group invisible.
			if (Constants.isRecording)
			{
				references.animator.enabled = false;
				references.group.alpha = 0f;
			}
			
			// The tutorial hides the gameplay widgets; the back button appears only once every
			// tutorial is finished.
			if (gameData.isTutorial)
			{
				references.tutorialTextObject.SetActive(true);
				
				references.comboEffect.enabled = false;
				references.pauseButton.gameObject.SetActive(false);
				references.lastRoundText.gameObject.SetActive(false);
				references.scoreText.gameObject.SetActive(false);
				references.bannerBg.gameObject.SetActive(false);
				references.bannerLogo.gameObject.SetActive(false);
				
				if (appData.tutorialsFinished)
				{
					references.backButton.gameObject.SetActive(true);
				}
				else
				{
					references.backButton.gameObject.SetActive(false);
				}
				
				references.coinIcon.gameObject.SetActive(false);
				references.coinText.gameObject.SetActive(false);
				
				references.startBoostRealObject.SetActive(false);
				references.startBoostTutorial.SetActive(false);
				
				references.comboAnimator.gameObject.SetActive(false);
			}
			else
			{
				references.coinIcon.gameObject.SetActive(true);
				references.comboEffect.enabled = true;
				references.pauseButton.gameObject.SetActive(true);
				references.lastRoundText.gameObject.SetActive(true);
				references.scoreText.gameObject.SetActive(true);
				references.bannerBg.gameObject.SetActive(true);
				references.bannerLogo.gameObject.SetActive(true);
				references.coinText.gameObject.SetActive(true);
				references.comboAnimator.gameObject.SetActive(true);
				
				references.backButton.gameObject.SetActive(false);
				references.tutorialTextObject.SetActive(false);
			}
			
			// This runs after the tutorial branch, so a time challenge hides the coin widgets even
			// when that branch has just enabled them.
			if (gameData.gameMode == GameMode.TIME_CHALLENGE)
			{
				references.timerObject.SetActive(true);
				
				references.coinText.gameObject.SetActive(false);
				references.coinIcon.gameObject.SetActive(false);
				
				references.flashObject.gameObject.SetActive(true);
			}
			else
			{
				references.timerObject.SetActive(false);
				
				references.flashObject.gameObject.SetActive(false);
			}
			
			this.coinScaleDelay = 0;
			references.coinText.text = appData.coins.ToString();
			
			UpdateStartBoost();
			
			CoinsChangedHandler();
			VideoAvailabilityChangedHandler();
		}
		
		/// <summary>
		/// Only starts the transition; the view stays visible until AdvanceTime runs the timer out.
		/// </summary>
		public override void Close()
		{
			isOpening = false;
			isClosing = true;
			transitionTimer = 0.25f;
			
			references.animator.SetTrigger(CLOSE_STARTED);
		}
		
		public override void AdvanceTime(float dt)
		{
			if (!isActive)
			{
				return;
			}
			
			if (isOpening)
			{
				transitionTimer -= dt;
				if (transitionTimer <= 0)
				{
					isOpening = false;
					references.animator.SetTrigger(OPEN_COMPLETED);
				}
			}
			else if (isClosing)
			{
				transitionTimer -= dt;
				if (transitionTimer <= 0)
				{
					isClosing = false;
					isActive = false;
					references.animator.SetTrigger(CLOSE_COMPLETED);
					view.SetActive(false);
					
					// The banner is hidden whenever showBanner is set, even if Open's stricter
					// check did not show it.
					if (appData.showBanner)
					{
						AdManager.HideBanner();
					}
					
					if (gameData != null)
					{
						// Only the score listener is removed here; the coin-earned listener stays
						// until SetGame replaces the game.
						gameData.scoreChangedEvent.RemoveListener(ScoreChangedHandler);
					}
					
					// Returning skips the per-frame refresh on the frame the view is hidden.
					return;
				}
			}
			
			if (gameData != null)
			{
				// While the delay runs, the coin text keeps its old value. The coin sound plays on
				// the frame the delay crosses zero, and the text update and pulse begin on the
				// next frame.
				if (coinScaleDelay > 0)
				{
					coinScaleDelay -= dt;
					if (coinScaleDelay <= 0)
					{
						SoundManager.PlaySFX(References.instance.sounds.coin[UnityEngine.Random.Range(0, References.instance.sounds.coin.Length)], .15f);
					}
				}
				else
				{
					references.coinText.text = appData.coins.ToString();
					if (coinScaleTimer > 0)
					{
						coinScaleTimer -= dt;
						// d goes from 0 to 1 as the timer runs from 0.5 to 0. Over the first 20%
						// the scale grows to 1.22, and over the rest it shrinks back to 1. For
						// example, a timer of 0.45 gives d 0.1, then 0.5, so s is 1.11; a timer of
						// 0.2 gives d 0.6, then 0.5, so s is 1.22 - 0.11 = 1.11.
						float d = 1 - (coinScaleTimer/COIN_SCALE_DURATION);
						float s = 1f, id = 0.2f, a = .22f;
						if (d < id)
						{
							d /= id;
							s = 1 + a * d;
						}
						else
						{
							d = (d-id)/(1f-id);
							s = 1+a - (a * d);
						}
						
						references.coinIcon.gameObject.transform.localScale = new Vector3(s,s,1f);
					}
					else
					{
						references.coinIcon.gameObject.transform.localScale = Vector3.one;
					}
				}
				
				
				// Until the start-boost tutorial is done, its tutorial panel shows instead. After
				// that, the real panel appears only if the player can afford it or a video is
				// available.
				if (IsAvailableToShowStartBoost())
				{
					if (!appData.tutorialStartBoostCompleted)
					{
						references.startBoostTutorial.SetActive(true);
						references.startBoostRealObject.SetActive(false);
					}
					else
					{
						references.startBoostTutorial.SetActive(false);
						
			            bool hasEnoughCoins = appController.HasCoins(appData.startBoostCost);
			            bool isVideoAvailable = AdManager.isVideoAvailable;
						
						if (hasEnoughCoins || isVideoAvailable)
						{
							references.startBoostRealObject.SetActive(true);
							
							// The panel is dimmed to 15% alpha while a piece is selected.
							if (gameData.selectedPiece != null)
							{
								references.startBoostRealCanvas.alpha = .15f;
							}
							else
							{
								references.startBoostRealCanvas.alpha = 1f;
							}
							
							// With the ad button shown, the panel sits at x 225; without it, the
							// panel moves to x 350.
							if (isVideoAvailable)
							{
								references.startBoostAdButton.gameObject.SetActive(true);
								references.startBoostRealObjectRect.anchoredPosition = new Vector2(225, references.startBoostRealObjectRect.anchoredPosition.y);
							}
							else
							{
								references.startBoostAdButton.gameObject.SetActive(false);
								references.startBoostRealObjectRect.anchoredPosition = new Vector2(350, references.startBoostRealObjectRect.anchoredPosition.y);
							}
							
							if (hasEnoughCoins)
							{
								references.startBoostCoinsCostText.color = Color.white;
							}
							else
							{
								references.startBoostCoinsCostText.color = appData.theme.notEnoughCoinsColor;
							}
						}
						else
						{
							references.startBoostRealObject.SetActive(false);
						}
					}
				}
				else
				{
					references.startBoostTutorial.SetActive(false);
					references.startBoostRealObject.SetActive(false);
				}
				
				
				// The font size is 60 + 5 × multiplier, capped at 80, and the multiplier tag is 15
				// smaller. For example, 120 points at multiplier 3 gives size 75 and the text
				// "120<size=60> x3</size>". A multiplier of 1 shows only the points.
				if (!gameData.isTutorial && gameData.showComboTimer > 0 && gameData.pointsEarnedLastRound > 0)
				{
					references.comboEffect.gameObject.SetActive(true);
					int fs = Mathf.Min(80, (int)(60+5f*gameData.multiplier));
					string str = string.Empty;
					str += gameData.pointsEarnedLastRound.ToString();
					if (gameData.multiplier > 1)
					{
						str += "<size=" + (fs-15).ToString() + "> x" + ((int)gameData.multiplier).ToString() + "</size>";
					}
					
					references.lastRoundText.fontSize = fs;
					references.lastRoundText.text = str;
				}
				else
				{
					references.lastRoundText.text = string.Empty;
					references.comboEffect.gameObject.SetActive(false);
				}
				
				// The trigger fires on every frame the flag is set: a bump at multiplier 1 and a
				// scale otherwise.
				if (!gameData.isTutorial && gameData.comboJustChanged)
				{
					if (gameData.multiplier == 1)
					{
						references.lastRoundAnimator.SetTrigger(BUMP);
					}
					else
					{
						references.lastRoundAnimator.SetTrigger(SCALE);
					}
				}
				
				// Unlike the other combo triggers, the fade trigger fires in tutorials too.
				if (gameData.comboFadeOut)
				{
					references.lastRoundAnimator.SetTrigger(FADE);
				}
				
				// Banner tiers: a multiplier above 2 up to 4 is small, up to 6 is medium and above
				// 6 is big; 2 or less shows no banner.
				if (!gameData.isTutorial && gameData.comboStartsFading)
				{
					if (gameData.multiplier > 2)
					{
						if (gameData.multiplier <= 4)
						{
							references.comboAnimator.SetTrigger(SMALL);
							references.comboText.text = Constants.COMBO_TEXT + gameData.multiplier.ToString();
						}
						else if (gameData.multiplier <= 6)
						{
							references.comboAnimator.SetTrigger(MEDIUM);
							references.comboText.text = Constants.COMBO_TEXT + gameData.multiplier.ToString();
						}
						else
						{
							references.comboAnimator.SetTrigger(BIG);
							references.comboText.text = Constants.COMBO_TEXT + gameData.multiplier.ToString();
						}
					}
				}
				
				if (gameData.isTutorial)
				{
					if (gameData.state == GameState.ENDING || gameData.state == GameState.ENDED)
					{
						// The timer grows at 4 × dt, so the text reaches zero alpha after about
						// 0.25 seconds; Color.Lerp clamps t at 1. Otherwise the color eases back
						// toward textColor.
						tutorialTextColorFadeTimer += dt * 4;
						references.tutorialText.color = Color.Lerp(textColor, new Color(textColor.r, textColor.g, textColor.b, 0), tutorialTextColorFadeTimer);
					}
					else
					{
						tutorialTextColorFadeTimer = 0;
						references.tutorialText.color = Color.Lerp(references.tutorialText.color, textColor, dt * 4);
					}
				}
				
				references.scoreText.text = gameData.scoreToShow.ToString();
				
				if (gameData.gameMode == GameMode.TIME_CHALLENGE)
				{
					references.timerText.text = ConvertDurationToText(gameData.timeLeft);
					if (gameData.timeLeft > 8f)
					{
						references.flashObject.color = new Color(1,1,1,0f);
					}
					else
					{
						// The fractional second is mapped to -1..1, and Lerp clamps negative
						// values to 0. The flash therefore shows only in the upper half of each
						// second: 7.99 gives about 0.98, 7.75 gives 0.5 and 7.3 gives 0.
						float oAlphaPerc = ((gameData.timeLeft - (int)gameData.timeLeft) - 0.5f) * 2f;
						references.flashObject.color = Color.Lerp(new Color(1,1,1,0f), themeColorFlash, oAlphaPerc);
					}
				}
			}
		}
		
		private void ScoreChangedHandler()
		{
		}
		
		private void PauseButtonClickedHandler()
		{
			// Pausing is also refused while the game is ending or falling; with no current game,
			// the popup still opens.
			if (appData.currentGameData != null)
			{
				// Don't allow to pause when booster still running
				if (appData.currentGameData.isStartBoosting || appData.currentGameData.state == GameState.ENDING || appData.currentGameData.state == GameState.FALLING)
				{
					return;
				}
			}
			
			appController.OpenPopup(PopupType.PAUSE);
			SoundManager.PlaySFX(References.instance.sounds.settings);
		}
		
		private void BackButtonClickedHandler()
		{		
			// isTest is read before CloseGame runs. Test games return to the editor and all others
			// to the main menu.
			bool gameTest = gameData.isTest;
			appController.CloseGame();
			
			if (gameTest)
			{
				appController.ChangeScreen(ScreenType.EDITOR);
			}
			else
			{
				appController.ChangeScreen(ScreenType.MAIN_MENU);
			}
			
			SoundManager.PlaySFX(References.instance.sounds.back);
		}
		
		// EVENT HANDLERS ==========================================================================================================================
		public void ThemeChangedHandler()
		{
			Theme theme = appData.theme;
			references.backButton.image.sprite = theme.home;
			references.pauseButton.image.sprite = theme.pause;
			references.scoreText.color = theme.gameScoreColor;
			references.lastRoundText.color = theme.comboScoreColor;
			references.comboEffect.sprite = theme.comboGlow;
			references.bannerBg.color = theme.placeholderBannerBgColor;
			references.bannerLogo.sprite = theme.placeholderBannerSprite;
			references.coinText.color = theme.coinTextColor;
			references.timerIcon.color = theme.timerColor;
			references.timerText.color = theme.timerColor;
			
			// The flash and tutorial text colors are cached here because AdvanceTime reads them
			// every frame.
			themeColorFlash = theme.flashColor;
			
			textColor = appData.theme.tutorialTextColor;
		}
		
		/// <summary>
		/// The start-boost panel's visibility is recomputed every frame in AdvanceTime from coins
		/// and video availability.
		/// </summary>
		public void CoinsChangedHandler()
		{
			UpdateStartBoost();
		}
		
		public void UpdateStartBoost()
		{
		}
		
		public void StartBoostFreeClickedHandler()
		{
			// Boost clicks reach the app controller only while a game controller exists; otherwise
			// they are ignored.
			if (appController.gameController != null)
			{
				appController.TryActivatingStartBoostForFree();
			}
		}
		
		public void StartBoostCoinClickedHandler()
		{
			if (appController.gameController != null)
			{
				appController.TryActivatingStartBoostWithCoins();
			}
		}
		
		public void StartBoostAdClickedHandler()
		{
			if (appController.gameController != null)
			{
				appController.TryActivatingStartBoostWithAd();
			}
		}
		
		public void VideoAvailabilityChangedHandler()
		{
			UpdateStartBoost();
		}
		
		public void CoinsAddedHandler()
		{
			// Queues the coin feedback: a 1 second delay, then a 0.5 second pulse.
			coinScaleTimer = COIN_SCALE_DURATION;
			coinScaleDelay = 1f;
		}
		
		public void CoinEarnedHandler()
		{
			GameObject go = GameObject.Instantiate(References.instance.earnCoinsAnimPrefab);
			// With worldPositionStays set to false, the instance keeps its prefab-local layout
			// under the HUD root.
			go.transform.SetParent(references.gameObject.transform, false);
		}
		
		public bool IsAvailableToShowStartBoost()
		{
			// The start boost is offered only in standard mode, outside tutorials, before any
			// piece is played, past the session threshold and with a high score above 500.
			return gameData.gameMode == GameMode.STANDARD && !gameData.isTutorial && gameData.piecesPlayed <= 0 && appData.numSessions > appData.numSessionsBeforeAd && appData.highScore > 500;
		}
		
		/// <summary>
		/// Above 10, whole seconds are floored, so 12.7 gives "12". At 0.1 or less the result is
		/// "0.0". Otherwise the value is truncated to one decimal, so 3.46 gives "3.4". Whole
		/// values get ".0" appended because float ToString drops it, so 10 gives "10.0". The 0.01
		/// tolerance absorbs float error from the floor and divide.
		/// </summary>
		public string ConvertDurationToText(float left)
		{
			if (left > 10)
				return Mathf.FloorToInt(left).ToString();
			
			if (left <= .1f)
				return "0.0";
			
			left = Mathf.Floor(left*10f)/10f;
			float diff = left - Mathf.Floor(left);
			if (diff < .01f)
				return left.ToString()+".0";
			else
				return left.ToString();
		}
		
		public void LanguageChangedHandler()
		{
			// Text is uppercased with the app's culture rather than the thread's.
			references.startBoostTutorialText.text = LM.Get("K_START_BOOST_TUTORIAL_DESCRIPTION").ToUpper(appData.cultureInfo);
			references.startBoostFreePriceText.text = LM.Get("K_START_BOOST_FREE").ToUpper(appData.cultureInfo);
		}
	}
}
