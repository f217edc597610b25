/*
 * Holds app-wide state in two parts. The saved fields cover sound settings, scores, coins, ad
 * rules, unlocked themes, version, language and day. A NonSerialized runtime region holds board
 * setup, popups, friends, theme and language objects, culture info and the UnityEvents other code
 * listens on. The constructor fills defaults for both parts and registers one PopupData per popup
 * type. The file also declares the typed UnityEvent subclasses these events use.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Globalization;
using views.ui;

namespace datas
{
    /// <summary>
    /// Concrete subclasses of generic UnityEvent, one per payload: a bool, a GameData, a PopupData,
    /// and a string with a bool.
    /// </summary>
    public class FBEvent : UnityEvent<bool> { }

    public class GameEvent : UnityEvent<GameData> { }

    public class PopupEvent : UnityEvent<PopupData> { }

    public class LeaderboardEvent : UnityEvent<string, bool> { }

    /// <summary>
    /// Serializable: only fields without NonSerialized are kept with saved data, and everything in
    /// the Runtime Data region is left out.
    /// </summary>
    [System.Serializable]
	public class AppData
	{
        public SoundSettings soundSettings;

        /// <summary>
        /// activeGameData is serialized, unlike currentGameData, oldGameData, timeChallengeData and
        /// tutorialGameData further down.
        /// </summary>
        public GameData activeGameData;
        public GameSnapData bestComboAllTime;

        public ThemeType themeType;

        /// <summary>
        /// highScore and tcHighScore are separate records, each with its own change event
        /// (highScoreChangedEvent, tcHighScoreChangedEvent).
        /// </summary>
        public int highScore;
        public int tcHighScore;
        public int numSessions;
        public int numTimeChallengesPlayed;
        public bool swipeCheatIsOn;
        public int tutorialsCompleted;
        public bool tutorialsFinished;
        public int coins;
        public int videoCoinReward;

        public int startBoostPower;
        public int startBoostCost;

        public int offsetCharactersForErrorReport;

        /// <summary>
        /// Ad settings. The constructor turns both ad kinds on, with numSessionsBeforeAd 3 and
        /// minSessionTimeBetweenAds 180.
        /// </summary>
        public bool showInterstitial;
        public bool showBanner;
        public int numSessionsBeforeAd;
        public int minSessionTimeBetweenAds;

        public int scoreAmountToEarnCoin;
        public int rewardedVideosWatched;

        public bool adsRemoved;

        public string version;
        public string pfVersion;

        /// <summary>
        /// Starts empty; the full set on offer is allThemes, built at the end of the constructor.
        /// </summary>
        public List<ThemeType> unlockedThemes;

        public bool tutorialStartBoostCompleted;

        public string languageID;
        public int lastDay;

        public float timeChallengeDuration;

        #region Runtime Data
        /// <summary>
        /// Runtime fields carry NonSerialized, so none of them travel with saved data, and their
        /// starting values come from the constructor.
        /// </summary>
        [System.NonSerialized]
        public int numPieces;
        [System.NonSerialized]
        public string openLeaderboard;
        [System.NonSerialized]
        public int difficulty;
        [System.NonSerialized]
        public int columns;
        [System.NonSerialized]
        public int rows;
        [System.NonSerialized]
        public float appSessionTimer;
        [System.NonSerialized]
        public float lastShownAdTimer;
        [System.NonSerialized] public Theme theme;
        [System.NonSerialized] public List<ChallengeData> challenges;
        [System.NonSerialized] public GameEvent gameStartedEvent;
        [System.NonSerialized] public GameEvent gameCompletedEvent;
        [System.NonSerialized] public GameEvent gameClosedEvent;
        [System.NonSerialized] public GameEvent gameContinuedEvent;
        [System.NonSerialized] public UnityEvent friendsChangedEvent;
        [System.NonSerialized] public PopupEvent popupOpenedEvent;
        [System.NonSerialized] public PopupEvent popupClosedEvent;
        [System.NonSerialized] public UnityEvent coinsChangedEvent;
        [System.NonSerialized] public UnityEvent tcHighScoreChangedEvent;
        [System.NonSerialized] public FBEvent fbLoggedInEvent;
        [System.NonSerialized] public LeaderboardEvent leaderboardUpdateEvent;
        [System.NonSerialized] public UnityEvent screenChangedEvent;
        [System.NonSerialized] public ScreenType currentScreen;
        [System.NonSerialized] public int numMatches;
        [System.NonSerialized] public bool friendsLoaded;
        [System.NonSerialized] public List<FriendData> friends;
        [System.NonSerialized] public FriendData self;
        [System.NonSerialized] public GameData oldGameData;
        /// <summary>
        /// popups holds one entry per popup type, while activePopups holds the open ones.
        /// </summary>
        [System.NonSerialized] public List<PopupData> popups;
        [System.NonSerialized] public List<PopupData> activePopups;
        [System.NonSerialized] public UnityEvent themeChangedEvent;
        [System.NonSerialized] public UnityEvent themeUnlockedEvent;
        [System.NonSerialized] public ParticleManagerData particleManagerData;
        [System.NonSerialized] public LeaderboardEvent leaderboardChangedEvent;
        [System.NonSerialized] public bool editorEnabled;
        [System.NonSerialized] public List<ThemeType> allThemes;
        [System.NonSerialized] public UnityEvent adRemovedEvent;
        [System.NonSerialized] public UnityEvent highScoreChangedEvent;
        [System.NonSerialized] public UnityEvent coinsAddedEvent;
        [System.NonSerialized] public UnityEvent languageChangedEvent;
        [System.NonSerialized] public ThemeType oldThemeType;
        [System.NonSerialized] public Language language;
        [System.NonSerialized] public GameData timeChallengeData;
        [System.NonSerialized] public GameData tutorialGameData;
        [System.NonSerialized] public GameData currentGameData;
        [System.NonSerialized] public CultureInfo cultureInfo;
        #endregion

        /// <summary>
        /// Builds defaults for a new player and for the runtime part. Every UnityEvent field is
        /// created here, the challenges, popup and friends lists start empty, and
        /// particleManagerData gets a fresh store.
        /// </summary>
        public AppData()
		{
            offsetCharactersForErrorReport = 0;
            
            scoreAmountToEarnCoin = 500;
            videoCoinReward = 30;

            startBoostCost = 30;
            startBoostPower = 80;

            showBanner = true;
            showInterstitial = true;
            numSessionsBeforeAd = 3;
            minSessionTimeBetweenAds = 180;

            timeChallengeDuration = 60.0f;

            offsetCharactersForErrorReport = 0;

            unlockedThemes = new List<ThemeType>();
            rewardedVideosWatched = 0;
            coins = 0;
            currentScreen = ScreenType.NONE;
            appSessionTimer = 0;
            // lastShownAdTimer starts at -180, the negative of the default
            // minSessionTimeBetweenAds, so with appSessionTimer at 0 the gap between the two
            // timers is already 180.
            lastShownAdTimer = -180;
            // The leaderboard opened first defaults to the all-time scores statistic.
            openLeaderboard = StatisticNames.ALL_TIME_SCORES;
            themeType = ThemeType.DARK;
            soundSettings = new SoundSettings();
            friends = new List<FriendData>();
            swipeCheatIsOn = false;

            // Runtime board defaults: 9 columns by 9 rows, 2 pieces and 3 matches required, with
            // difficulty 5 set further down.
            columns = 9;
            rows = 9;
            numPieces = 2;
            numMatches = 3;

            numSessions = 0;
            numTimeChallengesPlayed = 0;
            friendsLoaded = false;
            // Starts at -1 rather than 0, while tutorialsFinished keeps its default false.
            tutorialsCompleted = -1;

            coinsChangedEvent = new UnityEvent();
            gameStartedEvent = new GameEvent();
            gameCompletedEvent = new GameEvent();
            gameClosedEvent = new GameEvent();
            gameContinuedEvent = new GameEvent();
            themeChangedEvent = new UnityEvent();
            themeUnlockedEvent = new UnityEvent();
            adRemovedEvent = new UnityEvent();
            highScoreChangedEvent = new UnityEvent();
            tcHighScoreChangedEvent = new UnityEvent();
            coinsAddedEvent = new UnityEvent();
            languageChangedEvent = new UnityEvent();
            screenChangedEvent = new UnityEvent();
            friendsChangedEvent = new UnityEvent();
            fbLoggedInEvent = new FBEvent();
            popupOpenedEvent = new PopupEvent();
            popupClosedEvent = new PopupEvent();
            leaderboardUpdateEvent = new LeaderboardEvent();
            leaderboardChangedEvent = new LeaderboardEvent();

            challenges = new List<ChallengeData>();
            activePopups = new List<PopupData>();
            
            highScore = 0;
            difficulty = 5;

            // Eight PopupData objects, one for each popup type from PAUSE to UNLOCK_MODE.
            // PopupType.NONE has no entry; it is the value GetActivePopup returns when nothing is
            // open.
            popups = new List<PopupData>();
            var pause = new PopupData(PopupType.PAUSE);
            var options = new PopupData(PopupType.OPTIONS);
            var credits = new PopupData(PopupType.CREDITS);
            var theme = new PopupData(PopupType.THEME);
            var purchasing = new PopupData(PopupType.PURCHASING);
            var removeAds = new PopupData(PopupType.REMOVE_ADS);
            var peekTheme = new PopupData(PopupType.PEEK_THEME);
            var unlockMode = new PopupData(PopupType.UNLOCK_MODE);
            popups.Add(pause);
            popups.Add(options);
            popups.Add(credits);
            popups.Add(theme);
            popups.Add(purchasing);
            popups.Add(removeAds);
            popups.Add(peekTheme);
            popups.Add(unlockMode);

            // particles
            particleManagerData = new ParticleManagerData();

            // themes
            allThemes = new List<ThemeType>() { ThemeType.DARK, ThemeType.LIGHT, ThemeType.XMAS };
        }

        /// <summary>
        /// True when activePopups has at least one entry.
        /// </summary>
        public bool HasActivePopup()
        {
            return activePopups.Count > 0 ? true : false;
        }

        /// <summary>
        /// The first entry in activePopups counts as the active one; an empty list gives
        /// PopupType.NONE.
        /// </summary>
        public PopupType GetActivePopup()
        {
            return activePopups.Count > 0 ? activePopups[0].type : PopupType.NONE;
        }
    }
}
