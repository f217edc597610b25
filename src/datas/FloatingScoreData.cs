/*
 * Holds a floating score value and multiplier, its center and current position, a scale, and a
 * life countdown against maxLife.
 */
using UnityEngine;

namespace datas
{
    public class FloatingScoreData
    {
        #region Properties
        public int score;
        public int multiplier;
        public Vector2 center;
        public Vector2 position;
        public float life;
        public float maxLife;
        public float scale;
        #endregion

        #region Initialize
        /// <summary>
        /// Starts at its center with scale 1 and both life and maxLife at 1, so life / maxLife
        /// begins at 1.
        /// </summary>
        public FloatingScoreData(Vector2 center, int score, int multiplier)
        {
            scale = 1.0f;
            this.multiplier = multiplier;
            this.center = center;
            position = center;
            this.score = score;
            this.maxLife = this.life = 1.0f;
        }
        #endregion

        #region Functions
        #endregion
    }
}
