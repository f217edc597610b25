/*
 * Inspector-set links for the in-game HUD: score, coin, combo and timer displays, back and pause
 * buttons, banner images, tutorial texts, a flash sprite and a CanvasGroup for the whole panel.
 * The start boost offer has three buttons, free, coin and ad, each with its own price display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace references
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// Reference
    public class GameHudReferences : MonoBehaviour
    {

        public Animator animator;

        public Text scoreText;

        public Text lastRoundText;
        public Animator lastRoundAnimator;

        public Button backButton;
        public Button pauseButton;

        public Image bannerBg;
        public Image bannerLogo;

        public Image coinIcon;

        /// <summary>
        /// A SpriteRenderer draws in the scene rather than on a canvas, unlike the UI Image fields.
        /// </summary>
        public SpriteRenderer flashObject;

        public Text coinText;

        public Text comboText;
        public Animator comboAnimator;
        public GameObject startBoostTutorial;

        public Button startBoostFreeButton;
        public Button startBoostCoinButton;
        public Button startBoostAdButton;

        /// <summary>
        /// A CanvasGroup sets alpha and interactivity for all UI under it at once.
        /// </summary>
        public CanvasGroup startBoostRealCanvas;
        public GameObject startBoostCoinPriceObject;
        public Image startBoostCoinsPriceIcon;
        public Text startBoostCoinsCostText;
        public Image startBoostWatchAdPrice;
        public Text startBoostFreePriceText;

        public GameObject startBoostRealObject;
        public RectTransform startBoostRealObjectRect;

        public GameObject tutorialTextObject;
        public Text tutorialText;
		public Text startBoostTutorialText;
        public GameObject lightsObject;

        public GameObject timerObject;
        public Image timerIcon;
        public Text timerText;

        public CanvasGroup group;

        public Image comboEffect;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////
}
