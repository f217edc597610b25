/*
 * Exposes the tutorial popup's close button and its curtain and background canvas groups.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialReferences : MonoBehaviour {
	public Button closeButton;
	
	public CanvasGroup blackCurtainGroup;
	
	public CanvasGroup backgroundGroup;
}
