/*
 * Exposes the pause popup's six buttons, three background images, and its curtain and panel canvas
 * groups as public fields.
 */
using UnityEngine.UI;
using UnityEngine;

public class PauseReferences : MonoBehaviour {

    public Button closeButton;
	
	public Button soundButton;
	
	public Button musicButton;
	
	public Button restartButton;

    public Button themeButton;

    public Button homeButton;

    public Image bgTop;

    public Image bgBot;

	public Image bgMid;

    public CanvasGroup blackCurtainGroup;
	
	public CanvasGroup panelGroup;
}
