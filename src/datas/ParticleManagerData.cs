/*
 * Shared storage for particles: a pool of spare ParticleData, a list of active ones, and events
 * fired when one is added or removed. The constructor creates all four, so ParticleController can
 * use them right after SetData.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace datas
{
    public class ParticleManagerEvent : UnityEvent<ParticleData> { }; 

    public class ParticleManagerData
	{
        #region Properties
        public List<ParticleData> particlePool;
        public List<ParticleData> activeParticles;
        public ParticleManagerEvent particleAddedEvent;
        public ParticleManagerEvent particleRemovedEvent;
        #endregion

        #region Initialize
        public ParticleManagerData()
        {
            particlePool = new List<ParticleData>();
            activeParticles = new List<ParticleData>();
            particleAddedEvent = new ParticleManagerEvent();
            particleRemovedEvent = new ParticleManagerEvent();
        }
        #endregion
    }
}
