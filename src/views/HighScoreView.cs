/*
 * Shows one leaderboard row for a friend. Create instantiates the row prefab, fills in the name
 * and picture, and subscribes UpdateHandler to the friend's update event so later changes refresh
 * the score and picture. statisticName selects which of the friend's scores is shown. SetTheme and
 * SetAsUser color the row as either the player or a friend, and Remove unsubscribes and destroys
 * the row.
 */
using datas;
using references;
using UnityEngine;

namespace views {
    public class HighScoreView : View
    {
        private Theme theme;
        
        bool isCreated;
        bool isUser;
        
        public HighScoreReferences references;

        public FriendData friendData;
        public GameObject view;
        public GameObject prefab;
        public string statisticName;
        
        public HighScoreView(FriendData friendData, GameObject prefab, string statisticName)
        {
            this.friendData = friendData;
            this.prefab = prefab;
            this.statisticName = statisticName;
        }
        
        /// <summary>
        /// Create must have run first, since this writes into the prefab's references.
        /// </summary>
        public void SetTheme(Theme theme)
        {
            this.theme = theme;
            if (isUser)
            {
                references.nameText.color = theme.playerNameText;
                references.scoreText.color = theme.playerScoreText;
                references.cover.sprite = theme.leaderboardPlayer;
            }
            else
            {
                references.nameText.color = theme.friendScoreText;
                references.scoreText.color = theme.friendScoreText;
                references.cover.sprite = theme.leaderboardFriend;
            }
        }

        public override void Create()
        {
            if (isCreated) return;
            isCreated = true;
            view = GameObject.Instantiate(prefab);
            references = view.GetComponent<HighScoreReferences>();
            references.nameText.text = friendData.fullName;
            if (friendData.facebookPicture != null)
            {
                references.image.sprite = friendData.facebookPicture;
            }
            else
            {
                // Without a picture the image is made fully transparent; UpdateHandler sets it to
                // white once a picture exists.
                references.image.color = new Color(1f, 1f, 1f, 0f);
            }
            friendData.updateEvent.AddListener(UpdateHandler);
            // Called once right away, so the row shows the current score before any update event.
            UpdateHandler();
        }

        public override void Remove()
        {
            if (!isCreated) return;
            isCreated = false;
            
            friendData.updateEvent.RemoveListener(UpdateHandler);
            
            GameObject.Destroy(view);

        }

        public override void AdvanceTime(float dt)
        {
            if (!isCreated) return;
            
        }

        public void RefreshScore() {
            // A score of 0 is shown as "-"; an unrecognized statisticName leaves the text
            // unchanged.
            if (statisticName == StatisticNames.WEEKLY_SCORES) {
                if (friendData.weeklyScore == 0) {
                    references.scoreText.text = "-";
                } else {
                    references.scoreText.text = friendData.weeklyScore.ToString();
                }
            } else if (statisticName == StatisticNames.ALL_TIME_SCORES) {
                if (friendData.allTimeScore == 0) {
                    references.scoreText.text = "-";
                } else {
                    references.scoreText.text = friendData.allTimeScore.ToString();
                }
            } else if (statisticName == StatisticNames.TC_ALL_TIME) {
                if (friendData.timeChallengeScore == 0) {
                    references.scoreText.text = "-";
                } else {
                    references.scoreText.text = friendData.timeChallengeScore.ToString();
                }
            }
        }

        public void SetCoverColor(Color c) {
            references.cover.color = c;
        }
        public void UpdateHandler() {
            RefreshScore();
            // The sprite is assigned even when it is null, but the color changes only when a
            // picture is present.
            references.image.sprite = friendData.facebookPicture;
            if (friendData.facebookPicture != null)
                references.image.color = Color.white;
        }

        /// <summary>
        /// Reapplies the stored theme to switch between player and friend styling; SetTheme must
        /// already have supplied a theme.
        /// </summary>
        public void SetAsUser(bool isUser)
        {
            this.isUser = isUser;
            SetTheme(theme);
        }
    }
}
