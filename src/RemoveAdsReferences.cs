/*
 * Exposes the remove-ads popup's four texts, buy and close buttons, two canvas groups and three
 * background images as public fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveAdsReferences : MonoBehaviour {

    public Text title;

    public Text description;

    public Text cost;

    public Text buyNowText;

    public Button buyNowButton;
	
	public CanvasGroup blackCurtainGroup;
	
	public CanvasGroup backgroundGroup;

    public Button closeButton;

	
	public Image bgBot;
	public Image bgMid;
	public Image bgTop;

}
