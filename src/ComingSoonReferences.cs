/*
 * Holds inspector-set links to a coming-soon background image and text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComingSoonReferences : MonoBehaviour {

    public Image background;
    public Text comingSoonText;
	
}
