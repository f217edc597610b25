/*
 * Runs a pool of animated particles stored in a shared ParticleManagerData: particles are taken
 * from or returned to its pool, registered in its active list with added and removed events, and
 * aged by AdvanceTime, which counts down each particle's delay and then its life while blending
 * position, color and scale from start to end values. Every member reads data, so SetData has to
 * run before anything else. While isFake is set, AddParticle does nothing and RemoveParticle
 * ignores particles that are not in the active list.
 */
using UnityEngine;
using datas;

namespace controllers
{
    public class ParticleController : Controller
    {
        public ParticleManagerData data;
        public bool isFake = false;

        #region Initialize
        public ParticleController()
        {
        }

        public void SetData(ParticleManagerData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Takes the last pooled particle, removing from the end so the list does not shift, or
        /// allocates a new one when the pool is empty. Reset only restores delayVisible and
        /// layerOrder; every other field keeps its old value until InitParticle sets it.
        /// </summary>
        public ParticleData GetParticleFromPool()
        {
            ParticleData particle;

            var index = data.particlePool.Count;
            if (index > 0)
            {
                particle = data.particlePool[--index];
                data.particlePool.RemoveAt(index);
            }
            else
            {
                particle = new ParticleData();
            }
            particle.Reset();
            return particle;
        }

        /// <summary>
        /// Adds the particle without checking whether it is already pooled or still active.
        /// </summary>
        public void ReturnParticleToPool(ParticleData source)
        {
            data.particlePool.Add(source);
        }
        #endregion


        #region Events
        public void AddParticle(ParticleData particle)
        {
            if (isFake)
                return;
            data.activeParticles.Add(particle);
            data.particleAddedEvent.Invoke(particle);
        }

        /// <summary>
        /// In fake mode only particles that are really active get removed and announced; otherwise
        /// the removed event fires even for a particle that was not in the list.
        /// </summary>
        public void RemoveParticle(ParticleData particle)
        {
            if (isFake && !data.activeParticles.Contains(particle))
                return;
            data.activeParticles.Remove(particle);
            data.particleRemovedEvent.Invoke(particle);
        }

        public void RemoveAllParticles()
        {
            // Walks backwards because each RemoveParticle shrinks activeParticles. Particles
            // removed here are not returned to the pool.
            for (var i = data.activeParticles.Count - 1; i >= 0; --i)
                RemoveParticle(data.activeParticles[i]);
        }
        #endregion

        #region Update
        public override void AdvanceTime(float dt)
        {
            // Update all the particles
            ParticleData particle;
            var i = data.activeParticles.Count - 1;
            // Walks backwards so that removing an expired particle inside the loop does not skip
            // the next one.
            for (; i >= 0; --i)
            {
                particle = data.activeParticles[i];
                // A delayed particle does not age. With delayVisible false it is hidden by zero
                // scale, and dt left over when delay crosses zero is not carried into life.
                if (particle.delay > 0)
                {
                    if (!particle.delayVisible)
                        particle.scale = Vector3.zero;
                    particle.delay -= dt;
                }
                else
                {
                    particle.life -= dt;
                    if (particle.life <= 0.0f)
                    {
                        // An expired particle leaves the active list, firing the removed event,
                        // and goes back to the pool.
                        RemoveParticle(particle);
                        ReturnParticleToPool(particle);
                    }
                    else
                    {
                        // t is the fraction of life used up: lifespan 2 with life 0.5 gives t =
                        // 0.75. A curve, when set, remaps t for its property; without one the
                        // blend is linear.
                        var t = 1.0f - particle.life / particle.lifespan;
                        var tPos = particle.positionCurve == null ? t : particle.positionCurve.Evaluate(t);
                        var tScale = particle.scaleCurve == null ? t : particle.scaleCurve.Evaluate(t);
                        var tColor = particle.colorCurve == null ? t : particle.colorCurve.Evaluate(t);
                        particle.position = Vector3.Lerp(particle.startPosition, particle.endPosition, tPos);
                        particle.color = Color.Lerp(particle.startColor, particle.endColor, tColor);
                        particle.scale = Vector3.Lerp(particle.startScale, particle.endScale, tScale);
                    }
                }
            }
        }
        #endregion

        #region Functions
        public void SetFake(bool isFake)
        {
            this.isFake = isFake;
        }
        #endregion

    }
}
