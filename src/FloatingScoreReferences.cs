/*
 * Holds the inspector-set Text that shows a floating score value.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingScoreReferences : MonoBehaviour {

    public Text scoreText;

}
