/*
 * Runs the options popup. Initialize binds buttons and the theme event, Open and Close set up an
 * animated transition, and AdvanceTime, called each frame, plays that transition by sampling
 * shared curves from the References singleton. The buttons toggle sound and music, start the
 * tutorial, open social pages, restore purchases or compose a support email. Sound and music icons
 * are redrawn from appData after each toggle, on open and on theme change.
 */
using System;
using datas;
using references;
using UnityEngine;
using UnityEngine.UI;

namespace views.ui
{
	public class OptionsPopup : Popup
	{
		public OptionsReferences references;
		public GameObject view;
		
		public bool isOpening = false;
		public bool isClosing = false;
		public float transitionTimer = 0f;
		
		/// <summary>
		/// Seconds for both opening and closing. Because it is static, changing it affects every
		/// instance.
		/// </summary>
		public static float TRANSITION_DURATION = 0.25f;
		
		public OptionsPopup ()
		{
		
		}
		
		public override void Initialize(AppController appController, AppData appData)
		{
			this.appController = appController;
			this.appData = appData;
			
			view = References.instance.optionsPopup;
			references = view.GetComponent<OptionsReferences>();
			
			references.closeButton.onClick.AddListener (CloseClickedHandler);
			references.soundButton.onClick.AddListener (SoundClickedHandler);
			references.musicButton.onClick.AddListener (MusicClickedHandler);
			references.tutorialButton.onClick.AddListener (TutorialClickedHandler);
			references.twitterButton.onClick.AddListener (TwitterClickedHandler);
			references.facebookButton.onClick.AddListener (FacebookClickedHandler);
			references.restoreButton.onClick.AddListener (RestoreClickedHandler);
            references.contactButton.onClick.AddListener (ContactClickedHandler);
			
			view.SetActive (false);
			
			appData.themeChangedEvent.AddListener (ThemeChangedHandler);
			ThemeChangedHandler ();
		}
		
		/// <summary>
		/// Starts fully transparent at zero scale; the first AdvanceTime frame moves it along the
		/// open curves. The restore button is hidden on every open.
		/// </summary>
		public override void Open()
		{
			isClosing = false;
			isOpening = true;
			transitionTimer = TRANSITION_DURATION;
			references.blackCurtainGroup.alpha = 0f;
			references.backgroundGroup.alpha = 0f;
			references.backgroundGroup.transform.localScale = Vector3.zero;
			references.versionText.text = "v" + appData.version;
			view.SetActive (true);	
			UpdateMuteInformation ();

			references.restoreButton.gameObject.SetActive (false);
		}
		
		/// <summary>
		/// Resets to fully shown so the close curves start from a known state. The view is
		/// deactivated only when the timer runs out.
		/// </summary>
		public override void Close()
		{
			isOpening = false;
			isClosing = true;
			transitionTimer = TRANSITION_DURATION;
			references.blackCurtainGroup.alpha = 1f;
			references.backgroundGroup.alpha = 1f;
			references.backgroundGroup.transform.localScale = Vector3.one;
		}
		
		public override void AdvanceTime(float dt)
		{
			if (isOpening)
			{
				transitionTimer -= dt;
				
				if(transitionTimer <= 0)
				{
					isOpening = false;
				}
				
				// Progress runs from 0 to 1 as the timer falls; for example, 0.1 seconds left of
				// 0.25 gives 0.6. On the frame the timer overshoots below zero, a value past 1 is
				// passed to the curves.
				float rawProgress = 1f - transitionTimer/TRANSITION_DURATION;
				float scaleProgress = References.instance.popupOpenBGScaleCurve.Evaluate(rawProgress);
				float bgAlphaProgress = References.instance.popupOpenBGAlphaCurve.Evaluate(rawProgress);
				float curtainAlphaProgress = References.instance.popupOpenCurtainAlphaCurve.Evaluate(rawProgress);
					
				references.blackCurtainGroup.alpha = curtainAlphaProgress;
				references.backgroundGroup.alpha = bgAlphaProgress;
				references.backgroundGroup.transform.localScale = new Vector3(scaleProgress, scaleProgress, 1);
			}
			
			else if (isClosing)
			{
				transitionTimer -= dt;
				
				if(transitionTimer <= 0)
				{
					isClosing = false;
					// The close curves are still applied on this final frame, after the view is
					// deactivated.
					view.SetActive (false);
				}
				
				float rawProgress = 1f - transitionTimer/TRANSITION_DURATION;
				float scaleProgress = References.instance.popupCloseBGScaleCurve.Evaluate(rawProgress);
				float alphaProgress = References.instance.popupCloseAlphaCurve.Evaluate(rawProgress);
					
				references.blackCurtainGroup.alpha = alphaProgress;
				references.backgroundGroup.alpha = alphaProgress;
				references.backgroundGroup.transform.localScale = new Vector3(scaleProgress, scaleProgress, 1);
			}
		}
		
		public void CloseClickedHandler ()
		{			
			appController.ClosePopup (PopupType.OPTIONS);
			SoundManager.PlaySFX (References.instance.sounds.back, 0.5f);
		}

		/// <summary>
		/// Redraws the icons right after toggling, since the popup gets no event for mute changes.
		/// </summary>
		public void SoundClickedHandler()
		{
			appController.ToggleSoundMute ();
			UpdateMuteInformation ();
		}

		public void MusicClickedHandler()
		{
			appController.ToggleMusicMute ();
			UpdateMuteInformation ();
		}

		/// <summary>
		/// Picks the on or off sprite for each button from the current theme, so it must re-run
		/// whenever the theme changes.
		/// </summary>
		public void UpdateMuteInformation()
		{
			Sprite newSprite = appData.theme.soundOn;

			if (appData.soundSettings.isSoundMuted)
			{
				newSprite = appData.theme.soundOff;
			}

			references.soundButton.GetComponent<Image>().sprite = newSprite;

			newSprite = appData.theme.musicOn;

			if (appData.soundSettings.isMusicMuted)
			{
				newSprite = appData.theme.musicOff;
			}

			references.musicButton.GetComponent<Image> ().sprite = newSprite;
		}

		public void TwitterClickedHandler()
		{
			Application.OpenURL ("https://twitter.com/examplepuzzlegame");
			appController.SendSocialEvent (EventNames.TWITTER_CLICKED);
		}

		public void FacebookClickedHandler()
		{
			Application.OpenURL ("https://www.facebook.com/examplepuzzlegame");
			appController.SendSocialEvent (EventNames.FACEBOOK_CLICKED);
		}

		public void ThemeChangedHandler()
		{
			Theme theme = appData.theme;
			UpdateMuteInformation ();
			references.closeButton.image.sprite = theme.closePopup;
			references.facebookButton.image.sprite = theme.facebook;
			references.twitterButton.image.sprite = theme.twitter;
			references.tutorialButton.image.sprite = theme.tutorial;
			references.versionText.color = theme.versionText;
			references.bgBot.sprite = theme.popupBgBot;
			references.bgTop.sprite = theme.popupBgTop;
			references.bgMid.color = theme.popupBgColor;
			references.restoreButton.image.sprite = theme.restore;
            references.contactButton.image.sprite = theme.contact;
		}

		/// <summary>
		/// Closes the popup, starts tutorial game 0 and switches to the game HUD, in that order.
		/// </summary>
		public void TutorialClickedHandler()
		{
			appController.ClosePopup (PopupType.OPTIONS);
			appController.StartTutorialGame (0);
			appController.ChangeScreen (ScreenType.GAME_HUD);

			SoundManager.PlaySFX (References.instance.sounds.play, 0.5f);
		}

		public void RestoreClickedHandler()
		{
			IapManager.instance.RestorePurchases ();
		}

        public void ContactClickedHandler()
        {
			// The body holds the player's PlayFab id and the app version, followed by a newline.
			string body = "id: " + PFManager.playFabId + " | version: " + Constants.version+"\n";
            Application.OpenURL("mailto:" + Constants.CONTACT_MAIL + "?subject=" + ClearUrl(Constants.CONTACT_SUBJECT) + "&body=" + ClearUrl(body));

            Debug.Log("mailto:" + Constants.CONTACT_MAIL + "?subject=" + ClearUrl(Constants.CONTACT_SUBJECT) + "&body=" + ClearUrl(body));
        }

        /// <summary>
        /// EscapeURL encodes spaces as '+', which a mailto query does not read as a space, so each
        /// '+' becomes %20. A literal '+' in the input is escaped to %2B first and is unaffected.
        /// </summary>
        private string ClearUrl(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
    }
}
