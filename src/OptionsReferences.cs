/*
 * Exposes the options popup's seven buttons, version text, three background images and two canvas
 * groups as public fields on one component.
 */
using UnityEngine.UI;
using UnityEngine;

public class OptionsReferences : MonoBehaviour {

    public Button closeButton;

    public Button soundButton;

    public Button musicButton;

    public Button tutorialButton;

    public Button contactButton;

    public Button twitterButton;

    public Button facebookButton;

    public Text versionText;

    public Image bgTop;

    public Image bgBot;
	
	public Image bgMid;

	public CanvasGroup blackCurtainGroup;

	public CanvasGroup backgroundGroup;
	
	public Button restoreButton;

}
