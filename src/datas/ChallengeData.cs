/*
 * Declares a class with no fields and only a parameterless constructor; AppData keeps a list of
 * these.
 */
using UnityEngine;
using UnityEngine.Events;

namespace datas
{
    public class ChallengeData
	{
        #region Properties
        #endregion

        #region Initialize
        public ChallengeData()
        {
        }
        #endregion

        #region Functions
        #endregion
    }
}
