/*
 * Describes a piece as a w-by-h grid of optional blocks stored row by row, and builds random
 * pieces for play. GenerateRandom takes a type, either given or drawn from the weighted
 * pieceChances table by GetRandomPieceTypeFromWeights. It looks up that type's digit pattern and
 * turns each non-zero digit into a BlockData whose color comes from a shuffled five-color list.
 * FirstTimeInitialize must run before any block is added, because it allocates the block array
 * and, through Initialize, the local positions that AddBlock reads. Clone rebuilds a piece the
 * same way, then copies its blocks and animation values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace datas
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// Piece Chance
    public class PieceChance
    {
        public PieceType type;
        /// <summary>
        /// Group used by the except filter when drawing types; MIDDLE pieces are split across M1,
        /// M2 and M3, so excluding one of those removes only that share.
        /// </summary>
        public PieceCategory category;
        /// <summary>
        /// Effective weight for difficulty d is weight + difChange * d, so a negative difChange
        /// makes the type rarer as d grows and a positive one makes it more common.
        /// </summary>
        public float weight;
        public float difChange;

        public PieceChance(PieceCategory category, PieceType type, float weight, float difChange)
        {
            this.category = category;
            this.type = type;
            this.weight = weight;
            this.difChange = difChange;
        }
    }
    ////////////////////////////////////////////////////////////////////////////////////////////////////////


    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// Piece Data
    [Serializable]
    public class PieceData
    {
        /// <summary>
        /// Width and height in cells; blocks and blockPositions both hold w * h entries, indexed y
        /// * w + x.
        /// </summary>
        public int w;
        public int h;
        /// <summary>
        /// Carried over unchanged by Clone; nothing in this class reads it.
        /// </summary>
        public int containerId;
        public PieceType pieceType;

        /// <summary>
        /// Row-major cells, null where a cell is empty; the NonSerialized fields below are skipped
        /// by serialization, unlike this one.
        /// </summary>
        public BlockData[] blocks; 

        /// <summary>
        /// Start and destination position and scale are plain values that Clone copies; nothing in
        /// this class moves or scales anything with them.
        /// </summary>
        [NonSerialized]
        public Vector2 startPosition;

        [NonSerialized]
        public Vector2 destPosition;

        [NonSerialized]
        public float startScale;

        [NonSerialized]
        public float destScale;

        /// <summary>
        /// Ignores both arguments and returns -1, 0 or 1 at random (1 - 2r for r in [0, 1],
        /// rounded), which GenerateRandom passes to List.Sort to shuffle the color list.
        /// </summary>
        private static Comparison<BlockColor> randomComparison = (a, b) =>
        {
            return Mathf.RoundToInt(1f - 2f * UnityEngine.Random.Range(0f, 1f));
        };

        /// <summary>
        /// Local center of each cell, filled by Initialize; since it is not serialized, Initialize
        /// has to run again on a deserialized piece before AddBlock or GetBlockPosition is used.
        /// </summary>
        [NonSerialized]
        public Vector2[] blockPositions;

        /// <summary>
        /// Weighted table of the randomly drawable types; order matters, because
        /// GetRandomPieceTypeFromWeights takes the first entry whose running sum reaches the roll
        /// and GetCategoryOfType returns the first match. RAINBOW has no entry, so it only comes
        /// from an explicit setType.
        /// </summary>
        public static List<PieceChance> pieceChances = new List<PieceChance>()
        {
            // SMALL
            PC(PieceCategory.SMALL, PieceType.ONE_PIECE, 8f, -2f),
            PC(PieceCategory.SMALL, PieceType.TWO_PIECE_HORIZONTAL_1, 3f, -1f),
            PC(PieceCategory.SMALL, PieceType.TWO_PIECE_HORIZONTAL_2, 3f, -1f),
            PC(PieceCategory.SMALL, PieceType.TWO_PIECE_VERTICAL_1, 3f, -0.5f),
            PC(PieceCategory.SMALL, PieceType.TWO_PIECE_VERTICAL_2, 3f, -0.5f),
            PC(PieceCategory.SMALL, PieceType.TRI_TOP_LEFT, 3f, -1f),
            PC(PieceCategory.SMALL, PieceType.TRI_TOP_RIGHT, 2f, -1f),
            PC(PieceCategory.SMALL, PieceType.TRI_BOT_LEFT, 3f, -1f),
            PC(PieceCategory.SMALL, PieceType.TRI_BOT_RIGHT, 3f, -1f),
            PC(PieceCategory.SMALL, PieceType.TWO_LINES_SMALL_VERTICAL, 2f, -0.5f),

            // MIDDLE
            PC(PieceCategory.M1, PieceType.SQUARE_1, 3f, 0f),
            PC(PieceCategory.M3, PieceType.SQUARE_2, 3f, 0f),
            PC(PieceCategory.M2, PieceType.SQUARE_3, 3f, 0f),
            PC(PieceCategory.M1, PieceType.Z_LEFT, 3f, 0f),
            PC(PieceCategory.M2, PieceType.Z_RIGHT, 3f, 0f),
            PC(PieceCategory.M1, PieceType.N_LEFT, 3f, 0f),
            PC(PieceCategory.M2, PieceType.N_RIGHT, 3f, 0f),

            PC(PieceCategory.M1, PieceType.LINE_HORIZONTAL, 3f, 1f),
            PC(PieceCategory.M3, PieceType.LINE_VERTICAL, 3f, 1f),

            PC(PieceCategory.M1, PieceType.TRIANGLE_DOWN, 3.5f, 0.5f),
            PC(PieceCategory.M3, PieceType.TRIANGLE_UP, 2f, 0.5f),
            PC(PieceCategory.M2, PieceType.TRIANGLE_LEFT, 3.25f, 0.5f),
            PC(PieceCategory.M3, PieceType.TRIANGLE_RIGHT, 3.25f, 0.5f),

            PC(PieceCategory.M1, PieceType.L_BOT_LEFT, 2.5f, 0f),
            PC(PieceCategory.M3, PieceType.L_BOT_RIGHT, 2.5f, 0f),
            PC(PieceCategory.M2, PieceType.L_TOP_LEFT, 4.25f, 0f),
            PC(PieceCategory.M3, PieceType.L_TOP_RIGHT, 4.25f, 0f),

            PC(PieceCategory.M1, PieceType.HOOK_BOT_LEFT, 1.5f, 0f),
            PC(PieceCategory.M3, PieceType.HOOK_BOT_RIGHT, 1.5f, 0f),
            PC(PieceCategory.M2, PieceType.HOOK_TOP_LEFT, 2.5f, 0f),
            PC(PieceCategory.M3, PieceType.HOOK_TOP_RIGHT, 2.5f, 0f),

            PC(PieceCategory.M1, PieceType.BIG_L_BOT_LEFT, 1f, 1.5f),
            PC(PieceCategory.M3, PieceType.BIG_L_BOT_RIGHT, 1f, 1.5f),
            PC(PieceCategory.M1, PieceType.BIG_L_TOP_LEFT, 3f, -0.5f),
            PC(PieceCategory.M3, PieceType.BIG_L_TOP_RIGHT, 3f, -0.5f),

            PC(PieceCategory.M2, PieceType.BIG_T_DOWN, 3f, 0f),
            PC(PieceCategory.M3, PieceType.BIG_T_UP, 5f, 0f),

            PC(PieceCategory.M1, PieceType.PLUS, 8f, -2f),

            PC(PieceCategory.M2, PieceType.TWO_LINES_VERTICAL, 2f, -0.5f),

            PC(PieceCategory.M1, PieceType.SPACESHIP_UP, 3f, 1f),
            PC(PieceCategory.M2, PieceType.SPACESHIP_DOWN, 3f, 1f),

            // BIG
            PC(PieceCategory.BIG, PieceType.U_TOP, 4f, 1f),
            PC(PieceCategory.BIG, PieceType.U_DOWN, 1.5f, 1f),
            PC(PieceCategory.BIG, PieceType.U_LEFT, 1.5f, 0.5f),
            PC(PieceCategory.BIG, PieceType.U_RIGHT, 1.5f, 0.5f),

            PC(PieceCategory.BIG, PieceType.BIG_SQUARE_1, 2f, 3.25f),
            PC(PieceCategory.BIG, PieceType.BIG_SQUARE_2, 1f, 2.5f),
            PC(PieceCategory.BIG, PieceType.BIG_SQUARE_3, 2f, 3.25f),
            PC(PieceCategory.BIG, PieceType.BIG_SQUARE_EMPTY_INSIDE_1, 1.5f, 3f),
            PC(PieceCategory.BIG, PieceType.BIG_SQUARE_EMPTY_INSIDE_2, 1.5f, 3f),

            PC(PieceCategory.BIG, PieceType.TWO_LINES_BIG_VERTICAL, 2f, -0.5f)

        };

        /// <summary>
        /// Resets the piece to an empty w-by-h grid; any blocks held before are dropped because a
        /// new array replaces them.
        /// </summary>
        public void FirstTimeInitialize(int w, int h, PieceType pieceType)
        {
            this.w = w;
            this.h = h;
            this.pieceType = pieceType;
            blocks = new BlockData[w * h];
            Initialize();
        }

        /// <summary>
        /// Lays out cell centers so the whole piece is centered on the local origin. With step s =
        /// GRID_SIZE + CELL_SPACE_BETWEEN and w = 3, the span is 2s and startX = -s, so columns sit
        /// at -s, 0 and s; a 1-wide piece gets its single column at 0. Row j = 0 gets the most
        /// negative y.
        /// </summary>
        public void Initialize()
        {
            var size = Constants.GRID_SIZE;
            var space = Constants.CELL_SPACE_BETWEEN;
            var wid = (w - 1) * (size + space);
            var hei = (h - 1) * (size + space);
            var startX = -wid * 0.5f;
            var startY = -hei * 0.5f;

            // Only positions are rebuilt here; blocks keeps its old size, so changing w or h needs
            // FirstTimeInitialize instead.
            blockPositions = new Vector2[w * h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    // Uses the same y * w + x index as blocks, so each position lines up with its
                    // cell.
                    blockPositions[j * w + i] = new Vector2(startX + i * (size + space), startY + j * (size + space));
                }
            }
        }

        /// <summary>
        /// Short factory that keeps the pieceChances table compact.
        /// </summary>
        public static PieceChance PC(PieceCategory category, PieceType type, float weight, float difChange)
        {
            return new PieceChance(category, type, weight, difChange);
        }


        /// <summary>
        /// Places a block at its own x, y and stamps its local position. Blocks outside the grid or
        /// on an occupied cell are ignored silently, so nothing tells the caller whether the add
        /// happened.
        /// </summary>
        public void AddBlock(BlockData block)
        {
            // Range is checked first because GetBlock has no bounds check and would read outside
            // the array, or from another row.
            if (block.x >= w || block.y >= h || block.x < 0 || block.y < 0)
            {
                return;
            }

            if (GetBlock(block.x, block.y) != null)
            {
                return;
            }

            // Stored at the block's own coordinates, the same index GetBlock reads.
            blocks[block.y * w + block.x] = block;
            block.position = GetBlockPosition(block.x, block.y);
        }

        /// <summary>
        /// No bounds check, so x must be in [0, w) and y in [0, h). An x past the row wraps: with w
        /// = 3, (3, 0) reads index 3, which is cell (0, 1).
        /// </summary>
        public Vector2 GetBlockPosition(int x, int y)
        {
            return blockPositions[y * w + x];
        }


        /// <summary>
        /// Same indexing and preconditions as GetBlockPosition; returns null for an empty cell.
        /// </summary>
        public BlockData GetBlock(int x, int y)
        {
            return blocks[y*w+x];
        }

        /// <summary>
        /// Builds a fresh grid of the same size and type, so blockPositions are recomputed rather
        /// than shared, then adds a Clone of each block at that block's own coordinates.
        /// </summary>
        public PieceData Clone()
        {
            var newData = new PieceData();
            newData.FirstTimeInitialize(w, h, pieceType);
            newData.containerId = this.containerId;

            foreach (var block in blocks)
            {
                // Null cells are skipped, so the copy has the same empty cells.
                if (block == null)
                {
                    continue;
                }
                newData.AddBlock(block.Clone());
            }

            // The NonSerialized animation values are copied by hand because FirstTimeInitialize
            // leaves them at their defaults.
            newData.startPosition = startPosition;
            newData.destPosition = destPosition;
            newData.startScale = startScale;
            newData.destScale = destScale;

            return newData;
        }

        /// <summary>
        /// Builds a new piece. setType forces a type; with NONE, the type is drawn by weight for
        /// pieceDifficulty, leaving out every entry of category except. chanceForRandomColor and
        /// chanceForDouble are per-block probabilities compared against a roll in [0, 1]. A type
        /// with no pattern below throws ArgumentException.
        /// </summary>
        public static PieceData GenerateRandom(float chanceForDouble, float chanceForRandomColor, float pieceDifficulty, PieceCategory except, PieceType setType = PieceType.NONE)
        {
            PieceData dataResult;

            int w, h;
            int[] arr;

            PieceType type = setType;
            if (type == PieceType.NONE)
            {
                type = GetRandomPieceTypeFromWeights(pieceDifficulty, except);
            }

            // Each pattern lists w * h digits row by row, and the first listed row becomes y = 0.
            // Zero leaves the cell empty. Any other digit is a 1-based slot in the shuffled color
            // list, so equal digits share a color within one piece. The largest digit used is 5,
            // matching the five colors.
            switch (type)
            {
                case PieceType.ONE_PIECE:
                    w = 1;
                    h = 1;
                    arr = new int[] {
                        1
                    };
                    break;
                case PieceType.SQUARE_1:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        2 , 1 ,
                        1 , 2
                    };
                    break;
                case PieceType.SQUARE_2:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        2 , 1 ,
                        2 , 1
                    };
                    break;
                case PieceType.SQUARE_3:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        2 , 2 ,
                        1 , 1
                    };
                    break;


                case PieceType.Z_RIGHT:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        1 , 1 , 0,
                        0 , 2 , 2
                    };
                    break;

                case PieceType.Z_LEFT:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        0 , 1 , 2,
                        2 , 1 , 0
                    };
                    break;

                case PieceType.N_LEFT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        1 , 0,
                        2 , 1,
                        0 , 3
                    };
                    break;

                case PieceType.N_RIGHT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        0 , 2,
                        3 , 1,
                        2 , 0
                    };
                    break;


                case PieceType.LINE_HORIZONTAL:
                    w = 4;
                    h = 1;
                    arr = new int[] {
                        1 , 2 , 2 , 1
                    };
                    break;

                case PieceType.LINE_VERTICAL:
                    w = 1;
                    h = 4;
                    arr = new int[] {
                        2 ,
                        2 ,
                        1 ,
                        1
                    };
                    break;


                case PieceType.L_BOT_LEFT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        1 , 0,
                        2 , 0,
                        1 , 2
                    };
                    break;
                case PieceType.L_BOT_RIGHT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        0 , 3,
                        0 , 2,
                        1 , 2
                    };
                    break;


                case PieceType.L_TOP_LEFT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        2 , 2,
                        1 , 0,
                        1 , 0
                    };
                    break;
                case PieceType.L_TOP_RIGHT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        1 , 3,
                        0 , 1,
                        0 , 2
                    };
                    break;



                case PieceType.HOOK_BOT_LEFT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        3 , 0 , 0,
                        3 , 0 , 1,
                        2 , 2 , 1
                    };
                    break;
                case PieceType.HOOK_BOT_RIGHT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        0 , 0 , 3,
                        2 , 0 , 3,
                        2 , 1 , 1
                    };
                    break;
                case PieceType.HOOK_TOP_LEFT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        3 , 3 , 2,
                        2 , 0 , 1,
                        1 , 0 , 0
                    };
                    break;
                case PieceType.HOOK_TOP_RIGHT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        2 , 3 , 3,
                        1 , 0 , 2,
                        0 , 0 , 1
                    };
                    break;



                case PieceType.BIG_L_BOT_LEFT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        5 ,  0 , 0,
                        4 ,  0 , 0,
                        3 ,  2 , 1
                    };
                    break;
                case PieceType.BIG_L_BOT_RIGHT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        0 , 0 , 5,
                        0 , 0 , 4,
                        1 , 2 , 3
                    };
                    break;
                case PieceType.BIG_L_TOP_LEFT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        3 , 1 , 1,
                        2 , 0 , 0,
                        2 , 0 , 0
                    };
                    break;
                case PieceType.BIG_L_TOP_RIGHT:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 1 , 3,
                        0 , 0 , 2,
                        0 , 0 , 2
                    };
                    break;

                case PieceType.TRIANGLE_DOWN:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        0 , 1 , 0,
                        2 , 1 , 2
                    };
                    break;
                case PieceType.TRIANGLE_UP:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        1 , 2 , 3,
                        0 , 2 , 0
                    };
                    break;
                case PieceType.TRIANGLE_LEFT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        0 , 1,
                        1 , 2,
                        0 , 3
                    };
                    break;
                case PieceType.TRIANGLE_RIGHT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        1 , 0,
                        2 , 2,
                        3 , 0
                    };
                    break;

                case PieceType.BIG_SQUARE_1:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 1 , 2,
                        2 , 3 , 2,
                        2 , 1 , 1
                    };
                    break;
                case PieceType.BIG_SQUARE_2:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        3 , 1 , 1,
                        2 , 3 , 1,
                        2 , 2 , 3
                    };
                    break;
                case PieceType.BIG_SQUARE_3:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 4 , 2,
                        2 , 4 , 3,
                        1 , 2 , 3
                    };
                    break;

                case PieceType.BIG_SQUARE_EMPTY_INSIDE_1:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 2 , 3,
                        2 , 0 , 2,
                        3 , 2 , 1
                    };
                    break;

                case PieceType.BIG_SQUARE_EMPTY_INSIDE_2:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 2 , 3,
                        3 , 0 , 2,
                        2 , 3 , 1
                    };
                    break;


                case PieceType.TRI_BOT_LEFT:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        1 , 0,
                        2 , 3
                    };
                    break;

                case PieceType.TRI_BOT_RIGHT:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        0 , 1,
                        3 , 2
                    };
                    break;

                case PieceType.TRI_TOP_LEFT:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        1 , 2,
                        1 , 0
                    };
                    break;

                case PieceType.TRI_TOP_RIGHT:
                    w = 2;
                    h = 2;
                    arr = new int[] {
                        2 , 1,
                        0 , 1
                    };
                    break;

                case PieceType.TWO_PIECE_HORIZONTAL_1:
                    w = 2;
                    h = 1;
                    arr = new int[] {
                        1 , 2
                    };
                    break;

                case PieceType.TWO_PIECE_HORIZONTAL_2:
                    w = 2;
                    h = 1;
                    arr = new int[] {
                        1 , 1
                    };
                    break;

                case PieceType.TWO_PIECE_VERTICAL_1:
                    w = 1;
                    h = 2;
                    arr = new int[] {
                        1,
                        1
                    };
                    break;

                case PieceType.TWO_PIECE_VERTICAL_2:
                    w = 1;
                    h = 2;
                    arr = new int[] {
                        1,
                        2
                    };
                    break;


                case PieceType.PLUS:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        0 , 1 , 0,
                        2 , 2 , 2,
                        0 , 1 , 0
                    };
                    break;


                case PieceType.U_TOP:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        1 , 0 , 1,
                        3 , 3 , 1
                    };
                    break;
                case PieceType.U_DOWN:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        3 , 2 , 3,
                        1 , 0 , 1
                    };
                    break;

                case PieceType.U_LEFT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        1 , 2,
                        0 , 3,
                        1 , 2
                    };
                    break;
                case PieceType.U_RIGHT:
                    w = 2;
                    h = 3;
                    arr = new int[] {
                        1 , 3,
                        2 , 0,
                        1 , 3
                    };
                    break;


                case PieceType.BIG_T_UP:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 0 , 1,
                        2 , 0 , 2,
                        3 , 4 , 3
                    };
                    break;
                case PieceType.BIG_T_DOWN:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        2 , 3 , 2,
                        2 , 0 , 2,
                        1 , 0 , 1
                    };
                    break;

                case PieceType.TWO_LINES_BIG_VERTICAL:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        1 , 0 , 3,
                        2 , 0 , 2,
                        3 , 0 , 1
                    };
                    break;

                case PieceType.TWO_LINES_VERTICAL:
                    w = 3;
                    h = 2;
                    arr = new int[] {
                        1 , 0 , 2,
                        2 , 0 , 1
                    };
                    break;


                case PieceType.TWO_LINES_SMALL_VERTICAL:
                    w = 3;
                    h = 1;
                    arr = new int[] {
                        1 , 0 , 2
                    };
                    break;

                case PieceType.SPACESHIP_UP:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        0 , 1 , 0,
                        2 , 1 , 3,
                        2 , 0 , 3
                    };
                    break;
                case PieceType.SPACESHIP_DOWN:
                    w = 3;
                    h = 3;
                    arr = new int[] {
                        3 , 0 , 3,
                        1 , 1 , 1,
                        0 , 2 , 0
                    };
                    break;
                // A single cell whose color is forced to RAINBOW further down, whatever its digit.
                case PieceType.RAINBOW:
                    w = 1;
                    h = 1;
                    arr = new int[] {
                        1
                    };
                    break;

                // Reached by NONE or by any type without a pattern here.
                default:
                    throw new ArgumentException("Unsupported piece type: " + type);
            }

            /// Select random colors for the piece
            var count = 5;
            // target equals count, so the trimming loop below removes nothing and all five colors
            // stay.
            var target = count;
            List<BlockColor> colorList = new List<BlockColor>();
            for (int i = 0; i < count; i++)
            {
                // Colors are the enum values 0 to 4 cast from ints.
                colorList.Add((BlockColor)i);
            }
            while (colorList.Count > target)
            {
                colorList.RemoveAt(UnityEngine.Random.Range(0, colorList.Count));
            }
            // The shuffle gives each piece its own mapping from digits to colors: if the list
            // comes out as 3, 0, 4, 1, 2, digit 1 becomes (BlockColor)3 and digit 2 becomes
            // (BlockColor)0.
            colorList.Sort(randomComparison);

            dataResult = new PieceData();
            dataResult.FirstTimeInitialize(w, h, type);
            dataResult.pieceType = type;
            // Walks the pattern in index order, and each cell's grid coordinates come from its
            // index.
            for (int i = 0;i < arr.Length;i++)
            {
                if (arr[i] == 0)
                {
                    continue;
                }

                BlockColor color;
                // A RAINBOW piece always gets the RAINBOW color. Otherwise, with chance
                // chanceForRandomColor, the block takes any of the five colors. Failing that, it
                // takes the color bound to its digit.
                if (type == PieceType.RAINBOW)
                {
                    color = BlockColor.RAINBOW;
                }
                else if (UnityEngine.Random.Range(0f, 1f) < chanceForRandomColor)
                {
                    // The int overload of Random.Range excludes target, so any of the five slots,
                    // 0 to 4, can be picked.
                    color = colorList[UnityEngine.Random.Range(0, target)];
                }
                else
                {
                    color = colorList[arr[i] - 1];
                }
                

                var block = new BlockData();
                // Index to cell: with w = 3, i = 4 gives x = 1, y = 1.
                var x = i % w;
                var y = i / w;
                block.FirstTimeInitialize(x, y, color, BlockColor.NONE);
                // Each block gets its own speed, uniformly between 0.8 and 1.2 times
                // BLOCK_MOVE_SPEED.
                block.speed = UnityEngine.Random.Range(
                    Constants.BLOCK_MOVE_SPEED * 0.8f,
                    Constants.BLOCK_MOVE_SPEED * 1.2f);
                block.state = BlockState.IN_PIECE;

                // With chance chanceForDouble, the block gets an inner color drawn from the list
                // minus its outer color, so the two differ whenever the outer color is one of the
                // five.
                if (UnityEngine.Random.Range(0f, 1f) < chanceForDouble)
                {
                    List<BlockColor> subList = new List<BlockColor>();
                    // A copy is used so that removing the outer color leaves colorList intact for
                    // later cells.
                    foreach (var item in colorList)
                    {
                        subList.Add(item);
                    }
                    subList.Remove(block.blockColor);
                    block.blockInside = subList[UnityEngine.Random.Range(0, subList.Count)];
                }

                // Every pattern has exactly w * h digits and the grid starts empty, so AddBlock
                // accepts each block built here.
                dataResult.AddBlock(block);
            }


            return dataResult;
        }

        /// <summary>
        /// Returns one of enum values 0 to 4, because the int overload of Random.Range excludes its
        /// upper bound.
        /// </summary>
        static BlockColor GetRandomBlockColor()
        {
            return (BlockColor)UnityEngine.Random.Range(0, 5);
        }


        /// <summary>
        /// Counts filled cells, for example 5 for PLUS, whose 3x3 pattern has four zeros.
        /// </summary>
        public int GetBlockCount()
        {
            var count = 0;
            for (int i = 0; i < blocks.Length; i++)
            {
                if (blocks[i] != null)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// True if any row has a block in column x; x must be in [0, w), as GetBlock does no bounds
        /// check.
        /// </summary>
        public bool HasBlockOnColumn(int x)
        {
            for (int y = 0; y < h; y++)
            {
                if (GetBlock(x, y) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Roulette pick over pieceChances that skips category except. The first pass totals the
        /// effective weights, weight + difChange * weightDif. The second pass adds them again in
        /// the same order and returns the first type whose running sum reaches a roll in [0,
        /// total]. At weightDif = 1, ONE_PIECE counts 8 - 2 = 6 and BIG_SQUARE_1 counts 2 + 3.25 =
        /// 5.25. At weightDif = 4, ONE_PIECE drops to 0 while BIG_SQUARE_1 rises to 15. A large
        /// weightDif can make some effective weights negative.
        /// </summary>
        public static PieceType GetRandomPieceTypeFromWeights(float weightDif, PieceCategory except)
        {
            var weightTotal = 0f;
            int i = 0;
            int count = pieceChances.Count;
            for (i = 0; i < count; i++)
            {
                if (pieceChances[i].category == except)
                {
                    continue;
                }
                weightTotal += pieceChances[i].weight + pieceChances[i].difChange * weightDif;
            }
            var rn = UnityEngine.Random.Range(0f, weightTotal);
            var weigthSum = 0f;
            for (i = 0; i < count; i++)
            {
                if (pieceChances[i].category == except)
                {
                    continue;
                }
                weigthSum += pieceChances[i].weight + pieceChances[i].difChange * weightDif;
                // Both loops use the same filter and formula, so the running sum is measured
                // against the same total the roll was drawn from.
                if (weigthSum >= rn)
                {
                    return pieceChances[i].type;
                }
            }

            // Reached only if no running sum reaches the roll.
            throw new Exception("Something terrible happened.");
        }

        /// <summary>
        /// Returns the category of the first table entry with this type, or NONE for a type absent
        /// from the table, such as RAINBOW.
        /// </summary>
        public static PieceCategory GetCategoryOfType(PieceType type)
        {
            for (int i = 0, len = pieceChances.Count; i < len; ++i)
            {
                if (pieceChances[i].type == type)
                {
                    return pieceChances[i].category;
                }
            }
            return PieceCategory.NONE;
        }

        /// <summary>
        /// Full footprint that counts a whole step per cell, so a 3-wide piece measures 3 steps,
        /// one more than the 2-step span between the outer cell centers that Initialize lays out.
        /// </summary>
        public static Vector2 GetPieceSize(PieceData pieceData)
        {
            return new Vector2(pieceData.w * (Constants.GRID_SIZE + Constants.CELL_SPACE_BETWEEN), pieceData.h * (Constants.GRID_SIZE + Constants.CELL_SPACE_BETWEEN));
        }


    }
    ////////////////////////////////////////////////////////////////////////////////////////////////////////



}
