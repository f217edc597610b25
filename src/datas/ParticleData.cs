/*
 * State of one animated particle: start and end position, scale and color, optional curves that
 * reshape its progress, a lifespan with the remaining life, a start delay and a rendering layer.
 * InitParticle sets the motion and copies the start values into the current ones. Reset touches
 * only delayVisible and layerOrder, so a pooled particle needs InitParticle before it is reused.
 */
using UnityEngine;

namespace datas
{
    public class ParticleData
    {
        #region Properties
        public ParticleType type;
        public Vector3 position;
        public Vector3 scale;
        public Color color;
        public float lifespan;
        public float life;

        public Vector3 startPosition;
        public Vector3 startScale;
        public Color startColor;

        public Vector3 endPosition;
        public Vector3 endScale;
        public Color endColor;

        public AnimationCurve positionCurve;
        public AnimationCurve scaleCurve;
        public AnimationCurve colorCurve;

        /// <summary>
        /// delay counts down before life starts; while it does, ParticleController zeroes scale if
        /// delayVisible is false.
        /// </summary>
        public float delay = 0;
        public bool delayVisible = true;

        public int layerID;
        public int layerOrder;
        #endregion

        #region Initialize
        public ParticleData()
        {

        }

        /// <summary>
        /// Curves default to null, which makes the blend linear. delay and layerOrder are not set
        /// here.
        /// </summary>
        public void InitParticle( ParticleType type, int layerID, 
                                  Vector3 startPosition, Vector3 startScale, Color startColor, float lifespan, 
                                  Vector3 destPosition, Vector3 destScale, Color endColor,
                                  AnimationCurve positionCurve = null, AnimationCurve scaleCurve = null, AnimationCurve colorCurve = null)
        {
            this.type = type;
            this.layerID = layerID;
            this.position = this.startPosition = startPosition;
            this.scale = this.startScale = startScale;
            this.color = this.startColor = startColor;
            this.lifespan = this.life = lifespan;
            this.endPosition = destPosition;
            this.endScale = destScale;
            this.endColor = endColor;
            this.positionCurve = positionCurve;
            this.scaleCurve = scaleCurve;
            this.colorCurve = colorCurve;
        }

        public void Reset()
        {
            delayVisible = true;
            layerOrder = 0;
        }
        #endregion

        #region Functions
        #endregion
    }
}
