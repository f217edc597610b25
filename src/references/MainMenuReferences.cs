/*
 * Inspector-set links for the main menu: play and options buttons, standard and time challenge
 * tabs with icons, backgrounds and labels, a high score panel and a login panel, and a coin
 * display. It also covers the watch-ad, remove-ad, theme, rate and editor buttons, and the time
 * challenge entry with its disabled state, new icon and tutorial; no logic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace references
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// MainMenuReferences
    public class MainMenuReferences : MonoBehaviour
    {

        public Animator animator;

        public GameObject logo;

        /// <summary>
        /// Ten separate Image parts of the logo, declared together; each one is its own inspector
        /// slot.
        /// </summary>
        public Image logo_m_1, logo_m_2,
            logo_i_1, logo_i_2,
            logo_n_1, logo_n_2,
            logo_end_1, logo_end_2, logo_end_3, logo_end_4;

        public Button playButton;
        public Button optionsButton;

        public Button standardTabButton;
        public Button timeChallengeTabButton;

        public Image standardIcon;
        public Image timeChallengeIcon;

        public Image standardTabBg;

        public Image timeChallengeTabBg;

        public Text standardTabText;

        public Text timeChallengeTabText;

        public GameObject highScoresPanel;
        public GameObject loginPanel;

        public Image highScoreBackground;
        public Image loginBackground;

        public HorizontalLayoutGroup highscoreGroup;

        /// <summary>
        /// A connect prompt made up of its container object, button and label.
        /// </summary>
        public GameObject facebookConnectObject;
        public Button facebookConnectButton;
        public Text facebookConnectText;

        public Text defaultHighscoreText;
        public Image defaultHighscoreIcon;

        public Text timeChallengeHighscoreText;
        public Image timeChallengeHighscoreIcon;

        public RectTransform defaultHighscoreRect;

        public Image coinsIcon;
        public Text coinsText;

        public Button watchAdButton;
        public Text watchAdCoinRewardText;

        public Button removeAdButton;

        public Button themeButton;
        public Button rateButton;
        public Button editorButton;

        /// <summary>
        /// Enabled and disabled variants of the time challenge button are kept as separate links.
        /// </summary>
        public Button timeChallengeButton;
        public Button timeChallengeDisabledButton;
        public Image timeChallengeNewIcon;

        public Animator watchAdAnimator;

        public GameObject timeChallengeTutorialObject;
        public Text timeChallengeTutorialText;

    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////
}
