/*
 * Holds one friend's display name, two external account ids, a picture and three scores (all-time,
 * weekly, time challenge). The constructor creates updateEvent so listeners can subscribe straight
 * away.
 */
using UnityEngine;
using UnityEngine.Events;

namespace datas
{
	public class FriendData
	{
        #region Properties
        public string fullName;
		public string facebookID;
        public string playFabID;
		public Sprite facebookPicture;
		public int allTimeScore;
		public int weeklyScore;
        public int timeChallengeScore;
        public UnityEvent updateEvent;
        #endregion

        #region Initialize
        public FriendData()
        {
            updateEvent = new UnityEvent();
        }
        #endregion

        #region Functions

        #endregion
    }
}
