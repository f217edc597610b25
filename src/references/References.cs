/*
 * Gathers scene-wide assets and objects in one component: localization text, animation curves,
 * cameras, the canvas, prefabs, root view objects, high score data, themes and sounds. Awake
 * stores the component in the static instance, so other code reaches these fields through
 * References.instance. AppView, BlockView and FloatingScoreView use it to instantiate prefabs,
 * read curves and find the canvas and background objects, which only works after Awake has run.
 */
using UnityEngine;
using datas;
using UnityEngine.UI;

namespace references {
	public class References : MonoBehaviour {

		/// <summary>
		/// Null until a References component has woken; afterwards it points at the last one whose
		/// Awake ran.
		/// </summary>
		public static References instance;

		public TextAsset locText;

		public GraphicRaycaster graphicRaycaster;

		// ---------- CURVES ----------
		
		public AnimationCurve randomColorsCurve;
		
		public AnimationCurve innerBlocksCurve;
		
		public AnimationCurve pieceDifficultyCurve;
		
		public AnimationCurve blockRemovalCurve;
		
		public AnimationCurve blockScaleCurve;
		
		/// <summary>
		/// BlockView samples this while a block appears, at 1 minus appearTimer's fraction of
		/// BLOCK_APPEAR_TIME.
		/// </summary>
		public AnimationCurve blockAppearCurve;
		
		public AnimationCurve particleColorCurve;
		
		public AnimationCurve particlePositionCurve;
		
		public TextAsset[] tutorials;
		
		
		// ---------- CAMERA ----------
		
		public Camera cam;
		
		public Camera ssCamera;
		
		public Canvas canvas;
		
		public FPSDisplay fpsDisplay;
		
		// ---------- ANIMATION CURVES ----------
		
		public AnimationCurve popupOpenBGScaleCurve;
		public AnimationCurve popupOpenBGAlphaCurve;

        public AnimationCurve popupOpenCurtainAlphaCurve;
		
		public AnimationCurve popupCloseBGScaleCurve;

        public AnimationCurve popupCloseAlphaCurve;


        // ---------- PREFABS ----------

        public GameObject floatingScorePrefab;

        public GameObject blockPrefab;

        public GameObject piecePrefab;

        public GameObject particlePrefab;
		
		public GameObject highscoreItemPrefab;

        public GameObject handPrefab;

        public GameObject themePrefab;

        public GameObject comingSoonPrefab;

        public GameObject earnCoinsAnimPrefab;
		
		// ---------- VIEWS ----------

		public GameObject gameHud;

		public GameObject mainMenu;
		
		public GameObject endScreen;
		
		public GameObject pausePopup;
		
		public GameObject optionsPopup;
		
		public GameObject tcEndScreen;
		
		public GameObject themePopup;
		
		public GameObject purchasePopup;
		
		public GameObject peekThemePopup;
		
		public GameObject removeAdsPopup;

        public GameObject unlockModePopup;
		
		public GameObject background;
		
		public GameObject bgBottom;

		public HighScoreData[] highScores;

		public HighScoreData highScoreSelfDefault;
		
		public Theme[] themes;
		
		public SoundArchive sounds;
		
		/// <summary>
		/// Each Awake overwrites the static field, so if two References components wake, the later
		/// one wins.
		/// </summary>
		void Awake(){
			instance = this;
		}
		
	}
}
