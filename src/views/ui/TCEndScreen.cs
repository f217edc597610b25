/*
 * Shows the result screen after a time challenge. Open fills score, pieces and blocks from
 * oldGameData, sets the high-score ribbon and submits the score to fetch the player's daily rank.
 * That ranking is a chain of three server calls whose callbacks update the labels, while a loading
 * icon spins in AdvanceTime. isActive gates all per-frame work, isOpening and isClosing mark
 * transitions, and isOpen is set once opening ends. Leaving clears the old game before returning
 * to the menu.
 */
using UnityEngine;
using references;
using datas;
using UnityEngine.UI;

namespace views.ui
{
    public class TCEndScreen : GameScreen
    {
        public GameObject view;
        public TCEndScreenReferences references;

        public float stateTimer;

        public bool isOpening;
        public bool isClosing;
        public float transitionTimer;

        public bool isActive;
        public bool isOpen;

        public override void Initialize(AppController appController, AppData appData)
        {
            this.appController = appController;
            this.appData = appData;

            view = References.instance.tcEndScreen;
            references = view.GetComponent<TCEndScreenReferences>();

            view.SetActive(false);

            references.backButton.onClick.AddListener(BackButtonClickedHandler);
            references.tryAgainButton.onClick.AddListener(TryAgainClickedHandler);

            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            appData.languageChangedEvent.AddListener(LanguageChangedHandler);
            ThemeChangedHandler();
            LanguageChangedHandler();
        }

        public override void Open()
        {
            view.SetActive(true);
            isOpening = true;
            isClosing = false;
            isActive = true;
            // With the timer at zero, the first AdvanceTime call already ends the opening and sets
            // isOpen; there is no timed animation.
            transitionTimer = 0;

            references.scoreText.text = appData.oldGameData.score.ToString();
            references.piecesPlayedText.text = LM.Get("K_ES_PIECES_PLAYED").ToUpper(appData.cultureInfo);
            references.blocksDestroyedText.text = LM.Get("K_ES_BLOCKS_CLEARED").ToUpper(appData.cultureInfo);
            references.piecesPlayedAmount.text = appData.oldGameData.piecesPlayed.ToString();
            references.blocksDestroyedAmount.text = appData.oldGameData.blocksDestroyed.ToString();

            // The player count stays blank until the server reports it.
            references.numPlayersText.text = string.Empty;

            // The rank shows a dash until GetRanking replaces it.
            references.rankText.text = string.Format(LM.Get("K_ES_RANK"), "-").ToUpper(appData.cultureInfo);

            GetRanking(appData.oldGameData.score);

            // A score equal to the stored time-challenge high score also shows the ribbon: 500
            // against 500 counts, 499 does not.
            if(appData.oldGameData.score >= appData.tcHighScore)
            {
                references.highScoreRibbon.SetActive(true);
            }
            else
            {
                references.highScoreRibbon.SetActive(false);
            }
        }

        public override void Close()
        {
            isOpening = false;
            isClosing = true;
            transitionTimer = 0;
        }

        public override void AdvanceTime(float dt)
        {
            // Nothing runs after a close has finished until Open sets isActive again.
            if (isActive == false)
                return;

            if (isOpening == true)
            {
                transitionTimer -= dt;
                if (transitionTimer <= 0)
                {
                    isOpening = false;
                    isOpen = true;
                }
            }
            else if (isClosing == true)
            {
                transitionTimer -= dt;
                if (transitionTimer <= 0)
                {
                    isClosing = false;
                    isActive = false;
                    isOpen = false;
                    view.SetActive(false);
                    // Returning here skips the spinner update on the tick the screen is hidden.
                    return;
                }
            }



            // While active, the spinner advances by call count (30 degrees every third call), even
            // after the icon has been hidden.
            rotationCounter++;
            if (rotationCounter >= 3)
            {
                rotation += 30;
                rotationCounter = 0;
                this.references.loadingIcon.transform.localRotation = Quaternion.Euler(0, 0, rotation);
            }
        }

        public int rotationCounter;
        public float rotation;


        void TryAgainClickedHandler()
        {
            appController.StartTimeChallenge();
            SoundManager.PlaySFX(References.instance.sounds.play, 1.0f);
        }

        void BackButtonClickedHandler()
        {
            // The finished game's data is cleared before leaving for the main menu.
            appController.ClearOldGame();
            appController.ChangeScreen(ScreenType.MAIN_MENU);
            SoundManager.PlaySFX(References.instance.sounds.back, 1.0f);
        }

        void ShareButtonClickedHandler()
        {

        }

        public void ThemeChangedHandler()
        {
            Theme theme = appData.theme;
            references.tryAgainButton.image.sprite = theme.tcEndScreenReplay;
            references.backButton.image.sprite = theme.endScreenHome;
            references.logo.sprite = theme.logo;
        }

        /// <summary>
        /// Flow: show the spinner and hide the rank, submit the score under the time-challenge
        /// statistic, then on success fetch the daily player count, then on success fetch this
        /// player's position. Any failed step ends in RankingFailed. The player count label is set
        /// as soon as its call succeeds, so it stays filled even if the last step fails.
        /// </summary>
        public void GetRanking(int score)
        {
            references.loadingIcon.gameObject.SetActive(true);
            references.rankText.gameObject.SetActive(false);

            System.Collections.Generic.List<string> stats = new System.Collections.Generic.List<string>();
            stats.Add(StatisticNames.TIME_CHALLENGE);

            System.Collections.Generic.List<int> statsValue = new System.Collections.Generic.List<int>();
            statsValue.Add(score);

            PFManager.SetUserStatistics(stats, statsValue, (bool result) =>
                {
                    if (result == true)
                    {
                        PFManager.GetTimeChallengeDailyPlayerCount((bool r, int numPlayers) =>
                            {
                                if(r == true)
                                {
                                    Debug.Log("Num units: " + numPlayers.ToString());
                                    references.numPlayersText.text = string.Format(LM.Get("K_ES_OUT_OF_PLAYERS"), numPlayers.ToString()).ToUpper(appData.cultureInfo);
                                    PFManager.GetRankingInStatistics(StatisticNames.TIME_CHALLENGE, (bool r1, int ranking) =>
                                        {
                                            if (r1 == true)
                                            {
                                                references.loadingIcon.gameObject.SetActive(false);
                                                Debug.Log("Rank: " + ranking.ToString());
                                                // The returned position is shown one higher, so a
                                                // returned 0 reads as rank 1.
                                                references.rankText.text = string.Format(LM.Get("K_ES_RANK"), (ranking + 1).ToString()).ToUpper(appData.cultureInfo);
                                                references.rankText.gameObject.SetActive(true);
                                            }
                                            else
                                                RankingFailed();
                                        });
                                }
                                else
                                    RankingFailed();
                            });
                    }
                    else
                        RankingFailed();
                });
        }

        // The rank stays "-" when the server could not give it.
        void RankingFailed()
        {
            references.loadingIcon.gameObject.SetActive(false);
            references.rankText.gameObject.SetActive(true);
        }

        public void LanguageChangedHandler()
        {
            references.newHighScoreText.text = LM.Get("K_NEW_HIGHSCORE").ToUpper(appData.cultureInfo);
        }
    }
}
