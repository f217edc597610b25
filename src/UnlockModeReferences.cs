/*
 * Exposes the unlock-mode popup's description text, close button, two canvas groups and three
 * background images.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockModeReferences : MonoBehaviour {

    public Text description;
	
	public CanvasGroup blackCurtainGroup;
	
	public CanvasGroup backgroundGroup;

    public Button closeButton;
	
	public Image bgBot;
	public Image bgMid;
	public Image bgTop;

}
