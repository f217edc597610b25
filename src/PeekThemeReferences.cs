/*
 * Exposes the theme preview's background button, exit hint text and ribbon image.
 */
using UnityEngine;
using UnityEngine.UI;

public class PeekThemeReferences : MonoBehaviour {

    public Button background;

    public Text tapToExitText;

    public Image ribbon;
	
}
