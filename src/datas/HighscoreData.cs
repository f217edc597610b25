/*
 * Serializable record of a name, a score and a sprite, with a constructor that leaves all three at
 * their defaults.
 */
using UnityEngine;

namespace datas
{
    [System.Serializable]
    public class HighScoreData
    {
        #region Properties
        public Sprite sprite;
        public string name;
        public int score;
        #endregion

        #region Initialize
        public HighScoreData()
        {
        }
        #endregion

        #region Functions
        #endregion
    }
}
