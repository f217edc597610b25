using datas;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Inspector-wired handles for one theme entry. Which of the buy, use and price controls are shown
/// is decided elsewhere.
/// </summary>
public class ThemeReferences : MonoBehaviour {

	// ---------- PUBLIC ----------
    // The image displayed in the background
    public Image background;
	
    // The image of the theme
    public Image themeIcon;
    
	// The big button
	public Button wholeButton;

    public GameObject buyGroup;

    public Image usedImage;
	
	// The potential buttons
	public Button useButton;
	
	public Button buyWithMoney;
	
	public Button buyWithCoins;
	
	public Text moneyText;
	
	public Text coinsText;
	
	public Text orText;
   
}
