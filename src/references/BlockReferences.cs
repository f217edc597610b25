/*
 * Inspector-set links to a block's visual parts: outer rectangle and health objects, sprite
 * renderers for the outer and inside rectangles, and a flash renderer; no logic.
 */
using UnityEngine;

namespace references
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// BlockReferences
    public class BlockReferences : MonoBehaviour
    {

        public GameObject outerRect;
        public GameObject health;

        public SpriteRenderer outerRectRenderer;
        public SpriteRenderer insideRectRenderer;

        public SpriteRenderer flashRenderer;

    }
    ////////////////////////////////////////////////////////////////////////////////////////////////////////


}
