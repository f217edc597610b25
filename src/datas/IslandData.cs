/*
 * Groups blocks into one collection with a score and answers geometric questions about it: the
 * average position, the top-row block nearest that average, and how many members share a row or
 * lie left or right of a column. Rows and columns come from each block's x and y, while the center
 * uses the runtime position.
 */
using UnityEngine;
using System.Collections.Generic;

namespace datas
{
    public class IslandData
    {
        #region Properties
        public List<BlockData> blocks;
        public int score;
        #endregion

        #region Initialize
        public IslandData()
        {
            score = 0;
            blocks = new List<BlockData>();
        }

        public void AddBlock(BlockData block)
        {
            blocks.Add(block);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Averages the block positions; an empty island returns Vector2.zero instead of dividing
        /// by zero. Blocks at (0,0) and (2,4) give (1,2).
        /// </summary>
        public Vector2 GetCenter()
        {
            if (blocks.Count <= 0)
                return Vector2.zero;
            var center = new Vector2();
            for (var i = 0; i < blocks.Count; ++i)
            {
                center += blocks[i].position;
            }
            center.x /= blocks.Count;
            center.y /= blocks.Count;
            return center;
        }

        public void Clear()
        {
            blocks.Clear();
        }

        public bool Contains(BlockData block)
        {
            return blocks.Contains(block);
        }
        
        /// <summary>
        /// The highest y wins, and among blocks in that row the one closest to the island center is
        /// returned, the first one on ties. highest starts at -1, so any y of 0 or more qualifies.
        /// An empty island leaves topBlocks empty and returns null.
        /// </summary>
        public BlockData GetTopCenterBlock()
        {
            // find the highest blocks
            var topBlocks = new List<BlockData>();
            var highest = -1;
            for (var i = 0; i < blocks.Count; ++i)
            {
                if (blocks[i].y > highest)
                    highest = blocks[i].y;
            }
            for (var i = 0; i < blocks.Count; ++i)
            {
                if (blocks[i].y == highest)
                    topBlocks.Add(blocks[i]);
            }
            // find the closest block to the center of the island
            var center = GetCenter();
            var minDist = float.MaxValue;
            BlockData closestBlock = null;
            for (var i = 0; i < topBlocks.Count; ++i)
            {
                var dist = Vector2.Distance(topBlocks[i].position, center);
                if (dist < minDist)
                {
                    closestBlock = topBlocks[i];
                    minDist = dist;
                }
            }
            return closestBlock;
        }

        /// <summary>
        /// Counts members whose y equals the given row.
        /// </summary>
        public int GetNumBlocksInRow(int y)
        {
            var num = 0;
            for (var i = 0; i < blocks.Count; ++i)
            {
                if (blocks[i].y == y)
                    num++;
            }
            return num;
        }

        /// <summary>
        /// Counts members in row y with x strictly greater, so a block at x itself is not counted;
        /// GetNumBlocksInRowToLeft mirrors this with x strictly smaller.
        /// </summary>
        public int GetNumBlocksInRowToRight(int x, int y)
        {
            var num = 0;
            for (var i = 0; i < blocks.Count; ++i)
            {
                if (blocks[i].y == y)
                {
                    if (blocks[i].x > x)
                        num++;
                }
            }
            return num;
        }

        public int GetNumBlocksInRowToLeft(int x, int y)
        {
            var num = 0;
            for (var i = 0; i < blocks.Count; ++i)
            {
                if (blocks[i].y == y)
                {
                    if (blocks[i].x < x)
                        num++;
                }
            }
            return num;
        }
        #endregion
    }
}
