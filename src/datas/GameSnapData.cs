/*
 * Takes a snapshot of a board. CopyFromGameData replaces blocks and pieces with new lists of
 * clones, so later changes to the game do not alter the snapshot. Empty cells are skipped, so the
 * blocks list is compact and each block's own x and y, not its list position, give its cell.
 */
using System.Collections.Generic;

namespace datas
{
    [System.Serializable]
    public class GameSnapData
    {
        #region Properties
        public List<BlockData> blocks;
        public List<PieceData> pieces;
        public int pieceIndex;
        public int scoreEarned;
        public int pieceLocation;
        public int combo;
        #endregion

        #region Initialize
        public GameSnapData()
        {
            pieces = new List<PieceData>();
            blocks = new List<BlockData>();
        }
        #endregion

        #region Functions
        public void CopyFromGameData(GameData gameData)
        {
            blocks = new List<BlockData>();
            for (var i = 0; i < gameData.blocks.Length; ++i)
            {
                if (gameData.blocks[i] == null)
                    continue;
                blocks.Add(gameData.blocks[i].Clone());
            }
            pieces = new List<PieceData>();
            for (var i = 0; i < gameData.pieces.Count; ++i)
            {
                pieces.Add(gameData.pieces[i].Clone());
            }
        }
        #endregion
    }
}
