/*
 * Describes one board block. Its color, optional inner color and grid column and row are
 * serialized, while position, state, speed, squash and timers exist only at runtime.
 * FirstTimeInitialize sets identity and then Initialize puts the block at rest in WAITING. Clone
 * builds a new block the same way and then copies the motion fields across.
 */
using UnityEngine;

namespace datas
{
    [System.Serializable]
    public class BlockData
    {
        #region Properties
        public BlockColor blockColor;
        public BlockColor blockInside;

        public int x;
        public int y;

        [System.NonSerialized] public Vector2 position;
        [System.NonSerialized] public BlockState state;
        [System.NonSerialized] public bool isMarked;
        [System.NonSerialized] public float speed;
        [System.NonSerialized] public float acceleration;
        [System.NonSerialized] public float squash;
        [System.NonSerialized] public float squashAmount;
        [System.NonSerialized] public float squashOffset;
        [System.NonSerialized] public float matchTimer;
        [System.NonSerialized] public float removeTimer;
        [System.NonSerialized] public Vector2 removeDestination;
        [System.NonSerialized] public Vector2 removeStartPosition;
        [System.NonSerialized] public float removeDelay;
        [System.NonSerialized] public float appearTimer;
        [System.NonSerialized] public Vector2 piecePosition;
        [System.NonSerialized] public float pieceScale;
        #endregion

        #region Initialize
        public BlockData()
        {

        }

        public void FirstTimeInitialize(int col, int row, BlockColor blockColor, BlockColor blockInside)
        {
            this.x = col;
            this.y = row;
            this.blockColor = blockColor;
            this.blockInside = blockInside;
            Initialize();
        }

        /// <summary>
        /// Resets state to WAITING, clears the mark and squash, and restores base acceleration with
        /// zero speed. x, y and both colors are untouched, so it can be rerun on an existing block.
        /// </summary>
        public void Initialize()
        {
            state = BlockState.WAITING;
            isMarked = false;
            acceleration = Constants.BLOCK_ACCELERATION;
            speed = 0;
            squash = 0;
            squashAmount = 0;
            squashOffset = 0;
        }
        #endregion

        #region Functions
        /// <summary>
        /// The clone receives identity, position, state, piece position and scale, speed,
        /// acceleration and squash. isMarked comes out false from Initialize, and the match, remove
        /// and appear timers and the remove positions stay at their defaults.
        /// </summary>
        public BlockData Clone()
        {
            var clone = new BlockData();
            clone.FirstTimeInitialize(x, y, blockColor, blockInside);
            clone.position = position;
            clone.state = state;
            clone.piecePosition = piecePosition;
            clone.pieceScale = pieceScale;
            clone.speed = speed;
            clone.acceleration = acceleration;
            clone.squash = squash;
            clone.squashAmount = squashAmount;
            clone.squashOffset = squashOffset;
            return clone;
        }

        /// <summary>
        /// A block holds something inside unless blockInside is BlockColor.NONE.
        /// </summary>
        public bool HasBlockInside()
        {
            return blockInside == BlockColor.NONE ? false : true;
        }
        #endregion
    }
}
