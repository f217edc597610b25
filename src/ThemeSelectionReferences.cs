/*
 * Exposes the theme selection popup's close and cheat buttons, three backgrounds, content object
 * and two canvas groups.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThemeSelectionReferences : MonoBehaviour {

    public Button closeButton;
	
	public Button cheatButton;
	
	public Image bgTop;
	
	public Image bgBot;
	
	public Image bgMid;
	
	public GameObject content;
	
	public CanvasGroup blackCurtainGroup;
	
	public CanvasGroup backgroundGroup;

}
