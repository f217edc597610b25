/*
 * Holds a column count and a row count given to the constructor.
 */
using UnityEngine;

namespace datas
{
    public class GridData
	{
        #region Properties
        public int col;
        public int row;
        #endregion

        #region Initialize
        public GridData(int col, int row)
        {
            this.col = col;
            this.row = row;
        }
        #endregion

        #region Functions
        #endregion
    }
}
