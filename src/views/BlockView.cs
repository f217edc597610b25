/*
 * Renders one block from its BlockData: Create instantiates the block prefab and sets sprites from
 * the theme, or adds a rainbow Animator for rainbow blocks, and AdvanceTime reads the block's
 * state and timers every frame to set position, depth, flash overlay, scale and health visibility.
 * SetTheme must run before Create, because Create reads the theme's sprites and rainbow
 * controller. The view only reads BlockData and never writes it.
 */
using datas;
using references;
using UnityEngine;

namespace views {

    public class BlockView : View {


        // external

        public BlockData blockData;



        // managed

        public BlockReferences references;

        public GameObject view;

        public SpriteRenderer spriteRenderer;

        public Theme theme;

        public Animator animator;

        public float bigTimer = .16f;

        /// <summary>
        /// Scale given to the outer sprite of non-rainbow blocks in Create.
        /// </summary>
        public float originalScale = 1;

        public BlockView(BlockData blockData) {
            this.blockData = blockData;

        }

        public override void Create() {
            // create a new rect
            view = GameObject.Instantiate(References.instance.blockPrefab);

            // I like grabbing the prefab's references as a variable
            references = view.GetComponent<BlockReferences>();

            // Rainbow blocks get an Animator on the outer rect, driven by the theme's rainbow
            // controller, instead of a static sprite, and skip the health setup below.
            if (blockData.blockColor == BlockColor.RAINBOW) {
                animator = references.outerRect.AddComponent<Animator>();
                animator.runtimeAnimatorController = theme.rainbowController;
            } else {
                references.outerRectRenderer.sprite = theme.GetBlockSprite(blockData.blockColor);
                references.outerRectRenderer.transform.localScale = new Vector3(originalScale, originalScale, 1);

                // Hides the health object when there is no child block, otherwise sets the child
                // block's sprite; AdvanceTime later toggles health every frame anyway.
                if (!blockData.HasBlockInside()) {
                    references.health.SetActive(false);
                } else {
                    references.insideRectRenderer.sprite = theme.GetChildBlockSprite(blockData.blockInside);
                }
            }
        }

        public override void Remove() {

            // destroy the rect
            GameObject.Destroy(view);

        }

        /// <summary>
        /// Before Create this only stores the theme; afterwards it also re-skins the outer sprite
        /// and, when a child block exists, the inner one.
        /// </summary>
        public void SetTheme(Theme theme) {

            this.theme = theme;

            if (this.references == null) {
                return;
            }

            references.outerRectRenderer.sprite = theme.GetBlockSprite(blockData.blockColor);

            if (blockData.HasBlockInside()) {
                references.insideRectRenderer.sprite = theme.GetChildBlockSprite(blockData.blockInside);
            }

        }


        public override void AdvanceTime(float dt) {
            // Blocks still in a piece take the piece scale at plain position; other blocks get a
            // depth from position, e.g. a block at (2, 3) gets z = -30 - 0.6 - 0.1 = -30.7, so y
            // weighs four times as much as x.
            if (blockData.state == BlockState.IN_PIECE) {

                view.transform.localPosition = blockData.position;
				view.transform.localScale = new UnityEngine.Vector3(blockData.pieceScale, blockData.pieceScale, 1);
				
            } else {

                view.transform.localPosition = new UnityEngine.Vector3(blockData.position.x, blockData.position.y, -30 - blockData.position.y * .2f - blockData.position.x * .05f);

            }

            // The white flash overlay is visible only while matching or removing.
            if (blockData.state == BlockState.MATCHING || blockData.state == BlockState.REMOVING) {
                references.flashRenderer.gameObject.SetActive(true);
            } else {
                references.flashRenderer.gameObject.SetActive(false);
            }
			
            // apply scale based on blockData state
            if (blockData.state == BlockState.APPEARING) {
                // With appearTimer at a quarter of BLOCK_APPEAR_TIME the curve is read at 0.75.
                float scale = References.instance.blockAppearCurve.Evaluate(1 - (blockData.appearTimer / Constants.BLOCK_APPEAR_TIME));
                view.transform.localScale = new UnityEngine.Vector3(scale, scale, 1);
            } else if (blockData.state == BlockState.MATCHING) {

                // set flash color
                references.flashRenderer.color = new Color(1, 1, 1, Mathf.Min(.75f, 1 - (blockData.matchTimer / Constants.BLOCK_MATCH_TIME)));

                // set block scale
                float scale = 1 + ((1 - (blockData.matchTimer / Constants.BLOCK_MATCH_TIME)) * (Constants.BLOCK_REMOVE_BIG_SCALE - 1));
                // Flash alpha rises as matchTimer falls but caps at 0.75, and scale grows linearly
                // from 1 toward BLOCK_REMOVE_BIG_SCALE: with the timer at half of BLOCK_MATCH_TIME
                // and a big scale of 1.4, scale is 1.2.
                view.transform.localScale = new UnityEngine.Vector3(scale, scale, 1);

            } else if (blockData.state == BlockState.REMOVING) {

                // Flash alpha runs from 0.2 at removeTimer 0 to 1.0 when removeTimer equals
                // BLOCK_REMOVE_TIME.
                references.flashRenderer.color = new Color(1, 1, 1, .2f + (blockData.removeTimer / Constants.BLOCK_REMOVE_TIME) * .8f);

                // With a delay the block holds full size until elapsed time, BLOCK_REMOVE_TIME
                // minus removeTimer, passes the delay, then shrinks over the rest. Example with
                // remove time 0.5 and delay 0.1: at removeTimer 0.45 elapsed is 0.05, so scale
                // stays 1; at removeTimer 0.2 scale is 0.2 / 0.4 = 0.5; at the switch, removeTimer
                // 0.4, both give 1.
                if (blockData.removeDelay > 0) {
                    // we are starting to remove but waiting a bit
                    if (blockData.removeDelay > (Constants.BLOCK_REMOVE_TIME - blockData.removeTimer)) {
                        // do nothing we haven't finished the delay
                        view.transform.localScale = UnityEngine.Vector3.one;
                    } else {
                        float scale = (blockData.removeTimer) / (Constants.BLOCK_REMOVE_TIME - blockData.removeDelay);
                        view.transform.localScale = new UnityEngine.Vector3(scale, scale, 1);
                    }
                } else {
                    // Without a delay the scale is removeTimer's fraction of BLOCK_REMOVE_TIME, so
                    // a quarter left gives scale 0.25.
                    float scale = blockData.removeTimer / Constants.BLOCK_REMOVE_TIME;
                    view.transform.localScale = new UnityEngine.Vector3(scale, scale, 1);
                }
            } else if (blockData.state == BlockState.SQUASHING || blockData.state == BlockState.RECOVERING) {
                // Squash stretches x by half the squash and shrinks y by all of it: squash 0.2
                // gives 1.1 by 0.8.
                float scale_x = 1 + blockData.squash * .5f;
                float scale_y = 1 - blockData.squash;

                view.transform.localScale = new UnityEngine.Vector3(scale_x, scale_y, 1);
            } else if (blockData.state == BlockState.IDLE) {
                // Idle blocks ease back to scale 1 by covering 15 × dt of the gap each frame: at
                // dt 1/60 a block at 1.2 becomes 1.15. The x value drives both axes, so leftover y
                // squash is dropped at once, and Lerp clamps so a long frame snaps to 1.
                float mul = UnityEngine.Mathf.Lerp(view.transform.localScale.x, 1, dt * 15);
                view.transform.localScale = new UnityEngine.Vector3(mul, mul, 1);
            }

            // Health visibility follows blockInside every frame, overriding what Create set.
            if (blockData.blockInside != BlockColor.NONE) {
                references.health.SetActive(true);
            } else {
                references.health.SetActive(false);
            }

        }


        /// <summary>
        /// Writes to the prefab's renderers, so Create must have run first.
        /// </summary>
        public void SetSortingLayer(int layerID) {
            references.flashRenderer.sortingLayerID = layerID;
            references.insideRectRenderer.sortingLayerID = layerID;
            references.outerRectRenderer.sortingLayerID = layerID;
        }

        /// <summary>
        /// Unavailable blocks are drawn at 65% opacity on both sprites; the inner sprite also takes
        /// the outer sprite's RGB, replacing any tint it had.
        /// </summary>
        public void SetAvailable(bool available) {

            if (available) {
                Color c = references.outerRectRenderer.color;
                references.outerRectRenderer.color = new Color(c.r, c.g, c.b, 1);
                c = references.outerRectRenderer.color;
                references.insideRectRenderer.color = new Color(c.r, c.g, c.b, 1);
            } else {
                Color c = references.outerRectRenderer.color;
                references.outerRectRenderer.color = new Color(c.r, c.g, c.b, 0.65f);
                c = references.outerRectRenderer.color;
                references.insideRectRenderer.color = new Color(c.r, c.g, c.b, 0.65f);
            }
        }

        /// <summary>
        /// Only the outer sprite is refreshed; the inner child sprite is left as is.
        /// </summary>
        public void BlockColorChangedHandler() {
            references.outerRectRenderer.sprite = theme.GetBlockSprite(blockData.blockColor);
        }
    }

}
