/*
 * Exposes the purchase popup's loading icon object as one public field.
 */
using UnityEngine;

public class PurchaseReferences : MonoBehaviour {

	public GameObject loadingIcon;

}
