using datas;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main entry point and timing for the application.
/// </summary>
public class Main : MonoBehaviour
{
    public static bool isInitialized = false;

    [NonSerialized]
    public AppData appData = null;            //Holds all app data, like saved state and game state.
    public AppController appController;       //The global app controller. Manages app and game states and flows.
    public views.AppView appView;             //App view handles all the UI-related things and most of the assets.

    // Delegate Handlers
    private static SetUserStatisticsDelegate setUserStatisticsDelegateHandler;
    private static GetTimeChallengePlayerCountDelegate getTimeChallengePlayerCountDelegateHandler;
    private static GetStatRankingDelegate getTotalScoreStatRankingDelegateHandler;

    /// <summary>
    /// Called on the first frame for the application.
    /// </summary>
    void Start()
    {
        Application.targetFrameRate = 60; // default for mobile apps anyway.

        //Hide the background, not used in new UI.
        references.References.instance.background.SetActive(false);

        //LayerID is used for ordering images on the screen.
        LayerID.Initialize();

        // Cleared before appController.Initialize, whose callback AppInitializedHandler sets it to
        // true.
        isInitialized = false;

        // Load save file or create a new save
        SaveLoadManager.Initialize();
        appData = SaveLoadManager.Load();
        // A new save gets the current version at once, so the light-theme grant below applies only
        // to saves loaded with version 1.0 or none.
        if (appData == null)
        {
            appData = new AppData();
            appData.version = Constants.version;
            Debug.Log("App data was null, creating a new save.");
        }

        AdManager.Initialize();

        // Cleared on every start, before the screen choice below reads it.
        appData.editorEnabled = false;

        //Create an app controller instance using the available app data.
        appController = new AppController(appData);
        appController.Initialize(AppInitializedHandler);

        //LocText handles localization, which scans through the texts when they appear on screen.
        LM.Initialize(LocParser.Parse(references.References.instance.locText));

        //Change the language to the system language.
        string systemLangStr = GetSystemLanguageString();
        // Applied on every start; GetSystemLanguageString gives English for any system language it
        // does not list.
        appController.ChangeLanguage(systemLangStr);

        // eger degeri yoksa veya 1.0 ise basta bedava theme verilir
        if (appData.version == "1.0" || appData.version == String.Empty || appData.version == null)
        {
            // Bumped with the grant, so once the save is written with the new version this branch
            // no longer runs for it.
            appData.version = Constants.version;
            appController.UnlockTheme(ThemeType.LIGHT, false);
            Debug.Log("App was loaded before, rewarding the light theme.");
        }

        IapManager.Initialize(appController, appData);

        //App view handles all the screens and basically ties all the manager classes together to create the UI.
        appView = new views.AppView(appData, appController);
        appView.Create();

        appController.UnlockTheme(ThemeType.DARK, false);

        SoundManager.Initialize();
        if (!Constants.isRecording)
        {
            // Music is not started while recording, but the mute settings are still applied.
            SoundManager.PlayMusic(appData.theme.music);
        }
        SoundManager.SetMute(appData.soundSettings.isSoundMuted, appData.soundSettings.isMusicMuted);

        //If the editor is enabled, switch screens to the editor screen.
        if (appData.editorEnabled)
        {
            appController.ChangeScreen(views.ui.ScreenType.EDITOR);
        }
        else
        {
            //Otherwise check if tutorials are finished and determine the proper screen to show.
            if (appData.tutorialsFinished)
            {
                //Show main menu if tutorials are done.
                appController.ChangeScreen(views.ui.ScreenType.MAIN_MENU);
            }
            else
            {
                //Start the first tutorial if none were done before.
                appController.StartTutorialGame(0);
            }
        }

        //If the FPS is debugging, show FPS, otherwise hide it.
        if (Constants.isDebugging)
        {
            references.References.instance.fpsDisplay.gameObject.SetActive(true);
        }
        else
        {
            references.References.instance.fpsDisplay.gameObject.SetActive(false);
        }

        // Supersonic ads SDK
        Supersonic.Agent.validateIntegration();
    }

    //-------------
    // Delegate Handlers

    public void AppInitializedHandler(bool result)
    {
        //Signal other scripts the app is initialized.
        isInitialized = true;
    }

    /// <summary>
    /// Called on every frame.
    /// </summary>
    void Update()
    {
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.C))
        {
            appController.ChooseNextTheme();
        }

        // manuel olarak PF test etmek icin
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.P))
        {
            List<string> statNames = new List<string>();
            statNames.Add(StatisticNames.TIME_CHALLENGE);

            List<int> stats = new List<int>();
            // The integer Range excludes its upper bound, so the test score is 50 to 99.
            stats.Add(UnityEngine.Random.Range(50, 100));

            // Each call in the chain runs only after the one before it reports success; the final
            // ranking is not used.
            PFManager.SetUserStatistics(statNames, stats, (result1) =>
            {
                if (result1)
                {
                    PFManager.GetTimeChallengeDailyPlayerCount((result2, numPlayers) =>
                    {
                        if (result2)
                        {
                            PFManager.GetRankingInStatistics(StatisticNames.TIME_CHALLENGE, (result3, ranking) =>
                            {
                                if (result3)
                                {
                                }

                            });
                        }
                    });
                }
            });
        }

        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.O))
        {
        }

        //Fast forward or slow down the game
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.RightArrow))
        {
            // Clamped to the table: at 8x RightArrow stays at 8x, and at 0.1x LeftArrow stays at
            // 0.1x.
            Constants.timeMulIndex = Mathf.Min(Constants.timeMultiplierTable.Length - 1, Constants.timeMulIndex + 1);
            Constants.timeMultiplier = Constants.timeMultiplierTable[Constants.timeMulIndex];
        }
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.LeftArrow))
        {
            Constants.timeMulIndex = Mathf.Max(0, Constants.timeMulIndex - 1);
            Constants.timeMultiplier = Constants.timeMultiplierTable[Constants.timeMulIndex];
        }
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.UpArrow))
        {
            // Index 4 is the 1f entry, normal speed.
            Constants.timeMulIndex = 4;
            Constants.timeMultiplier = Constants.timeMultiplierTable[Constants.timeMulIndex];
        }

        //Reward coins for tests
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.Alpha1))
        {
            appController.AddCoins(200);
        }
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.Alpha2))
        {
            appController.ReduceCoins(50);
        }

        //Calculate deltaTime with our own calculation, because we might slow down or speed up time.
        float dt = (1.0f / 60.0f);
        // Game time steps a fixed 1/60 s per frame, not Time.deltaTime, so at 30 real fps the game
        // runs at half speed; at 0.25x a frame advances about 0.0042 s.
        dt *= Constants.timeMultiplier;

        //Advance music time.
        SoundManager.AdvanceTime(dt);

        //Autoplay and other cheats are checked here first.
        if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.Space))
        {
            //Toggle autoplay.
            Constants.autoPlayIsOn = !Constants.autoPlayIsOn;
        }
        else if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.F))
        {
            if (appController.gameController != null && appData.currentGameData != null)
            {
            }
        }
        else if (Constants.cheatEnabled && Input.GetKeyUp(KeyCode.X))
        {
            // X is handled only when neither Space nor F was released in the same frame.
            NextLanguage();
        }

        //Call update while autoplay has been turned on.
        if (Constants.autoPlayIsOn)
        {
            //Stress test
            for (int i = 0; i < 100; i++)
            {
                // Each step advances the full dt, so at 1x autoplay runs about 1.67 s of game
                // logic a frame, while music and the view still advance once.
                CallUpdate(dt);
            }
        }
        else
        {
            //Call update
            CallUpdate(dt);
        }

        // Not gated by cheats: on Android the back button arrives as Escape.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (appController != null)
            {
                //If most popular popup is opened, close it.
                if (appData.HasActivePopup())
                {
                    // One press closes the active popup and nothing else; the screen is left
                    // unchanged.
                    appController.ClosePopup(appData.GetActivePopup());
                }
                else // If no popups are opened, determine the screen and act accordingly.
                {
                    if (appData.currentScreen == views.ui.ScreenType.MAIN_MENU)
                    {
                        Application.Quit();
                    }
                    else if (appData.currentScreen == views.ui.ScreenType.GAME_HUD)
                    {
                        //In game screen, clicking back while the game is in progress closes the game.

                        if (appData.currentGameData != null && appData.currentGameData.state != GameState.ENDED && appData.currentGameData.state != GameState.ENDING && appData.currentGameData.state != GameState.FALLING)
                        {
                            // Back is ignored while the game is ENDING, FALLING or ENDED;
                            // otherwise the game is stabilized, closed and then the main menu
                            // shown, in that order.
                            appController.gameController.StabilizeGame();
                            appController.CloseGame();

                            //Close game HUD screen and show the main menu.
                            appController.ChangeScreen(views.ui.ScreenType.MAIN_MENU);
                        }
                    }
                    else if (appData.currentScreen == views.ui.ScreenType.END_SCREEN)
                    {
                        // The finished game is cleared before the main menu is shown.
                        appController.ClearOldGame();
                        appController.ChangeScreen(views.ui.ScreenType.MAIN_MENU);
                    }
                }
            }
        }

        //This is the last update to be called, because the other scripts prepare the items that need to be shown.
        //These have to be shown at last, or they would look inconsistently placed on background or other UI items.
        appView.AdvanceTime(dt);
    }

    /// <summary>
    /// This function is needed for stress/replay testing.
    /// </summary>
    public void CallUpdate(float dt)
    {
        appController.AdvanceTime(dt);

        //Autoplay calls the game controller to play the move automatically if the game has been set into autoplay.
        if (Constants.autoPlayIsOn && appController.gameController.gameData != null && appController.gameController.gameData.state == GameState.WAITING)
        {
            // Checked after every step, so in the 100-step loop a move can be played each time the
            // game is back in WAITING.
            appController.gameController.PlayMoveAutomatically();
        }
    }

    /// <summary>
    /// Unlisted system languages give English; all three Chinese variants map to ZH.
    /// </summary>
    public string GetSystemLanguageString()
    {
        string languageStr = LanguageID.EN;
        SystemLanguage systemlanguage = Application.systemLanguage;
        switch (systemlanguage)
        {
            case SystemLanguage.English:
                languageStr = LanguageID.EN;
                break;
            case SystemLanguage.Turkish: 
                languageStr = LanguageID.TR;
                break;
            case SystemLanguage.German: 
                languageStr = LanguageID.DE;
                break;
            case SystemLanguage.French: 
                languageStr = LanguageID.FR;
                break;
            case SystemLanguage.Spanish: 
                languageStr = LanguageID.ES;
                break;
            case SystemLanguage.Italian: 
                languageStr = LanguageID.IT;
                break;
            case SystemLanguage.Portuguese: 
                languageStr = LanguageID.PT;
                break;
            case SystemLanguage.Russian: 
                languageStr = LanguageID.RU;
                break;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional: 
                languageStr = LanguageID.ZH;
                break;
            case SystemLanguage.Japanese: 
                languageStr = LanguageID.JP;
                break;
            case SystemLanguage.Korean: 
                languageStr = LanguageID.KR;
                break;
        }
        return languageStr;
    }

    private void OnApplicationPause(bool pause)
    {
        // Saves as the app goes to the background; nothing is done on resume.
        if(pause)
        {	// pausing
            if(appController != null)
            {
                appController.SaveApp();
            }
        }
        else
        {	// resuming:				
        }
    }

    public void NextLanguage()
    {
        // Cycle order for the X key; it need not match the column order of the localization file.
        List<string> itemList = new List<string>() {
            LanguageID.EN,
            LanguageID.DE,
            LanguageID.TR,
            LanguageID.FR,
            LanguageID.ES,
            LanguageID.IT,
            LanguageID.PT,
            LanguageID.RU,
            LanguageID.ZH,
            LanguageID.JP,
            LanguageID.KR
        };

        int currentIndex = itemList.IndexOf(appData.languageID);
        // An id missing from the list gives IndexOf -1, so the cycle restarts at English; after
        // KR, index 10, it wraps to 0.
        string nextLanguageID = itemList[(currentIndex + 1) % itemList.Count];

        appController.ChangeLanguage(nextLanguageID);
    }
}
