/*
 * Holds one game session in two parts: a saved part (mode, board size, score, stats, blocks and
 * pieces) and a larger runtime part (cell positions and flags, events, timers, input, particles).
 * FirstTimeInitialize sets up a new board and then calls Initialize, which does its work once per
 * object to create events and compute cell and holder positions. Blocks and every per-cell array
 * are row-major, with index y * col + x. CopyDataFrom copies blocks and pieces through Clone.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

namespace datas
{
    /// <summary>
    /// UnityEvent subclasses for block, piece and floating score payloads.
    /// </summary>
    public class GameBlockEvent : UnityEvent<BlockData> { }

    public class GamePieceEvent : UnityEvent<PieceData> { }

    public class GameFloatingScoreEvent : UnityEvent<FloatingScoreData> { }

    /// <summary>
    /// Serializable: the fields above the NonSerialized ones form the saved game. isInitialized is
    /// itself NonSerialized, so it is not stored with that data.
    /// </summary>
    [System.Serializable]
    public class GameData
    {
        #region Properties

        public GameMode gameMode;
        public int col;
        public int row;
        public int difficulty;
        
        public int score;
        public int matchesRequired;
        public int totalPiecesCreated;
        public int numPieces;
        public List<PieceData> pieces;
        /// <summary>
        /// A null entry is an empty cell; GetNumBlocks counts the non-null entries.
        /// </summary>
        public BlockData[] blocks;
        public GameSnapData bestMove;
        public int maxComboNum;
        public int maxComboScore;
        public float sessionTime;
        public int piecesPlayed;
        public bool isTutorial;
        public int blocksDestroyed;

        [System.NonSerialized] public int piecePreviousColID = -1;
        [System.NonSerialized] public float matchSpeed = 1.0f;
        [System.NonSerialized] public float removeSpeed = 1.0f;
        [System.NonSerialized] public float timeLeft;
        [System.NonSerialized] public float speed;

        [System.NonSerialized] public Gravity gravity;
        [System.NonSerialized] public float chanceForDouble;
        [System.NonSerialized] public float chanceForRandomColor;
        [System.NonSerialized] public float pieceDifficulty;
        [System.NonSerialized] public GameBlockEvent blockAddedEvent;
        [System.NonSerialized] public GameBlockEvent blockRemovedEvent;
        [System.NonSerialized] public GamePieceEvent pieceAddedEvent;
        [System.NonSerialized] public GamePieceEvent pieceRemovedEvent;
        [System.NonSerialized] public GameFloatingScoreEvent floatingScoreAddedEvent;
        [System.NonSerialized] public GameFloatingScoreEvent floatingScoreRemovedEvent;
        [System.NonSerialized] public UnityEvent gravityChangedEvent;
        [System.NonSerialized] public UnityEvent scoreChangedEvent;
        [System.NonSerialized] public float stateTimer;
        [System.NonSerialized] public int pointsEarnedLastRound;
        [System.NonSerialized] public float multiplier;
        /// <summary>
        /// Filled by Initialize; the per-cell flag arrays below use the same indexing.
        /// </summary>
        [System.NonSerialized] public Vector2[] cellPositions;
        [System.NonSerialized] public Vector2[] pieceHolderPositions;
        [System.NonSerialized] public Vector2 pieceHolderSize;
        [System.NonSerialized] public GameState state;
        [System.NonSerialized] public float blockMoveSpeed;
        [System.NonSerialized] public List<FloatingScoreData> scores;
        [System.NonSerialized] public bool[] cellHighlights;
        [System.NonSerialized] public bool[] cellFlashes;
        [System.NonSerialized] public bool[] cellMarks;
        [System.NonSerialized] public bool isInitialized;
        [System.NonSerialized] public ParticleManagerData particleManagerData;
        [System.NonSerialized] public PieceData selectedPiece;
        [System.NonSerialized] public bool pieceAvailable;
        [System.NonSerialized] public bool hidePieces;
        [System.NonSerialized] public float showComboTimer;
        [System.NonSerialized] public ABInput input;
        [System.NonSerialized] public bool hideHand;

        [System.NonSerialized] public bool isTest;   
        [System.NonSerialized] public bool customGame;
        [System.NonSerialized] public bool comboJustChanged;
        [System.NonSerialized] public float particlesSpeed;
        [System.NonSerialized] public bool isSuccess;
        [System.NonSerialized] public int tutorialID;

        [System.NonSerialized] public bool shouldLoopPieces;
        [System.NonSerialized] public int loopPieceIndex;
        [System.NonSerialized] public List<PieceData> loopPieces;

        [System.NonSerialized] public bool comboFadeOut;
        [System.NonSerialized] public int startBoostPieceCounter;
        [System.NonSerialized] public bool isStartBoosting;
        [System.NonSerialized] public float startBoostSpeed;

        [System.NonSerialized] public int scoreToShow;
        [System.NonSerialized] public List<int> previousPieceLocations;
        [System.NonSerialized] public int numPrevLoc;
        [System.NonSerialized] public int prevLocIndex;
        [System.NonSerialized] public bool comboStartsFading;
        [System.NonSerialized] public UnityEvent coinEarnedEvent;
        [System.NonSerialized] public bool timeChallengeIsOver;
        #endregion

        #region Initialize
        /// <summary>
        /// Leaves everything unset; the arrays and events exist only after FirstTimeInitialize or
        /// Initialize has run.
        /// </summary>
        public GameData()
        {

        }


        /// <summary>
        /// Starts a new game. Counters go to zero, blocks becomes col * row nulls and pieces an
        /// empty list, then Initialize builds the runtime part from col, row and numPieces. With
        /// col 9 and row 9, blocks has 81 entries.
        /// </summary>
        public void FirstTimeInitialize(GameMode gameMode, int col, int row, int difficulty, int numMatches, int numPieces)
        {
            this.gameMode = gameMode;
            this.col = col;
            this.row = row;
            this.piecesPlayed = 0;
            this.score = 0;
            this.sessionTime = 0;
            this.maxComboNum = 0;
            this.maxComboScore = 0;
            this.numPieces = numPieces;
            this.difficulty = difficulty;
            this.matchesRequired = numMatches;
            this.totalPiecesCreated = 0;
            this.particlesSpeed = 0;

            blocks = new BlockData[col * row];
            pieces = new List<PieceData>();
            Initialize();
        }

        /// <summary>
        /// Guarded by isInitialized, so it does its work once per object. Any later call, including
        /// one from a second FirstTimeInitialize, returns without recomputing positions or
        /// recreating events.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;

            input = new ABInput();

            // pieces must already exist here; FirstTimeInitialize creates it before calling.
            foreach (var piece in pieces)
                piece.Initialize();

            speed = Constants.GAME_SPEED;
            blockAddedEvent = new GameBlockEvent();
            blockRemovedEvent = new GameBlockEvent();
            pieceAddedEvent = new GamePieceEvent();
            pieceRemovedEvent = new GamePieceEvent();
            floatingScoreAddedEvent = new GameFloatingScoreEvent();
            floatingScoreRemovedEvent = new GameFloatingScoreEvent();
            scoreChangedEvent = new UnityEvent();
            gravityChangedEvent = new UnityEvent();
            particleManagerData = new ParticleManagerData();
            coinEarnedEvent = new UnityEvent();

            previousPieceLocations = new List<int>();
            numPrevLoc = 6;
            prevLocIndex = 0;
            for (var i = 0; i < numPrevLoc; ++i)
                previousPieceLocations.Add(-1); 

            // Per-cell arrays are sized col * row to match blocks, and pieceHolderPositions gets
            // numPieces entries.
            cellPositions = new Vector2[col * row];
            cellHighlights = new bool[col * row];
            cellFlashes = new bool[col * row];
            cellMarks = new bool[col * row];
            pieceHolderPositions = new Vector2[numPieces];
            scores = new List<FloatingScoreData>();

            multiplier = 1;
            pointsEarnedLastRound = 0;
            blockMoveSpeed = Constants.BLOCK_MOVE_SPEED;
            // Runtime state starts in POSITIONING with no gravity, multiplier 1 and zero timers.
            state = GameState.POSITIONING;
            gravity = Gravity.NONE;
            chanceForDouble = 0;
            stateTimer = 0f;

            // Cells are spaced cellSize + cellSpacing apart, centered horizontally on 0 and
            // vertically on GAME_BOARD_OFFSET_Y. For col 9 the row spans 8 steps, so column 0 sits
            // 4 steps left of 0 and column 8 sits 4 steps right. j grows with y, so row 0 has the
            // lowest y.
            var cellSize = Constants.GRID_SIZE;
            var cellSpacing = Constants.CELL_SPACE_BETWEEN;
            var width = (col - 1) * (cellSize + cellSpacing);
            var height = (row - 1) * (cellSize + cellSpacing);
            var startX = -width * 0.5f;
            var startY = -height * 0.5f + Constants.GAME_BOARD_OFFSET_Y;
            for (var i = 0; i < col; ++i)
            {
                for (var j = 0; j < row; ++j)
                {
                    cellPositions[j * col + i] = new Vector2(startX + i * (cellSize + cellSpacing), startY + j * (cellSize + cellSpacing));
                }
            }

            // Piece holders share one y and split REFERENCE_PLAYABLE_WIDTH into numPieces slots
            // centered on x = 0. With 2 pieces each slot is half the width, and the holders sit a
            // quarter of the width left and right of 0.
            var pieceWidth = Constants.REFERENCE_PLAYABLE_WIDTH / numPieces;
            var pieceAreaWidth = pieceWidth * (numPieces - 1);
            var pieceStartX = -pieceAreaWidth * 0.5f; 
            var pieceStartY = -Constants.REFERENCE_HEIGHT / 2f + Constants.PIECE_START_POSITION_OFFSET_Y;
            for (var i = 0; i < numPieces; ++i)
            {
                pieceHolderPositions[i] = new Vector2(pieceStartX + pieceWidth * i, pieceStartY);
            }

            pieceHolderSize = new Vector2(300, 300);

        }
        #endregion

        #region Functions
        /// <summary>
        /// Same row-major index as blocks and cellPositions, with no range check.
        /// </summary>
        public int GetBlockID(int x, int y)
        {
            return y * col + x;
        }

        /// <summary>
        /// Returns null both outside the board and for an empty cell, so the result alone does not
        /// tell the two apart.
        /// </summary>
        public BlockData GetBlock(int x, int y)
        {
            if (x > col - 1 || x < 0)
                return null;
            if (y > row - 1 || y < 0)
                return null;
            return blocks[y * col + x];
        }

        /// <summary>
        /// No range check, unlike GetBlock.
        /// </summary>
        public Vector2 GetCellPosition(int x, int y)
        {
            return cellPositions[y * col + x];
        }

        /// <summary>
        /// Scans only entries 0 to col-1, which are row 0; every row shares these x values, so the
        /// result is the nearest column. Because the test is strict &lt;, a tie keeps the lower
        /// column.
        /// </summary>
        public int GetClosestCellColumn(float xPos)
        {
            var minDist = Mathf.Abs(cellPositions[0].x - xPos);
            var resultCol = 0;
            for (var i = 1; i < col; ++i)
            {
                var dist = Mathf.Abs(cellPositions[i].x - xPos);
                if (dist < minDist)
                {
                    minDist = dist;
                    resultCol = i;
                }
            }
            return resultCol;
        }

        /// <summary>
        /// Same scan as GetClosestCellColumn, but returns the smallest distance instead of its
        /// column.
        /// </summary>
        public float GetClosestCellDistance(float xPos)
        {
            var minDist = Mathf.Abs(cellPositions[0].x - xPos);
            for (var i = 1; i < col; ++i)
            {
                var dist = Mathf.Abs(cellPositions[i].x - xPos);
                if (dist < minDist)
                {
                    minDist = dist;
                }
            }
            return minDist;
        }

        public int GetNumBlocks()
        {
            var num = 0;
            foreach (var block in blocks)
                if (block != null)
                    num++;
            return num;
        }

        /// <summary>
        /// The parameter col shadows the field and is a column index; cellPositions[col] is that
        /// column's row-0 cell, whose x every row shares.
        /// </summary>
        public float GetColumnCellDistance(float pos, int col)
        {
            return Mathf.Abs(pos - cellPositions[col].x);
        }

        /// <summary>
        /// Linear search for the first piece whose containerId equals id; returns null when none
        /// matches.
        /// </summary>
        public PieceData GetPieceWithContainerID(int id)
        {
            for (var i = 0; i < pieces.Count; ++i)
            {
                if (pieces[i].containerId == id)
                    return pieces[i];
            }
            return null;
        }

        public static GameData ConvertFromString(string value)
        {
            var data = new GameData();

            return data;
        }

        /// <summary>
        /// Deep copy of the board and pieces through Clone, so this object shares no block or piece
        /// objects with original. The block loop runs to original.blocks.Length, so this array must
        /// be at least that long. Score, mode and runtime fields are left as they were.
        /// </summary>
        public void CopyDataFrom(GameData original)
        {
            for (var i = 0; i < original.blocks.Length; ++i)
            {
                if (original.blocks[i] == null)
                    blocks[i] = null;
                else
                    blocks[i] = original.blocks[i].Clone();
            }
            // Cleared first so the piece list ends up with the same length and order as
            // original's.
            pieces.Clear();
            for (var i = 0; i < original.pieces.Count; ++i)
            {
                pieces.Add(original.pieces[i].Clone());
            }
        }
        #endregion
    }
}
