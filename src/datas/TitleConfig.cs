/*
 * Plain config values: start boost cost and power, video coin reward and time challenge duration.
 * Each starts at zero until assigned.
 */
using UnityEngine;

namespace datas
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// TitleConfig
    public class TitleConfig
    {

        public int startBoostCost;
        public int videoCoinReward;
        public int startBoostPower;
        public float timeChallengeDuration;

        public TitleConfig()
        {

        }


    }
    ////////////////////////////////////////////////////////////////////////////////////////////////////////

}
