/*
 * Runs the in-game pause menu. Initialize binds the prefab view, wires its six buttons and follows
 * theme changes. Open and Close only set a starting pose and a timer, which AdvanceTime then plays
 * out through shared animation curves. Open and Close each clear the other's flag, so isOpening
 * and isClosing are never both set. The view is hidden only when a close finishes.
 */
using UnityEngine;
using datas;
using references;
using UnityEngine.UI;

namespace views.ui
{
    public class PausePopup : Popup
    {
        /// <summary>
        /// Length in seconds of both the open and the close animation; AdvanceTime divides the
        /// remaining timer by it to get curve progress.
        /// </summary>
        public static float TRANSITION_DURATION = 0.25f;
        public PauseReferences references;
        public GameObject view;
        public bool isOpening;
        public bool isClosing;
        public float transitionTimer;

        public override void Initialize(AppController appController, AppData appData)
        {
            this.appController = appController;
            this.appData = appData;

            view = References.instance.pausePopup;
            references = view.GetComponent<PauseReferences>();

            references.closeButton.onClick.AddListener(CloseClickedHandler);
            references.soundButton.onClick.AddListener(SoundClickedHandler);
            references.musicButton.onClick.AddListener(MusicClickedHandler);
            references.restartButton.onClick.AddListener(RestartClickedHandler);
            references.themeButton.onClick.AddListener(ThemeClickedHandler);
            references.homeButton.onClick.AddListener(HomeClickedHandler);

            view.SetActive(false);
            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            // Applies the theme that is already active, so the view is styled before any later
            // themeChangedEvent fires.
            ThemeChangedHandler();
        }

        public override void Open()
        {
            isClosing = false;
            isOpening = true;

            transitionTimer = TRANSITION_DURATION;

            // Start fully transparent and at zero scale, so nothing shows at full size on the
            // frame the view becomes active before AdvanceTime runs.
            references.blackCurtainGroup.alpha = 0;
            references.panelGroup.alpha = 0;
            references.panelGroup.transform.localScale = Vector3.zero;

            view.SetActive(true);
            // Mute state can change while the popup is hidden, so the icons are refreshed on every
            // open.
            UpdateMuteInformation();
        }

        public override void Close()
        {
            isOpening = false;
            isClosing = true;

            transitionTimer = TRANSITION_DURATION;

            // Close always starts from the fully shown pose, so a close that interrupts an opening
            // jumps to full alpha and scale before fading out.
            references.blackCurtainGroup.alpha = 1;
            references.panelGroup.alpha = 1;
            references.panelGroup.transform.localScale = Vector3.one;
        }

        public override void AdvanceTime(float dt)
        {
            if (isOpening == true)
            {
                transitionTimer -= dt;
                if (transitionTimer <= 0)
                {
                    isOpening = false;
                }
                // Progress from 0 to 1. With dt 0.05 the first tick leaves 0.20 seconds, giving t
                // = 1 - 0.20/0.25 = 0.2. The final tick can overshoot: a timer of -0.01 gives t =
                // 1.04.
                float t = 1 - (transitionTimer / TRANSITION_DURATION);

                // While opening, the curtain and the panel use separate alpha curves; while
                // closing they share one.
                float scale = References.instance.popupOpenBGScaleCurve.Evaluate(t);
                float alpha = References.instance.popupOpenBGAlphaCurve.Evaluate(t);
                float alphaBG = References.instance.popupOpenCurtainAlphaCurve.Evaluate(t);

                references.blackCurtainGroup.alpha = alphaBG;
                references.panelGroup.alpha = alpha;
                references.panelGroup.transform.localScale = new Vector3(scale, scale, 1);
            }
            else if (isClosing == true)
            {

                transitionTimer -= dt;
                if (transitionTimer <= 0)
                {
                    isClosing = false;
                    // The view is switched off on the tick the timer runs out, yet that tick's
                    // curve values are still written below.
                    view.SetActive(false);
                }
                float t = 1 - (transitionTimer / TRANSITION_DURATION);

                float scale = References.instance.popupCloseBGScaleCurve.Evaluate(t);
                float alpha = References.instance.popupCloseAlphaCurve.Evaluate(t);

                references.blackCurtainGroup.alpha = alpha;
                references.panelGroup.alpha = alpha;
                references.panelGroup.transform.localScale = new Vector3(scale, scale, 1);
            }
        }

        public void CloseClickedHandler()
        {
            appController.ClosePopup(PopupType.PAUSE);
        }

        public void SoundClickedHandler()
        {
            appController.ToggleSoundMute();
            UpdateMuteInformation();
        }

        public void MusicClickedHandler()
        {
            appController.ToggleMusicMute();
            UpdateMuteInformation();
        }

        public void RestartClickedHandler()
        {
            // Closing the pause popup comes first, so it animates out whichever branch runs below.
            CloseClickedHandler();
            // If game data exists and has either no best move or a zero score, the game is cleared
            // and restarted in the same mode. Otherwise, including when there is no game data, the
            // game controller moves to ENDING. Example: score 0 restarts at once, while score 120
            // with a best move goes to ENDING.
            if (appData.currentGameData != null && (appData.currentGameData.bestMove == null || appData.currentGameData.score == 0))
            {
                if(appData.currentGameData.gameMode == GameMode.TIME_CHALLENGE)
                {
                    appController.ClearGame();
                    appController.StartTimeChallenge();
                }
                else
                {
                    appController.ClearGame();
                    appController.StartNewGame(null, true);
                }
            }
            else
            {
                appController.gameController.ChangeState(GameState.ENDING);
            }
        }

        /// <summary>
        /// The on and off sprites come from the active theme, so the result depends on both
        /// soundSettings and appData.theme.
        /// </summary>
        public void UpdateMuteInformation()
        {
            Sprite spriteSound = appData.theme.soundOn;
            if (appData.soundSettings.isSoundMuted == true)
            {
                spriteSound = appData.theme.soundOff;
            }
            references.soundButton.GetComponent<Image>().sprite = spriteSound;

            Sprite spriteMusic = appData.theme.musicOn;
            if (appData.soundSettings.isMusicMuted == true)
            {
                spriteMusic = appData.theme.musicOff;
            }
            references.musicButton.GetComponent<Image>().sprite = spriteMusic;
        }

        public void ThemeChangedHandler()
        {
            Theme theme = appData.theme;

            // Mute icons are theme sprites too, so they are redrawn along with the rest of the
            // panel.
            UpdateMuteInformation();
            references.bgBot.sprite = theme.popupBgBot;
            references.bgTop.sprite = theme.popupBgTop;
            references.bgMid.color = theme.popupBgColor;
            references.homeButton.image.sprite = theme.endScreenHome;
            references.closeButton.image.sprite = theme.closePopup;
            references.themeButton.image.sprite = theme.switchTheme;
            references.restartButton.image.sprite = theme.restart;
        }

        public void ThemeClickedHandler()
        {
            appController.ClosePopup(PopupType.PAUSE);
            appController.OpenPopup(PopupType.THEME);
            SoundManager.PlaySFX(References.instance.sounds.settings, 0.5f);
        }

        public void HomeClickedHandler()
        {
            // Order: close this popup, end the current game, then switch to the main menu screen.
            appController.ClosePopup(PopupType.PAUSE);
            appController.CloseGame();
            appController.ChangeScreen(ScreenType.MAIN_MENU);
            SoundManager.PlaySFX(References.instance.sounds.back, 1.0f);
        }
    }
}
