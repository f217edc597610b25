/*
 * Owns the app's top-level views: the constructor builds the game view and particle manager, then
 * Create builds every screen and popup, hooks them to AppData events and applies the current
 * theme. After that, changes flow in through those events: screen changes close the active screen
 * and open the one named by appData.currentScreen, popup events open or close the popup whose data
 * matches, and game start, continue, complete and close events attach or detach the game view and
 * HUD. AdvanceTime forwards frame time to the managed views, and Remove unhooks the same eight
 * listeners Create added.
 */
using System.Collections.Generic;
using datas;
using references;
using UnityEngine;
using UnityEngine.Events;
using views.ui;

namespace views {
    public class AppView : View {

        // external
        public AppData appData;
        public AppController appController;

		// internal view objects that we manage internally
		public GameView gameView;
		
		/// <summary>
		/// The one screen currently opened by this class, or null; OpenScreen and CloseActiveScreen
		/// keep at most one assigned.
		/// </summary>
		public GameScreen activeScreen;

        public MainMenuScreen mainMenuScreen;
        public GameHudScreen gameHudScreen;
		public EndScreen endScreen;
        public TCEndScreen tcEndScreen;
        /// <summary>
        /// Only built when appData.editorEnabled is true during Create, so it stays null otherwise.
        /// </summary>
        public EditorScreen editorScreen;

        public PausePopup pausePopup;
        public OptionsPopup optionsPopup;
        public ThemeSelectionPopup themePopup;
        public PurchasePopup purchasePopup;
        public RemoveAdsPopup removeAdsPopup;
        public PeekThemePopup peekThemePopup;
        public UnlockModePopup unlockModePopup;

        // managed
        public List<Popup> popups;

        public SpriteRenderer backgroundRenderer;

        public ParticleViewManager particleViewManager;


        public SpriteRenderer bgBottomRenderer;

        // the constructor takes all the data I need to initialize
        // creates instances of all the views it manages, but does not create them
        
		public AppView(AppData appData, AppController appController){
			
			this.appData = appData;
			this.appController = appController;
			
			// Only the object is made here; its scene objects are built later by gameView.Create
			// when a game starts or continues.
			gameView = new GameView();
			gameView.gameController = appController.gameController;

            popups = new List<Popup>();

            // Unlike the screens, the particle view manager is created immediately, and its root
            // object is named UIParticles.
            particleViewManager = new ParticleViewManager();
            particleViewManager.SetData(appData.particleManagerData);
            particleViewManager.Create();
            particleViewManager.view.transform.name = "UIParticles";
        }
		
        /// <summary>
        /// Closes the current screen, picks the screen field for the type and opens it. NONE or any
        /// other unlisted type throws ArgumentOutOfRangeException after the old screen has already
        /// closed.
        /// </summary>
        private void OpenScreen(ScreenType type) {

            // close active screen first
			CloseActiveScreen();

            switch(type) {
				case ScreenType.MAIN_MENU:
					activeScreen = mainMenuScreen;
					break;
				case ScreenType.GAME_HUD:
					activeScreen = gameHudScreen;
					
					// Rebinds the game view to appData.currentGameData; unlike the game start
					// handlers it does not call gameView.Create.
					gameView.SetGame(appData, appData.currentGameData, appController.gameController);
					break;
				case ScreenType.EDITOR:
					activeScreen = editorScreen;
					break;
                case ScreenType.END_SCREEN:
                    activeScreen = endScreen;
                    break;
                case ScreenType.TC_END_SCREEN:
                    activeScreen = tcEndScreen;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("type");
            }

            activeScreen.Open();

        }

        /// <summary>
        /// Does nothing when no screen is open; otherwise closes it and clears the reference, so a
        /// second call is a no-op.
        /// </summary>
        private void CloseActiveScreen(){

            if (activeScreen == null) {
                return;
            }

            activeScreen.Close();
			activeScreen = null;
        }


        // creates all the screens and popups
        public override void Create(){

            // Screens are built and initialized first; the editor screen only when
            // appData.editorEnabled.
            mainMenuScreen = new MainMenuScreen();
            mainMenuScreen.Initialize(appController, appData);

            gameHudScreen = new GameHudScreen();
            gameHudScreen.Initialize(appController, appData);

            endScreen = new EndScreen();
            endScreen.Initialize(appController, appData);

            tcEndScreen = new TCEndScreen();
            tcEndScreen.Initialize(appController, appData);

			if(appData.editorEnabled){
				editorScreen = new EditorScreen();
				
				editorScreen.Initialize(appController, appData);
			}
			
			// These lookups must happen before ThemeChangedHandler at the end of Create, which
			// writes sprites to both renderers.
			backgroundRenderer = References.instance.background.GetComponent<SpriteRenderer>();
			bgBottomRenderer = References.instance.bgBottom.GetComponent<SpriteRenderer>();

            // popups
            pausePopup = new PausePopup();
            // Each popup gets its PopupData from the controller before Initialize; that reference
            // is what GetPopupView later matches against the data carried by popup events.
            pausePopup.popupData = appController.GetPopupData(PopupType.PAUSE);
            pausePopup.Initialize(appController, appData);

            optionsPopup = new OptionsPopup();
            optionsPopup.popupData = appController.GetPopupData(PopupType.OPTIONS);
            optionsPopup.Initialize(appController, appData);

            themePopup = new ThemeSelectionPopup();
            themePopup.popupData = appController.GetPopupData(PopupType.THEME);
            themePopup.Initialize(appController, appData);

            purchasePopup = new PurchasePopup();
            purchasePopup.popupData = appController.GetPopupData(PopupType.PURCHASING);
            purchasePopup.Initialize(appController, appData);

            removeAdsPopup = new RemoveAdsPopup();
            removeAdsPopup.popupData = appController.GetPopupData(PopupType.REMOVE_ADS);
            removeAdsPopup.Initialize(appController, appData);

            peekThemePopup = new PeekThemePopup();
            peekThemePopup.popupData = appController.GetPopupData(PopupType.PEEK_THEME);
            peekThemePopup.Initialize(appController, appData);

            unlockModePopup = new UnlockModePopup();
            unlockModePopup.popupData = appController.GetPopupData(PopupType.UNLOCK_MODE);
            unlockModePopup.Initialize(appController, appData);

            // A popup left out of this list would not be found by GetPopupView and would get no
            // frame updates.
            popups.Add(pausePopup);
            popups.Add(optionsPopup);
            popups.Add(themePopup);
            popups.Add(peekThemePopup);
            popups.Add(purchasePopup);
            popups.Add(removeAdsPopup);
            popups.Add(unlockModePopup);

            // Listeners are added after every view exists because the handlers use the HUD, game
            // view, popups and renderers.
            appData.gameStartedEvent.AddListener(GameStartedHandler);

            appData.gameClosedEvent.AddListener(GameClosedHandler);

            appData.gameContinuedEvent.AddListener(GameContinuedHandler);

            appData.gameCompletedEvent.AddListener(GameCompletedHandler);

            appData.screenChangedEvent.AddListener(ScreenChangedListener);

            appData.popupOpenedEvent.AddListener(PopupOpenedHandler);

            appData.popupClosedEvent.AddListener(PopupClosedHandler);

            appData.themeChangedEvent.AddListener(ThemeChangedHandler);

            // Applies the theme already in appData right away instead of waiting for the next
            // themeChangedEvent.
            ThemeChangedHandler();
						
		}

        /// <summary>
        /// Removes exactly the listeners Create added; it does not close screens or popups or
        /// destroy any views.
        /// </summary>
        public override void Remove() {
            appData.gameStartedEvent.RemoveListener(GameStartedHandler);
            appData.gameClosedEvent.RemoveListener(GameClosedHandler);
            appData.gameContinuedEvent.RemoveListener(GameContinuedHandler);
            appData.gameCompletedEvent.RemoveListener(GameCompletedHandler);
            appData.screenChangedEvent.RemoveListener(ScreenChangedListener);
            appData.popupOpenedEvent.RemoveListener(PopupOpenedHandler);
            appData.popupClosedEvent.RemoveListener(PopupClosedHandler);
            appData.themeChangedEvent.RemoveListener(ThemeChangedHandler);
        }

        // we pass our time to every view we manage
        public override void AdvanceTime(float dt){

            // Every screen is advanced whether open or not, except the editor screen, which gets
            // no time; popups follow in list order.
            gameView.AdvanceTime(dt);

            particleViewManager.AdvanceTime(dt);

            mainMenuScreen.AdvanceTime(dt);
            gameHudScreen.AdvanceTime(dt);
            endScreen.AdvanceTime(dt);
            tcEndScreen.AdvanceTime(dt);

            for (int i = 0, len = popups.Count; i < len; i++) {
                popups[i].AdvanceTime(dt);
            }
        }

        /// <summary>
        /// Points the HUD and game view at the new game, then builds the game view's objects;
        /// GameContinuedHandler repeats the same steps for a resumed game.
        /// </summary>
        private void GameStartedHandler(GameData gameData) {
            gameHudScreen.SetGame(gameData);
			
			gameView.SetGame(appData, gameData, appController.gameController);
			
			// creates the game view
			gameView.Create();
        }

        private void GameContinuedHandler(GameData gameData) {

            gameHudScreen.SetGame(gameData);
			
			gameView.SetGame(appData, gameData, appController.gameController);

			// creates the game view
			gameView.Create();
        }

        /// <summary>
        /// Clears the HUD's game and removes the game view's objects; GameClosedHandler does the
        /// same.
        /// </summary>
        private void GameCompletedHandler(GameData gameData) {
            gameHudScreen.SetGame(null);
            gameView.Remove();
        }

        private void GameClosedHandler(GameData gameData) {

            gameHudScreen.SetGame(null);

            gameView.Remove();
        }

        /// <summary>
        /// Reads the target from appData.currentScreen. Closing first and returning on NONE lets
        /// NONE mean no screen without reaching OpenScreen's throw. Example: going from MAIN_MENU
        /// to GAME_HUD closes the menu here, then OpenScreen finds nothing active, binds the game
        /// view and opens the HUD.
        /// </summary>
        public void ScreenChangedListener() {

            CloseActiveScreen();

            if (appData.currentScreen == ScreenType.NONE) {
                return;
            }

            OpenScreen(appData.currentScreen);

        }

        /// <summary>
        /// The popup data must be one of the objects assigned in Create; otherwise GetPopupView
        /// returns null and Open throws NullReferenceException.
        /// </summary>
        public void PopupOpenedHandler(PopupData popupData) {
            Popup popup = GetPopupView(popupData);
            popup.Open();
        }

        public void PopupClosedHandler(PopupData popupData) {
            Popup popup = GetPopupView(popupData);
            popup.Close();
        }

        /// <summary>
        /// Linear search comparing PopupData with ==, which is reference equality unless PopupData
        /// defines its own operator; returns the first match or null.
        /// </summary>
        public Popup GetPopupView(PopupData popupData) {
            foreach (Popup popup in popups) {
                if (popup.popupData == popupData) {
                    return popup;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the background sprite to the theme's game background; the bottom strip is shown
        /// with the theme's sprite only when the theme supplies one, and hidden otherwise. The
        /// background object is switched on every call.
        /// </summary>
        public void ThemeChangedHandler() {
        	
			backgroundRenderer.sprite = appData.theme.gameBackground;

            if (appData.theme.bgBottom != null) {
                bgBottomRenderer.gameObject.SetActive(true);
                bgBottomRenderer.sprite = appData.theme.bgBottom;
            } else {
                bgBottomRenderer.gameObject.SetActive(false);
            }

            References.instance.background.SetActive(true);
        }
    }
}
