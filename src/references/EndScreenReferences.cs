/*
 * Inspector-set links for an end screen: an animator, try-again, back, share and rewatch buttons,
 * score, high score and combo texts and icons, a new high score ribbon, and a share text item; no
 * logic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace references
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// Reference
    public class EndScreenReferences : MonoBehaviour
    {
        public Animator animator;
        public Button tryAgainButton;
        public Button backButton;

        public Button shareButton;

        public Button rewatchButton;

        /// <summary>
        /// A RenderTexture is a texture a camera can draw into; only the link is held here.
        /// </summary>
        public RenderTexture renderTexture;

        public GameObject highScoreRibbon;
        public GameObject shareTextItem;

        public GameObject scoreItem;
        public GameObject highscoreItem;
        public GameObject comboItem;

        public Image logo;
        public Image background;
        public Image scoreIcon;
        public Image allTimeIcon;
        public Text scoreText;
        public Text highScoreText;
        public Text comboText;
        public Text comboMulText;
        public Text comboNameText;
        public Text shareText;

        public Text newHighScoreText;

        public RectTransform backgroundTransform;


    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////

}
