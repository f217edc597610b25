/*
 * Coordinates the whole app: it owns the shared AppData, a GameController and a
 * ParticleController, and turns user actions and service callbacks into AppData changes followed
 * by the matching AppData event. Standard games, time challenges, tutorials and test games all
 * start and end the same way: point the GameController at a GameData (or null), store it in its
 * AppData slot, raise an event, change screen and save. Startup is a chain of asynchronous
 * callbacks from Facebook init through PlayFab login, title data and account info into statistics,
 * user data and friends loading. Cloud user data is merged by keeping the larger or unlocked
 * value, and later changes to coins, themes, ad removal or high score set a flag that AdvanceTime
 * uses to push the data back once the first fetch has returned. AdvanceTime also drives particles,
 * music pitch, the start boost fast-forward and the purchasing popup.
 */
using UnityEngine;
using controllers;
using datas;
using System.Globalization;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook;
using PlayFab.ClientModels;

using PlayFab;
using views.ui;
using references;

using Newtonsoft.Json;
using UnityEngine.Purchasing;

public class AppController : Controller {

    #region Init

    /// <summary>
    /// Stored by Initialize and invoked from PFGetAccountHandler, then set to null, so later
    /// account refreshes after a user-prompted Facebook login do not call it again.
    /// </summary>
    private Action<bool> initializeCallback;

    public AppData appData;

    public GameController gameController;

    public ParticleController particleController;

    /// <summary>
    /// Seconds between background particle spawns in AdvanceParticles; AdvanceTime rewrites it on
    /// every frame that has a game, 1.5 normally and 0.75 while start boosting.
    /// </summary>
    private static float CREATE_PARTICLE_INTERVAL = 1.5f;
    /// <summary>
    /// Counts down in AdvanceParticles; a spawn happens once it drops below zero, and then it is
    /// reset to the interval. It starts at zero, so the first advance spawns at once.
    /// </summary>
    public float createParticleTimer;

    /// <summary>
    /// Seconds left before AdvanceTime calls StartOrContinueStandardGame; a call with a positive
    /// delay sets it, and zero means nothing is pending.
    /// </summary>
    public float startOrContinueDelay;

    /// <summary>
    /// Set by UserDataChangedHandler when coins, themes, ad removal or high score change;
    /// AdvanceTime uploads user data and clears it, and GetUserData clears it before fetching.
    /// </summary>
    public bool userDataChangeFlag;
    /// <summary>
    /// Becomes true when the first cloud user-data response arrives, whether it succeeded or not;
    /// until then AdvanceTime holds back uploads, so nothing is written over the cloud record
    /// before GetUserDataResultHandler has merged it.
    /// </summary>
    public bool gotUserDataOnce;

	/// <summary>
	/// The theme is resolved before any particles are made, and the four listeners at the end route
	/// every data change into the upload flag.
	/// </summary>
	public AppController(AppData appData) {

        this.appData = appData;

        gameController = new GameController();

        appData.theme = GetThemeFrom(References.instance.themes, appData.themeType);

        particleController = new ParticleController();
        particleController.SetData(appData.particleManagerData);
        // Must come after SetData and the theme lookup, because pre-warming spawns particles into
        // the controller coloured from appData.theme.
        InitializeParticles();

        appData.themeUnlockedEvent.AddListener(UserDataChangedHandler);
        appData.coinsChangedEvent.AddListener(UserDataChangedHandler);
        appData.adRemovedEvent.AddListener(UserDataChangedHandler);
        appData.highScoreChangedEvent.AddListener(UserDataChangedHandler);
    }

    #endregion

    #region Language

    /// <summary>
    /// Maps the three language IDs whose culture names differ to culture codes and passes any other
    /// ID through unchanged, so that ID must already be a valid culture name or GetCultureInfo
    /// throws CultureNotFoundException. The ID and culture are stored before languageChangedEvent,
    /// so listeners read the new values.
    /// </summary>
    public void ChangeLanguage(string languageID) {

        string cultureCode = languageID;

        if(languageID == LanguageID.ZH) {
            cultureCode = "zh-CHS";
        }
        else if(languageID == LanguageID.JP) {
            cultureCode = "ja";
        }
        else if(languageID == LanguageID.KR) {
            cultureCode = "ko";
        }

        appData.languageID = languageID;
        appData.cultureInfo = CultureInfo.GetCultureInfo(cultureCode);

        LM.SelectLanguage(languageID);
        
        appData.languageChangedEvent.Invoke();
    }

    #endregion

    #region Data Handlers

    /// <summary>
    /// Listener for the four data events wired in the constructor; it only marks data as dirty, so
    /// several changes in one frame lead to a single upload in AdvanceTime.
    /// </summary>
    public void UserDataChangedHandler() {
        userDataChangeFlag = true;
    }

    #endregion

    #region Update

    /// <summary>
    /// Per-frame driver, in this order: flush pending user data, advance the session clock, fire a
    /// delayed game start, step the game (fast-forwarded during a start boost) and the particles,
    /// then sync the purchasing popup with IapManager.isProcessing.
    /// </summary>
    public override void AdvanceTime(float dt) {

        // Uploads wait until the first cloud fetch has returned; the flag stays set meanwhile, so
        // earlier changes go out on the first frame after the fetch.
        if(userDataChangeFlag && gotUserDataOnce) {
            SetUserData();
            userDataChangeFlag = false;
        }

        // appSessionTimer is the clock that the interstitial spacing in the Complete methods
        // compares against.
        appData.appSessionTimer += dt;

        // Reaching zero or below clamps the delay to zero before the call, so the zero-delay path
        // of StartOrContinueStandardGame runs once per scheduled delay.
        if(startOrContinueDelay > 0) {
            startOrContinueDelay -= dt;
            if(startOrContinueDelay <= 0) {
                startOrContinueDelay = 0;
                StartOrContinueStandardGame();
            }
        }

        if(gameController.gameData != null) {
            // Reset on every frame that has a game, so the faster boost interval set below only
            // lasts while boosting.
            CREATE_PARTICLE_INTERVAL = 1.5f;

            if(gameController.gameData.isStartBoosting) {
                // Boost speed rises by dt per frame up to 20 and sets how many game steps run per
                // frame. For example, at a speed of 2.5, totalSteps is 3 and the loop makes up to
                // four passes, each advancing the game by dt, so the game runs about four times
                // faster.
                gameController.gameData.startBoostSpeed = Mathf.Min(20, gameController.gameData.startBoostSpeed + dt);

                // Pitch moves toward the theme's boost pitch by at most 3 units per second; the
                // other branches move it back toward 1 at the same rate.
                SoundManager.SetMusicPitch(Mathf.MoveTowards(SoundManager.musicPitch, appData.theme.startBoostPitchValue, dt * 3.0f));

                CREATE_PARTICLE_INTERVAL = 0.75f;

                int totalSteps = (int)Mathf.Ceil(gameController.gameData.startBoostSpeed);
                float remainderStepTime = gameController.gameData.startBoostSpeed - totalSteps;
                
                for(int i = 0; i < totalSteps + 1; i++) {
                    if(i == totalSteps && remainderStepTime > 0) {
                        gameController.AdvanceTime(remainderStepTime);
                    }
                    else {
                        gameController.AdvanceTime(dt);
                    }

                    // An advance can leave gameData null, so the loop stops before reading it
                    // again.
                    if(gameController.gameData == null) {
                        break;
                    }

                    // Each time the board waits for input, a move is played automatically and one
                    // piece is taken off the boost budget; at zero or below the boost ends and the
                    // loop exits.
                    if(gameController.gameData.state == GameState.WAITING) {
                        gameController.PlayMoveAutomatically();
                        gameController.gameData.startBoostPieceCounter--;
                    }

                    if(gameController.gameData.startBoostPieceCounter <= 0) {
                        gameController.gameData.isStartBoosting = false;
                    }

                    if(!gameController.gameData.isStartBoosting) {
                        break;
                    }

                    // Each pass also advances the particles by dt in the colourful style, so a
                    // boost both spawns more often and shows squares in theme block colours.
                    AdvanceParticles(dt, true);
                }
            }
            else {
                SoundManager.SetMusicPitch(Mathf.MoveTowards(SoundManager.musicPitch, 1.0f, dt * 3.0f));
                // Outside a boost the background drifts at dt times the game's particlesSpeed,
                // while the game itself steps by plain dt.
                AdvanceParticles(dt * gameController.gameData.particlesSpeed);
                gameController.AdvanceTime(dt);
            }


        }
        else {
            // With no game running, particles and pitch still update, so the menu background keeps
            // moving.
            AdvanceParticles(dt);
            SoundManager.SetMusicPitch(Mathf.MoveTowards(SoundManager.musicPitch, 1.0f, dt * 3.0f));
        }

        // The purchasing popup mirrors IapManager.isProcessing on every frame; the IsPopupOpen
        // checks avoid the warnings that OpenPopup and ClosePopup log on a repeated open or close.
        if(IapManager.isProcessing) {
            if( !IsPopupOpen(PopupType.PURCHASING) ) {
                OpenPopup( PopupType.PURCHASING );
            }
        }
        else {
            if( IsPopupOpen(PopupType.PURCHASING) ) {
                ClosePopup( PopupType.PURCHASING );
            }
        }

    }

    #endregion

    #region Game Control

    /// <summary>
    /// Drops every game slot, tutorial and time challenge included, and saves, so the next
    /// StartOrContinueStandardGame starts a fresh game.
    /// </summary>
    public void ClearGame() {
        gameController.SetGame(null, null, null);
        appData.activeGameData = null;
        appData.currentGameData = null;
        appData.timeChallengeData = null;
        appData.tutorialGameData = null;
        appData.gameCompletedEvent.Invoke( null );

        SaveApp();
    }

    /// <summary>
    /// Requires appData.activeGameData, which is read throughout before being moved to oldGameData.
    /// The analytics event goes out before numSessions is incremented and before the slot is
    /// cleared.
    /// </summary>
    public void CompleteStandardGame() {

        gameController.SetGame(null, null, null);

        if(appData.activeGameData.bestMove != null) {
            // The best move replaces the all-time combo only when none is stored or the new one
            // earned strictly more; a tie keeps the older one.
            if(appData.bestComboAllTime == null || appData.bestComboAllTime.scoreEarned < appData.activeGameData.bestMove.scoreEarned) {
                appData.bestComboAllTime = appData.activeGameData.bestMove;
            }
        }

        // Only a strictly higher score reaches SetStandardHighscore here, which stores it, updates
        // the self entry and sends it to PlayFab.
        if(appData.activeGameData.score > appData.highScore) {
            SetStandardHighscore(appData.activeGameData.score);
        }

        SendPlayStreamEvent(appData.activeGameData);

        appData.numSessions++;

        appData.oldGameData = appData.activeGameData;
        appData.activeGameData = null;
        appData.currentGameData = null;

        appData.gameCompletedEvent.Invoke( null );

        SaveApp();

        // An interstitial shows only when enabled, after more than numSessionsBeforeAd sessions,
        // when more than minSessionTimeBetweenAds seconds of session time have passed since the
        // last one, and when ads are not removed. For example, with a gap of 120, a last showing
        // at 100 and a timer at 230, 220 < 230, so it shows and the mark moves to 230.
        if(appData.showInterstitial && appData.numSessions > appData.numSessionsBeforeAd && appData.lastShownAdTimer + appData.minSessionTimeBetweenAds < appData.appSessionTimer && !appData.adsRemoved) {
            AdManager.ShowInterstitialAd();
            appData.lastShownAdTimer = appData.appSessionTimer;
        }

        ChangeScreen(ScreenType.END_SCREEN);
    }

    /// <summary>
    /// The finished challenge moves to oldGameData before the null check, so a call with no running
    /// challenge still counts a play and saves, but sends nothing.
    /// </summary>
    public void CompleteTimeChallenge() {

        gameController.SetGame(null, null, null);

        appData.oldGameData = appData.timeChallengeData;
        appData.timeChallengeData = null;
        appData.currentGameData = null;
        appData.gameCompletedEvent.Invoke( null );

        appData.numTimeChallengesPlayed++;
        
        if(appData.oldGameData != null) {
            SendPlayStreamEvent(appData.oldGameData);
            // SetTimeChallengeHighscore sends the score to PlayFab on every call, but only raises
            // the stored challenge high score when the score is strictly higher.
            SetTimeChallengeHighscore(appData.oldGameData.score);
        }

        SaveApp();

        if(appData.showInterstitial && appData.numSessions > appData.numSessionsBeforeAd && appData.lastShownAdTimer + appData.minSessionTimeBetweenAds < appData.appSessionTimer && !appData.adsRemoved) {
            AdManager.ShowInterstitialAd();
            appData.lastShownAdTimer = appData.appSessionTimer;
        }

        ChangeScreen(ScreenType.TC_END_SCREEN);
    }

    /// <summary>
    /// tutorialsCompleted records the ID of the tutorial just passed, and only until all tutorials
    /// are finished; the ID is copied before tutorialGameData is cleared because it decides the
    /// next step afterwards.
    /// </summary>
    public void CompleteTutorial() {

        if(!appData.tutorialsFinished) {
            appData.tutorialsCompleted = appData.tutorialGameData.tutorialID;
            
            SendTutorialCompleteEvent(appData.tutorialGameData);
            
            // Passing the last ID marks tutorials as finished; after that, completions no longer
            // update progress or send completion events.
            if(appData.tutorialsCompleted >= Constants.NUM_TUTORIALS - 1) {
                appData.tutorialsFinished = true;
            }
        }

        int tutorialID = appData.tutorialGameData.tutorialID;

        gameController.SetGame(null, null, null);
        appData.tutorialGameData = null;
        appData.currentGameData = null;
        appData.gameCompletedEvent.Invoke( null );

        SaveApp();

        // The last tutorial has ID NUM_TUTORIALS - 1. If there were three, finishing ID 2 returns
        // to the main menu, while finishing ID 0 starts ID 1.
        if(tutorialID >= Constants.NUM_TUTORIALS - 1) {
            ChangeScreen(ScreenType.MAIN_MENU);
        }
        else {
            StartTutorialGame(tutorialID + 1);
        }
    }

    /// <summary>
    /// The ID is read before the game data is cleared, then the same tutorial restarts, so a failed
    /// tutorial repeats until it is passed.
    /// </summary>
    public void FailTutorial() {

        int tutorialID = appData.tutorialGameData.tutorialID;

        SendTutorialFailedEvent(appData.tutorialGameData);

        gameController.SetGame(null, null, null);
        appData.tutorialGameData = null;
        appData.currentGameData = null;
        appData.gameCompletedEvent.Invoke( null );

        SaveApp();

        StartTutorialGame(tutorialID);
    }

    /// <summary>
    /// Clears only the standard slots, not tutorial or time-challenge data, and returns to the
    /// editor screen.
    /// </summary>
    public void CompleteTest() {
        gameController.SetGame(null, null, null);
        appData.activeGameData = null;
        appData.currentGameData = null;
        appData.gameCompletedEvent.Invoke( null );

        SaveApp();
        ChangeScreen(ScreenType.EDITOR);
    }

    /// <summary>
    /// Detaches the game from the controller but leaves every AppData game slot in place, so an
    /// active standard game can still be resumed later by ContinueStandardGame.
    /// </summary>
    public void CloseGame() {
        gameController.SetGame(null, null, null);
        appData.gameClosedEvent.Invoke( null );
    }

    /// <summary>
    /// Builds a tutorial from the JSON text at index id in References. The tutorial replays its own
    /// piece list: loopPieces gets a Clone() of each piece, the loop starts at index 0, and
    /// numPieces equals the piece count.
    /// </summary>
    public void StartTutorialGame(int id) {

        string gameString = GetTutorialGameString(id);
        GameData gameData = JsonConvert.DeserializeObject<GameData>(gameString);
        
        gameData.isTutorial = true;

        // Tutorials with ID 2 and above run with hideHand set.
        if(id >= 2) {
            gameData.hideHand = true;
        }

        gameData.tutorialID = id;

        gameData.shouldLoopPieces = true;
        gameData.loopPieceIndex = 0;
        gameData.loopPieces = new List<PieceData>();
        for(int i = 0; i < gameData.pieces.Count; i++) {
            gameData.loopPieces.Add(gameData.pieces[i].Clone());
        }

        gameData.numPieces = gameData.pieces.Count;
        
        gameData.matchSpeed = 0.4f;

        // Initialize runs after every tutorial field is set and before the controller receives the
        // data.
        gameData.Initialize();

        // Same start sequence as the other modes: attach, set gravity up, check for an already
        // empty board, fill the slot and currentGameData, raise the event, switch to the HUD, then
        // save.
        gameController.SetGame(this, appData, gameData);
        gameController.SetGravity(Gravity.UP);
        gameController.CheckIfAllPiecesAreRemoved();
        
        appData.tutorialGameData = gameData;
        appData.currentGameData = gameData;
        appData.gameStartedEvent.Invoke( gameData );

        ChangeScreen(ScreenType.GAME_HUD);

        SaveApp();
    }

    /// <summary>
    /// With no data given, a standard game is created from the current board settings in appData; a
    /// given GameData is used as is. Passing false for showHud keeps the current screen.
    /// </summary>
    public void StartNewGame(GameData gameData = null, bool showHud = true) {

        if(gameData == null) {
            gameData = new GameData();
            gameData.FirstTimeInitialize(GameMode.STANDARD, appData.columns, appData.rows, appData.difficulty, appData.numMatches, appData.numPieces);
        }

        gameController.SetGame(this, appData, gameData);
        gameController.SetGravity(Gravity.UP);
        gameController.CheckIfAllPiecesAreRemoved();
        
        appData.activeGameData = gameData;
        appData.currentGameData = gameData;
        appData.gameStartedEvent.Invoke( gameData );

        if(showHud) {
            ChangeScreen(ScreenType.GAME_HUD);
        }

        SaveApp();
    }

    /// <summary>
    /// Unlike the other start paths, this one also calls ApplyGravity before the empty-board check;
    /// the test game occupies the standard active slot.
    /// </summary>
    public void StartTestGame(GameData gameData) {

        gameController.SetGame(this, appData, gameData);
        gameController.SetGravity(Gravity.UP);
        gameController.ApplyGravity();
        gameController.CheckIfAllPiecesAreRemoved();

        appData.activeGameData = gameData;
        appData.currentGameData = gameData;
        appData.gameStartedEvent.Invoke( gameData );

        ChangeScreen(ScreenType.GAME_HUD);

        SaveApp();
    }

    /// <summary>
    /// Resumes the saved standard game: Initialize runs on it again and pointsEarnedLastRound is
    /// reset to zero before it is attached, and gameContinuedEvent is raised rather than
    /// gameStartedEvent.
    /// </summary>
    public void ContinueStandardGame() {

        appData.activeGameData.Initialize();
        appData.activeGameData.pointsEarnedLastRound = 0;
        appData.currentGameData = appData.activeGameData;

        gameController.SetGame(this, appData, appData.activeGameData);
        gameController.SetGravity(Gravity.UP);
        gameController.CheckIfAllPiecesAreRemoved();

        appData.gameContinuedEvent.Invoke( appData.activeGameData );

        ChangeScreen(ScreenType.GAME_HUD);

        SaveApp();
    }

    /// <summary>
    /// A positive delay only schedules the call through AdvanceTime and returns. Otherwise a new
    /// game starts when there is no active game, when its sessionTime is zero or less, or when it
    /// is a tutorial; any other active game is continued.
    /// </summary>
    public void StartOrContinueStandardGame(float delay = 0) {

        if(delay > 0) {
            startOrContinueDelay = delay;
            return;
        }

        if(appData.activeGameData == null || appData.activeGameData.sessionTime <= 0) {
            StartNewGame();
        }
        else if( appData.activeGameData.isTutorial ) {
            StartNewGame();
        }
        else {
            ContinueStandardGame();
        }
    }

    /// <summary>
    /// A time challenge always starts fresh from the current settings and uses its own slot,
    /// leaving any active standard game in place for later continuing.
    /// </summary>
    public void StartTimeChallenge() {

        GameData gameData = new GameData();
        gameData.FirstTimeInitialize(GameMode.TIME_CHALLENGE, appData.columns, appData.rows, appData.difficulty, appData.numMatches, appData.numPieces);

        gameController.SetGame(this, appData, gameData);
        gameController.SetGravity(Gravity.UP);
        gameController.CheckIfAllPiecesAreRemoved();
        
        appData.timeChallengeData = gameData;
        appData.currentGameData = gameData;
        appData.gameStartedEvent.Invoke( gameData );

        ChangeScreen(ScreenType.GAME_HUD);

        SaveApp();
    }

    #endregion

    #region Screen

    /// <summary>
    /// Does nothing when the screen is already current, so screenChangedEvent fires only on a real
    /// change.
    /// </summary>
    public void ChangeScreen(ScreenType screenType) {

        if(appData.currentScreen == screenType) { return; }

        appData.currentScreen = screenType;
        appData.screenChangedEvent.Invoke( );
    }

    #endregion

    #region Popups

    /// <summary>
    /// Popups are keyed by type: a type already in activePopups logs a warning and is skipped. The
    /// PopupData that is added comes from appData.popups, so ClosePopup later looks up and removes
    /// that same entry.
    /// </summary>
    public void OpenPopup(PopupType type) {
        bool isActive = IsPopupOpen(type);

        if(isActive) {
            Debug.LogWarning("Popup is already open.");
            return;
        }

        PopupData popupData = GetPopupData(type);

        appData.activePopups.Add(popupData);
        
        appData.popupOpenedEvent.Invoke( popupData );
    }

    public void ClosePopup(PopupType type) {
        bool isActive = IsPopupOpen(type);

        if(!isActive) {
            Debug.LogWarning("Popup is not open.");
            return;
        }

        PopupData popupData = GetPopupData(type);

        appData.activePopups.Remove(popupData);
        
        appData.popupClosedEvent.Invoke( popupData );
    }

    #endregion

    #region Settings

    public void SetMatchAmount(int numMatches) {
        appData.numMatches = numMatches;
    }

    public void SetSwipeCheat(bool value) {
        appData.swipeCheatIsOn = value;
    }

    #endregion

    #region Friends

    /// <summary>
    /// Adds without a duplicate check; the callers here look the friend up by ID first, or add the
    /// self entry only when none exists yet.
    /// </summary>
    public void AddFriend(FriendData friendData) {
        appData.friends.Add(friendData);
        appData.friendsChangedEvent.Invoke();
    }

    public void SetFriendPicture(FriendData friend, Sprite picture) {
        friend.facebookPicture = picture;
        friend.updateEvent.Invoke();
    }

    /// <summary>
    /// A linear scan that returns the first friend with a matching Facebook ID, or null when none
    /// matches.
    /// </summary>
    public FriendData GetFriendFromFacebookID(string facebookID) {
        foreach(FriendData friendData in appData.friends) {
            if(friendData.facebookID == facebookID) {
                return friendData;
            }
        }

        return null;
    }

    /// <summary>
    /// The same scan by PlayFab ID; friend-list and leaderboard entries are matched through it.
    /// </summary>
    public FriendData GetFriendFromPlayFabID(string playFabID) {
        foreach(FriendData friendData in appData.friends) {
            if(friendData.playFabID == playFabID) {
                return friendData;
            }
        }

        return null;
    }

    /// <summary>
    /// Sorts ascending by the chosen score, lowest first; an unknown statistic name compares every
    /// pair as equal. List.Sort is not stable, so friends with equal scores may change order. The
    /// friends event fires even when nothing moved.
    /// </summary>
    public void ReorderFriendsBasedOn(string statisticsName) {

        if(appData.friends.Count <= 0) { return; }

        appData.friends.Sort((FriendData a, FriendData b) => 
        {
            if(statisticsName == StatisticNames.ALL_TIME_SCORES) {
                return a.allTimeScore.CompareTo(b.allTimeScore);
            }
            else if(statisticsName == StatisticNames.WEEKLY_SCORES) {
                return a.weeklyScore.CompareTo(b.weeklyScore);
            }
            else if(statisticsName == StatisticNames.TC_ALL_TIME) {
                return a.timeChallengeScore.CompareTo(b.timeChallengeScore);
            }
            return 0;
        });

        appData.friendsChangedEvent.Invoke();

    }

    #endregion

    #region Handshaking

    /// <summary>
    /// Starts the startup chain. The callback is called only when the chain reaches
    /// PFGetAccountHandler, and only ever with true; a failed PlayFab login stops the chain.
    /// </summary>
    public void Initialize(Action<bool> initializeCallback) {
        
        this.initializeCallback = initializeCallback;
        
        FBManager.Initialize(FBInitHandler);
        PFManager.Initialize( appData );
    }

    #endregion

    #region Facebook and PlayFab

    /// <summary>
    /// The Facebook init result is ignored. PlayFab login uses the Facebook token when a user is
    /// logged in and a custom ID otherwise, and both continue in PFLoginHandler.
    /// </summary>
    private void FBInitHandler(bool result) {
        if(FBManager.IsLoggedIn()) {
            PFManager.LoginWithFacebookToken(AccessToken.CurrentAccessToken.TokenString, PFLoginHandler);
        }
        else {
            PFManager.LoginWithCustomID( PFLoginHandler );
        }
    }

    /// <summary>
    /// On success, title data (followed by account info) and server time are requested as two
    /// separate callback chains.
    /// </summary>
    private void PFLoginHandler(bool result) {
        if(!result) { return; }

        PFManager.GetTitleData(PFGetTitleDataHandler);
        PFManager.GetTime(GetTimeHandler);
    }

    private void PFGetTitleDataHandler(bool result) {
        PFManager.GetAccountInfo(PFGetAccountHandler);
    }

    /// <summary>
    /// Reached at startup and after a user-prompted Facebook login. The self entry is created once,
    /// stored in appData.self and added to friends, so later calls only refresh its IDs and name;
    /// the Facebook fields are set only when PlayFab returns Facebook info.
    /// </summary>
    public void PFGetAccountHandler(bool result) {

        FriendData selfFriend;

        if(appData.self != null) {
            selfFriend = appData.self;
        }
        else {
            selfFriend = new FriendData();
            appData.self = selfFriend;
            AddFriend(selfFriend);
        }

        selfFriend.playFabID = PFManager.playFabId;

        if(PFManager.accountInfo != null && PFManager.accountInfo.FacebookInfo != null) {
            selfFriend.facebookID = PFManager.accountInfo.FacebookInfo.FacebookId;
            selfFriend.fullName = PFManager.accountInfo.FacebookInfo.FullName;
        }

        // Statistics and user data are requested before the startup callback fires; their results
        // arrive later through their own handlers.
        GetUserStatistics();
        GetUserData();

        if(initializeCallback != null) {
            initializeCallback(true);
        }
        initializeCallback = null;

        // Friends are loaded only with a Facebook login, since GetFriends requests a picture by
        // the self Facebook ID.
        if(FBManager.IsLoggedIn()) {
            GetFriends();
        }

        // send crash reports from previous sessions
        CrashReport[] crashReports = CrashReport.reports;
        for(int i = 0, count = crashReports.Length; i < count; i++) {
            CrashReport report = crashReports[i];
            SendCrashReportsEvent(report);
        }

        // Every report is sent before RemoveAll clears the store, so each report goes out once.
        CrashReport.RemoveAll();
    }

    public void LoginToFacebook() {
        FBManager.Login(LoginHandler);
    }

    /// <summary>
    /// A failed Facebook login raises fbLoggedInEvent with false; a successful one that still has
    /// no logged-in user does nothing.
    /// </summary>
    private void LoginHandler(bool result) {
        if(result) {
            if(FBManager.IsLoggedIn()) {
                PFManager.LoginWithFacebookToken(AccessToken.CurrentAccessToken.TokenString, PFUserPromptedFBLoginHandler);
            }
        }
        else {
            appData.fbLoggedInEvent.Invoke( false );
        }
    }

    /// <summary>
    /// Once PlayFab accepts the Facebook token, account info is fetched again, so
    /// PFGetAccountHandler fills in the Facebook ID and loads friends.
    /// </summary>
    private void PFUserPromptedFBLoginHandler(bool result) {
        if(result) {
            PFManager.GetAccountInfo(PFGetAccountHandler);
        }
        else {
            appData.fbLoggedInEvent.Invoke( false );
        }
    }

    /// <summary>
    /// Merges the PlayFab friend list into appData.friends by PlayFab ID, creating entries for new
    /// friends and requesting a 128 by 128 picture only for friends with none yet. Each friend's
    /// FacebookInfo is read without a null check.
    /// </summary>
    private void GetFriendsListHandler(bool result) {
        if(result) {
            for(int i = 0, count = PFManager.friends.Count; i < count; i++) {
                FriendInfo friend = PFManager.friends[i];
                FriendData friendData = GetFriendFromPlayFabID( friend.FriendPlayFabId );
                if(friendData == null) {
                    friendData = new FriendData();
                    AddFriend(friendData);
                }

                if(friendData.facebookPicture == null) {
                    PictureHandlerDelegate pictureHandler = PictureReturnedHandler;
                    FBManager.GetPictureByID(friend.FacebookInfo.FacebookId, 128, 128, pictureHandler);
                }

                friendData.facebookID = friend.FacebookInfo.FacebookId;
                friendData.fullName = friend.FacebookInfo.FullName;
                friendData.playFabID = friend.FriendPlayFabId;
            }

            
            // friendsLoaded is set and the open leaderboard is announced as loaded before fresh
            // scores are requested for it.
            appData.friendsLoaded = true;
            
            appData.leaderboardUpdateEvent.Invoke(appData.openLeaderboard, true);

            UpdateLeaderboard( appData.openLeaderboard );

        }
        else {
            appData.fbLoggedInEvent.Invoke( false );
        }
    }

    public void UpdateLeaderboard(string statName) {
        PFManager.GetFriendLeaderboard(statName, GetLeaderboardHandler);
    }

    /// <summary>
    /// Scores from each entry are merged with Mathf.Max, so a stored score never goes down, and
    /// entries for players not in friends are logged and skipped. After the merge the list is
    /// re-sorted by this statistic.
    /// </summary>
    private void GetLeaderboardHandler(string statisticName, bool val, List<PlayerLeaderboardEntry> leaderboard) {

        if(!val) {
            // handle invalid leaderboard load
            appData.leaderboardUpdateEvent.Invoke(statisticName, false);
            return;
        }

        foreach(PlayerLeaderboardEntry entry in leaderboard) {
            FriendData friendData = GetFriendFromPlayFabID( entry.PlayFabId );

            if(friendData == null) {
                Debug.LogWarning("We couldn't find the friend: " + entry.PlayFabId);
                continue;
            }

            if(statisticName == StatisticNames.WEEKLY_SCORES) {
                friendData.weeklyScore = Mathf.Max(friendData.weeklyScore, entry.StatValue);
            }
            else if(statisticName == StatisticNames.ALL_TIME_SCORES) {
                friendData.allTimeScore = Mathf.Max(friendData.allTimeScore, entry.StatValue);
            }
            else if(statisticName == StatisticNames.TC_ALL_TIME) {
                friendData.timeChallengeScore = Mathf.Max(friendData.timeChallengeScore, entry.StatValue);
            }
        }

        ReorderFriendsBasedOn( statisticName );

        appData.leaderboardUpdateEvent.Invoke(statisticName, true);
    }

    /// <summary>
    /// Failed downloads are ignored; a successful one is matched to a friend by Facebook ID.
    /// </summary>
    private void PictureReturnedHandler(string facebookId, bool result, Sprite sprite = null) {
        if(!result) { return; }

        FriendData friendData = GetFriendFromFacebookID(facebookId);
        SetFriendPicture(friendData, sprite);
    }

    public void ClearOldGame() {
        appData.oldGameData = null;
    }

    /// <summary>
    /// Returns the registered PopupData of that type from appData.popups, or null when none is
    /// registered.
    /// </summary>
    public PopupData GetPopupData(PopupType type) {
        foreach(PopupData popupData in appData.popups) {
            if(popupData.type == type) {
                return popupData;
            }
        }

        return null;
    }

    /// <summary>
    /// True when any entry in activePopups has this type.
    /// </summary>
    public bool IsPopupOpen(PopupType type) {
        foreach(PopupData activePopupData in appData.activePopups) {
            if(activePopupData.type == type) {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Settings Handling

    /// <summary>
    /// Each toggle flips one flag and passes both current flags, so SoundManager always receives
    /// the full mute state.
    /// </summary>
    public void ToggleSoundMute() {
        appData.soundSettings.isSoundMuted = !appData.soundSettings.isSoundMuted;
        SoundManager.SetMute(appData.soundSettings.isSoundMuted, appData.soundSettings.isMusicMuted);
    }

    public void ToggleMusicMute() {
        appData.soundSettings.isMusicMuted = !appData.soundSettings.isMusicMuted;
        SoundManager.SetMute(appData.soundSettings.isSoundMuted, appData.soundSettings.isMusicMuted);
    }

    #endregion

    #region Theme Lookup

    /// <summary>
    /// Scans from the last theme to the first, so if two themes share a type the later one wins;
    /// returns null when none matches.
    /// </summary>
    public Theme GetThemeFrom(Theme[] themes, ThemeType type) {
        for(int i = themes.Length - 1; i >= 0; i--) {
            if(themes[i].type == type) {
                return themes[i];
            }
        }

        return null;
    }

    #endregion

    #region Leaderboard

    /// <summary>
    /// Switching re-sorts the cached scores and raises the change event at once, then requests
    /// fresh scores; their handler re-sorts again and raises leaderboardUpdateEvent.
    /// </summary>
    public void SetOpenLeaderboard(string statisticName) {
        if(appData.openLeaderboard == statisticName) { return; }

        appData.openLeaderboard = statisticName;
        ReorderFriendsBasedOn(appData.openLeaderboard);

        appData.leaderboardChangedEvent.Invoke(statisticName, true);

        UpdateLeaderboard(statisticName);
    }

    #endregion

    #region Statistics

    /// <summary>
    /// Sends the same score as both the all-time and the weekly statistic, plus a NUM_SESSIONS
    /// value of 1, and mirrors it into the self entry; nothing is sent before appData.self exists.
    /// The result callback is empty.
    /// </summary>
    public void SendStandardScore(int score) {

        if(appData.self != null) {
            List<string> statNames = new List<string>();
            List<int> statValues = new List<int>();

            // send score

            statNames.Add( StatisticNames.ALL_TIME_SCORES );
            statValues.Add( score );

            appData.self.allTimeScore = score;

            statNames.Add( StatisticNames.WEEKLY_SCORES );
            statValues.Add( score );
            
            appData.self.weeklyScore = score;

            statNames.Add( StatisticNames.NUM_SESSIONS );
            statValues.Add( 1 );
            
            if(statNames.Count > 0) {
                PFManager.SetUserStatistics(statNames, statValues, delegate(bool result) {});
            }
            
        }
    }

    /// <summary>
    /// The time-challenge counterpart: it sends TC_ALL_TIME and a NUM_SESSIONS value of 1, and only
    /// once appData.self exists.
    /// </summary>
    public void SendTimeChallengeScore(int score) {

        if(appData.self != null) {
            List<string> statNames = new List<string>();
            List<int> statValues = new List<int>();

            // send score

            statNames.Add( StatisticNames.TC_ALL_TIME );
            statValues.Add( score );

            appData.self.timeChallengeScore = score;

            statNames.Add( StatisticNames.NUM_SESSIONS );
            statValues.Add( 1 );
            
            Debug.Log("Sending tc all time");

            PFManager.SetUserStatistics(statNames, statValues, delegate(bool result) {});
        }
    }

    public void GetUserStatistics() {
        PFManager.GetUserStatistics(GotUserStatisticsHandler);
    }

    /// <summary>
    /// Reconciles server statistics with local values. NUM_SESSIONS can only raise the local count.
    /// For scores, a server value at least as high is adopted through the setter, which also sends
    /// it back; a lower server value is replaced by sending the local one. For example, a local 500
    /// against a server 300 sends 500.
    /// </summary>
    public void GotUserStatisticsHandler(List<StatisticValue> result) {
        for(int i = 0, count = result.Count; i < count; i++) {
            if(result[i].StatisticName == StatisticNames.NUM_SESSIONS) {
                if(appData.numSessions < result[i].Value) {
                    appData.numSessions = result[i].Value;
                }
            }
            else if(result[i].StatisticName == StatisticNames.ALL_TIME_SCORES) {
                if(appData.highScore <= result[i].Value) {
                    SetStandardHighscore(result[i].Value);
                }
                else {
                    SendStandardScore(appData.highScore);
                }
            }
            else if(result[i].StatisticName == StatisticNames.TC_ALL_TIME) {
                if(appData.tcHighScore <= result[i].Value) {
                    SetTimeChallengeHighscore(result[i].Value);
                }
                else {
                    SendTimeChallengeScore(appData.tcHighScore);
                }
            }
        }
    }
    #endregion

    #region Analytics

    /// <summary>
    /// Values are read at call time: CompleteStandardGame calls this before raising numSessions,
    /// while CompleteTimeChallenge raises numTimeChallengesPlayed first. session_time is truncated
    /// to whole units by the int cast.
    /// </summary>
    public void SendPlayStreamEvent(GameData gameData) {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("version", Constants.version);
        eventData.Add("score", gameData.score);
        eventData.Add("num_pieces", gameData.totalPiecesCreated);
        eventData.Add("max_combo_num", gameData.maxComboNum);
        eventData.Add("max_combo_score", gameData.maxComboScore);
        eventData.Add("theme", appData.themeType.ToString());
        eventData.Add("session_time", (int)gameData.sessionTime);
        eventData.Add("high_score", appData.highScore);
        eventData.Add("total_num_sessions", appData.numSessions);
        eventData.Add("tc_sessions", appData.numTimeChallengesPlayed);

        eventData.Add("fb_connected", FBManager.IsLoggedIn());
        // One is subtracted because appData.friends holds the self entry added in
        // PFGetAccountHandler.
        eventData.Add("fb_friends", appData.friends.Count - 1);

        PFManager.WritePlayerEvent(EventNames.GAME_COMPLETED, eventData, null);
    }

    public void SendTutorialCompleteEvent(GameData gameData) {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("version", Constants.version);
        eventData.Add("session_time", (int)gameData.sessionTime);
        eventData.Add("id", gameData.tutorialID);

        PFManager.WritePlayerEvent(EventNames.TUTORIAL_PASSED, eventData, null);
    }

    public void SendSocialEvent(string eventName) {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("version", Constants.version);
        eventData.Add("num_sessions", appData.numSessions);

        PFManager.WritePlayerEvent(eventName, eventData, null);
    }

    public void SendTutorialFailedEvent(GameData gameData) {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("version", Constants.version);
        eventData.Add("session_time", (int)gameData.sessionTime);
        eventData.Add("id", gameData.tutorialID);

        PFManager.WritePlayerEvent(EventNames.TUTORIAL_FAILED, eventData, null);
    }

    /// <summary>
    /// Keeps a tail of the report. The start lies offsetCharactersForErrorReport characters before
    /// the end, or at 0, and the length is the remaining length minus one, capped at 300. For
    /// example, a 1000-character text with an offset of 500 yields characters 500 to 799, and a
    /// 100-character text yields characters 0 to 98. Reports without text send nothing.
    /// </summary>
    public void SendCrashReportsEvent(CrashReport report) {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("version", Constants.version);

        if(report.text != null) {
            string bigErrorText = report.text;
            int charactersOffset = Mathf.Max(0, bigErrorText.Length - appData.offsetCharactersForErrorReport);
            int charactersLength = Mathf.Max(0, Mathf.Min(300, (bigErrorText.Length - charactersOffset) - 1));

            bigErrorText = bigErrorText.Substring(charactersOffset, charactersLength);
            eventData.Add("Error", bigErrorText);

            PFManager.WritePlayerEvent(EventNames.CRASH_REPORT, eventData, null);
        }
    }

    #endregion

    #region Friends

    /// <summary>
    /// Requires appData.self. It requests the friend list and, if self has no picture yet, requests
    /// its own picture by Facebook ID.
    /// </summary>
    public void GetFriends() {
        PFManager.GetFriendsList( GetFriendsListHandler );
        
        if(appData.self.facebookPicture == null) {
            PictureHandlerDelegate pictureHandler = PictureReturnedHandler;
            FBManager.GetPictureByID(appData.self.facebookID, 128, 128, pictureHandler);
        }
    }

    #endregion

    #region Animations

    /// <summary>
    /// Spawns at most one square per call, when the timer runs out, then always advances the
    /// particle controller by dt.
    /// </summary>
    public void AdvanceParticles(float dt, bool colorful = false) {

        createParticleTimer -= dt;

        if(createParticleTimer < 0) {

            createParticleTimer = CREATE_PARTICLE_INTERVAL;

            // Visible area of the orthographic main camera: height is twice orthographicSize and
            // width is height times aspect. With a size of 5 and an aspect of 0.5 the area is 10
            // by 5, so x is drawn from -2.5 to 2.5 and the path runs from y -5 to y 5.
            float height = 2.0f * Camera.main.orthographicSize;
            float width = Camera.main.aspect * height;

            
            // spawn square
            ParticleData particle = new ParticleData();

            // Both ends sit at z -10 and share x; start and end size and colour are passed as
            // equal values, so only y differs between the two states.
            Vector3 startPosition = new Vector3(UnityEngine.Random.Range(-width * 0.5f, width * 0.5f), -height * 0.5f, -10.0f);
            Vector3 endPosition = new Vector3(startPosition.x, height * 0.5f, -10);

            float startSize;
            float lifeTime;

            Color c;

            // Boost particles use a random theme block colour, a size of 0.15 to 0.22 and a
            // lifetime of 7 to 15; background ones blend the theme's two particle colours, with a
            // size of 0.1 to 0.16 and a lifetime of 12 to 35.
            if(colorful) {
                int idx = UnityEngine.Random.Range(0, appData.theme.blockColors.Length);
                c = appData.theme.blockColors[idx];

                startSize = UnityEngine.Random.Range(0.15f, 0.22f);

                lifeTime = UnityEngine.Random.Range(7.0f, 15.0f);
            }
            else {
                c = Color.Lerp(appData.theme.bgParticleStartColor, appData.theme.bgParticleEndColor, UnityEngine.Random.Range(0.0f, 1.0f));

                startSize = UnityEngine.Random.Range(0.1f, 0.16f);

                lifeTime = UnityEngine.Random.Range(12.0f, 35.0f);
            }

            particle.InitParticle(ParticleType.SQUARE, LayerID.DEFAULT, startPosition, startSize * Vector3.one, c, lifeTime, endPosition, startSize * Vector3.one, c, null, null, null);
            particle.layerOrder = 1;

            particleController.AddParticle( particle );
        }

        particleController.AdvanceTime( dt );
    }

    /// <summary>
    /// Pre-warms the background by simulating 20 seconds in steps of about 1/60 second, roughly
    /// 1200 calls, so particles are already in flight when a game or theme starts.
    /// </summary>
    public void InitializeParticles() {
        float totalTime = 20.0f;
        float stepTime = 0.0166666666f;

        int steps = Mathf.FloorToInt(totalTime / stepTime);
        for (int i = 0; i < steps; i++) {
            AdvanceParticles(stepTime);
        }
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// Indexing throws when id falls outside References.instance.tutorials.
    /// </summary>
    public string GetTutorialGameString(int id) {
        return References.instance.tutorials[id].text;
    }

    #endregion

    #region Theme

    /// <summary>
    /// Switching themes discards all particles and pre-warms new ones in the new theme's colours,
    /// then plays the theme's change sound and switches its music. The event fires before the
    /// particles are rebuilt.
    /// </summary>
    public void ChooseTheme(ThemeType type) {
        
        appData.theme = GetThemeFrom(References.instance.themes, type);
        appData.themeType = type;
        appData.themeChangedEvent.Invoke();

        particleController.RemoveAllParticles();
        InitializeParticles();

        SoundManager.PlaySFX( appData.theme.theme_change, 1.0f, string.Empty );
        SoundManager.SwitchMusic( appData.theme.music );

    }

    /// <summary>
    /// Cycles through the unlocked themes in list order and wraps at the end: with three unlocked
    /// and the current one at index 2, (2 + 1) % 3 picks index 0. A current theme missing from the
    /// list gives -1 and so the first entry; with one or no unlocked theme nothing happens.
    /// </summary>
    public void ChooseNextTheme() {

        if(appData.unlockedThemes.Count <= 1) { return; }

        int typeIDX = appData.unlockedThemes.IndexOf(appData.themeType);
        Debug.Log(typeIDX.ToString());
        ThemeType type = appData.unlockedThemes[(typeIDX + 1) % appData.unlockedThemes.Count];
        
        appData.theme = GetThemeFrom(References.instance.themes, type);
        appData.themeType = type;
        appData.themeChangedEvent.Invoke();

        particleController.RemoveAllParticles();
        InitializeParticles();

        SoundManager.PlaySFX( appData.theme.theme_change, 1.0f, string.Empty );
        SoundManager.SwitchMusic( appData.theme.music );
    }

    /// <summary>
    /// Remembers the current theme before previewing another, so ReturnToOldTheme can restore it
    /// and reopen the theme popup.
    /// </summary>
    public void PeekIntoTheme(ThemeType type) {

        appData.oldThemeType = appData.themeType;
        ChooseTheme(type);
        OpenPopup(PopupType.PEEK_THEME);

    }

    public void ReturnToOldTheme() {

        ChooseTheme(appData.oldThemeType);
        OpenPopup(PopupType.THEME);

    }

    #endregion

    #region Coins

    /// <summary>
    /// AddCoins raises coinsAddedEvent on top of the coinsChangedEvent from SetCoins. ReduceCoins
    /// does not check the balance, so callers test HasCoins first.
    /// </summary>
    public void AddCoins(int amount) {
        SetCoins( appData.coins + amount );
        appData.coinsAddedEvent.Invoke();
    }

    public void ReduceCoins(int amount) {
        SetCoins( appData.coins - amount );
    }

    public bool HasCoins(int amount) {
        return appData.coins >= amount;
    }

    /// <summary>
    /// Every coin change passes through here, and coinsChangedEvent also marks user data for
    /// upload.
    /// </summary>
    private void SetCoins(int amount) {
        appData.coins = amount;
        appData.coinsChangedEvent.Invoke();
    }


    #endregion

    #region Start Boost Handling

    /// <summary>
    /// All three boost paths require a running game with no piece played yet. The free path works
    /// once, guarded by tutorialStartBoostCompleted.
    /// </summary>
    public void TryActivatingStartBoostForFree() {

        if(gameController.gameData == null) { return; }

        if(gameController.gameData.piecesPlayed > 0) {
            return; // only allow initial attempt
        }

        if(!appData.tutorialStartBoostCompleted) {
            appData.tutorialStartBoostCompleted = true;
            gameController.ActivateStartBoost();
        }

    }

    /// <summary>
    /// The cost is deducted only when the balance covers it, and then the boost starts.
    /// </summary>
    public void TryActivatingStartBoostWithCoins() {

        if(gameController.gameData == null) { return; }

        if(gameController.gameData.piecesPlayed > 0) {
            return; // only allow initial attempt
        }

        int amount = appData.startBoostCost;

        if( HasCoins(amount) ) {
            ReduceCoins(amount);
            gameController.ActivateStartBoost();
        }
        
    }

    /// <summary>
    /// Only shows the video and logs the click; the boost itself starts in StartBoostVideoHandler.
    /// Here watched_before is the count before this video.
    /// </summary>
    public void TryActivatingStartBoostWithAd() {

        if(gameController.gameData == null) { return; }

        if(gameController.gameData.piecesPlayed > 0) {
            return; // only allow initial attempt
        }

        if(AdManager.isVideoAvailable) {
            AdManager.ShowRewardVideo(StartBoostVideoHandler);

            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("type", "start_boost");
            eventData.Add("num_sessions", appData.numSessions);
            eventData.Add("watched_before", appData.rewardedVideosWatched);

            PFManager.WritePlayerEvent(EventNames.REWARD_AD_CLICKED, eventData, null);

        }
        
    }

    /// <summary>
    /// Only a successful watch counts. The count is raised before logging, so this event's
    /// watched_before includes this video, and the boost starts only if a game is still running
    /// after the video.
    /// </summary>
    public void StartBoostVideoHandler(WatchVideoResultEnum result) {

        if(result == WatchVideoResultEnum.SUCCESS) {

            appData.rewardedVideosWatched++;

            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("type", "start_boost");
            eventData.Add("num_sessions", appData.numSessions);
            eventData.Add("watched_before", appData.rewardedVideosWatched);

            PFManager.WritePlayerEvent(EventNames.REWARD_AD_SUCCESS, eventData, null);

            if(gameController.gameData != null) {
                gameController.ActivateStartBoost();
            }
        }
        else {
            return;
        }
        
    }

    #endregion

    #region IAP

    /// <summary>
    /// Raising adRemovedEvent marks user data for upload; each call raises the event again.
    /// </summary>
    public void ProcessAdRemovalBought() {
        appData.adsRemoved = true;
        appData.adRemovedEvent.Invoke();
    }

    /// <summary>
    /// An already-unlocked theme is ignored, so repeated cloud merges add no duplicates and fire no
    /// events. With andUse set, the theme is also switched to before the event.
    /// </summary>
    public void UnlockTheme(ThemeType type, bool andUse = false) {
        if(IsThemeUnlocked(type)) {
            Debug.Log("Theme already exists: " + type);
            return;
        }

        appData.unlockedThemes.Add(type);

        if(andUse) {
            ChooseTheme(type);
        }

        appData.themeUnlockedEvent.Invoke();
    }

    public bool IsThemeUnlocked(ThemeType type) {
        for(int i = 0, count = appData.unlockedThemes.Count; i < count; i++) {
            if(appData.unlockedThemes[i] == type) {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Client Side

    public void SaveApp() {
        SaveLoadManager.Save(appData, false);
    }

    #endregion

    #region User Data

    /// <summary>
    /// Uploads every tracked value as a string; bools become "True" or "False", which bool.Parse
    /// reads back in GetUserDataResultHandler. The keys here must match those requested in
    /// GetUserData.
    /// </summary>
    public void SetUserData() {
        Dictionary<string, string> userData = new Dictionary<string, string>();
        userData.Add("numCoins", appData.coins.ToString());
        userData.Add("highscore", appData.highScore.ToString());
        userData.Add("tcHighscore", appData.tcHighScore.ToString());
        userData.Add("adsRemoved", appData.adsRemoved.ToString());
        userData.Add("light_unlocked", IsThemeUnlocked(ThemeType.LIGHT).ToString());
        userData.Add("xmas_unlocked", IsThemeUnlocked(ThemeType.XMAS).ToString());

        PFManager.SetUserData(userData);
    }

    /// <summary>
    /// Clears the dirty flag before fetching; changes made while the fetch is running set it again
    /// and are uploaded once the response has arrived.
    /// </summary>
    public void GetUserData() {
        
        userDataChangeFlag = false;

        List<string> keys = new List<string>();
        keys.Add("numCoins");
        keys.Add("adsRemoved");
        keys.Add("highscore");
        keys.Add("tcHighscore");
        keys.Add("light_unlocked");
        keys.Add("xmas_unlocked");

        PFManager.GetUserData(keys, GetUserDataResultHandler);
    }

    /// <summary>
    /// Merges cloud values so each one only moves local state upward: coins and high scores are
    /// taken when larger, and ad removal and theme unlocks when true. Those setters raise the data
    /// events, which set the dirty flag, so the merged result is uploaded on the next frame. A
    /// value that is not a valid number or boolean makes Parse throw.
    /// </summary>
    public void GetUserDataResultHandler(bool result, Dictionary<string, UserDataRecord> dataRecord) {
        gotUserDataOnce = true;

        if(result) {
            UserDataRecord userData;

            if(dataRecord.TryGetValue("numCoins", out userData)) {
                int numCoinsFromCloud = int.Parse(userData.Value);

                Debug.Log("Num coins: " + numCoinsFromCloud.ToString());

                if(numCoinsFromCloud > appData.coins) {
                    SetCoins(numCoinsFromCloud);
                }
            }

            if(dataRecord.TryGetValue("adsRemoved", out userData)) {
                bool adsRemovedValue = bool.Parse(userData.Value);

                if(adsRemovedValue == true) {
                    ProcessAdRemovalBought();
                }
            }

            if(dataRecord.TryGetValue("light_unlocked", out userData)) {
                bool lightIsUnlocked = bool.Parse(userData.Value);

                if(lightIsUnlocked) {
                    UnlockTheme(ThemeType.LIGHT);
                }
            }

            if(dataRecord.TryGetValue("xmas_unlocked", out userData)) {
                bool xmasIsUnlocked = bool.Parse(userData.Value);

                if(xmasIsUnlocked) {
                    UnlockTheme(ThemeType.XMAS);
                }
            }

            if(dataRecord.TryGetValue("highscore", out userData)) {
                int hsValue = int.Parse(userData.Value);

                if(hsValue > appData.highScore) {
                    SetStandardHighscore( hsValue );
                }
            }

            if(dataRecord.TryGetValue("tcHighscore", out userData)) {
                int tchsValue = int.Parse(userData.Value);

                Debug.Log("TC highscore: " + tchsValue.ToString());

                if(tchsValue > appData.tcHighScore) {
                    SetTimeChallengeHighscore( tchsValue );
                }
            }

        }

    }

    #endregion

    #region Highscores

    /// <summary>
    /// Raises the stored high score only when the score is strictly higher, then updates the self
    /// entry and re-sorts friends by all-time score. The score is sent to PlayFab in every case,
    /// even when it is not a new best.
    /// </summary>
    public void SetStandardHighscore(int score) {

        if(appData.highScore < score) {
            appData.highScore = score;
            appData.highScoreChangedEvent.Invoke();

            if(appData.self != null) {
                appData.self.allTimeScore = score;
                ReorderFriendsBasedOn(StatisticNames.ALL_TIME_SCORES);
                appData.self.updateEvent.Invoke();
            }
        }

        SendStandardScore(score);


    }

    /// <summary>
    /// Same rule for time challenges: the score is stored only when strictly higher but sent every
    /// time, and friends are not re-sorted here.
    /// </summary>
    public void SetTimeChallengeHighscore(int score) {

        if(appData.tcHighScore < score) {
            appData.tcHighScore = score;
            appData.tcHighScoreChangedEvent.Invoke();
            
            if(appData.self != null) {
                appData.self.timeChallengeScore = score;
                appData.self.updateEvent.Invoke();
            }
        }

        SendTimeChallengeScore(score);
    }

    #endregion

    #region Game Time

    /// <summary>
    /// Converts the server's UTC time to local time and folds it into one rising day number, the
    /// day of the year plus the year times 366. Since a day of the year never exceeds 366, day 366
    /// of one year still lands below day 1 of the next. lastDay only ever moves forward.
    /// </summary>
    public void GetTimeHandler(bool result, DateTime time) {
        if(result) {

            DateTime loc = TimeZoneInfo.ConvertTime(time, TimeZoneInfo.Utc, TimeZoneInfo.Local);
            int dayOfYear = loc.DayOfYear + loc.Year * 366;

            if(appData.lastDay >= dayOfYear) {
                Debug.Log("Same old day :(");
            }
            else {
                appData.lastDay = dayOfYear;
                Debug.Log("A new day!");
            }

        }
    }

    #endregion

    /// <summary>
    /// The time challenge unlocks once the standard high score reaches the constant threshold;
    /// every other mode is always unlocked.
    /// </summary>
    public bool IsModeUnlocked(GameMode mode) {
        if(mode == GameMode.TIME_CHALLENGE) {
            return ( appData.highScore >= Constants.TIME_CHALLENGE_UNLOCK_SCORE_AMOUNT );
        }
        return true;
    }
}
