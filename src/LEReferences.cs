/*
 * Static access to an editor screen object, set when Awake runs.
 */
using UnityEngine;

public class LEReferences : MonoBehaviour {

    /// <summary>
    /// Holds the last instance whose Awake ran; it stays null until then.
    /// </summary>
    public static LEReferences instance;

    public GameObject editorScreen;

    private void Awake()
    {
        instance = this;
    }

}
