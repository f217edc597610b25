/*
 * Exposes the TC end screen's try-again and back buttons, high score ribbon, logo, background,
 * loading icon, and the texts for rank, player count, score, pieces played and blocks destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace references {
	public class TCEndScreenReferences : MonoBehaviour {
		public Button tryAgainButton;
		public Button backButton;

		public GameObject highScoreRibbon;
		
		public Text newHighScoreText;
		
		public Image logo;
		
		public Image background;
		
		public Text rankText;
		
		public Text numPlayersText;
		
		public Text scoreText;
		
		public Text piecesPlayedAmount;
		
		public Text piecesPlayedText;
		
		public Text blocksDestroyedAmount;
		
		public Text blocksDestroyedText;

		public Image loadingIcon;
		
	}
	
}
