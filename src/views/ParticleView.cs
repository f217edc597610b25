/*
 * Draws particles whose state lives in ParticleManagerData. The manager listens for particles
 * being added and removed and binds each one to a ParticleView taken from a pool or made from the
 * particle prefab. Each AdvanceTime copies every active particle's position, scale and color from
 * its data onto its object. Removed views are deactivated and pooled, so GameObjects are created
 * only when the pool is empty. SetData must come before Create, and Remove releases everything.
 */
using UnityEngine;
using datas;
using references;
using System.Collections.Generic;
using UnityEngine.Events;

namespace views {
    /// <summary>
    /// Pairs one particle's data with the GameObject and SpriteRenderer that display it; data is
    /// replaced each time the view is reused.
    /// </summary>
    public class ParticleView {

        public ParticleData data;
        public GameObject view;
        public SpriteRenderer renderer;

    }

    public class ParticleViewManager : View {

        public ParticleManagerData data;
        /// <summary>
        /// pool holds inactive views ready for reuse; active holds the views currently bound to a
        /// particle.
        /// </summary>
        public List<ParticleView> pool;
        public List<ParticleView> active;

        public GameObject view;

        public ParticleViewManager()
        {
            pool = new List<ParticleView>();
            active = new List<ParticleView>();
        }

        public void SetData(ParticleManagerData data) {
            this.data = data;

        }

        public override void Create() {
            if (data == null) {
                Debug.LogError("Data is not set.");
                return;
            }

            view = new GameObject();
            view.transform.name = "ParticleManager";

            // Add Listeners
            data.particleAddedEvent.AddListener(ParticleAddedHandler);
            data.particleRemovedEvent.AddListener(ParticleRemovedHandler);

            // Render what has been added so far
            for (int i = data.activeParticles.Count - 1; i >= 0; i--) {
                ParticleAddedHandler(data.activeParticles[i]);
            }

        }

        public override void Remove() {
            if (data == null) {
                Debug.LogError("Data is not set.");
                return;
            }

            // Remove all the Listeners
            data.particleAddedEvent.RemoveListener(ParticleAddedHandler);
            data.particleRemovedEvent.RemoveListener(ParticleRemovedHandler);
            
            // Every active view goes back to the pool first, so the loop below destroys all
            // particle objects, whether pooled or active until now.
            RemoveAllParticles();

            for (int i = pool.Count - 1; i >= 0; i--) {
                GameObject.Destroy(pool[i].view);
            }

            GameObject.Destroy(view);

            pool.Clear();
            active.Clear();
        }

        public override void AdvanceTime(float dt) {

            // The data is read fresh each frame; this view only displays values and does no
            // simulation.
            for (int i = active.Count - 1; i >= 0; i--) {
                ParticleView particleView = active[i];
                particleView.view.transform.localPosition = particleView.data.position;
                particleView.view.transform.localScale = particleView.data.scale;
                particleView.renderer.color = particleView.data.color;
            }

        }

        public void ParticleRemovedHandler(ParticleData particleData) {
            ParticleView particleView = GetParticleView(particleData);
            // Matched by reference; the view is deactivated and pooled rather than destroyed.
            active.Remove(particleView);
            ReturnParticleViewToPool(particleView);

        }

        public void ParticleAddedHandler(ParticleData particleData) {
            ParticleView particleView = GetParticleViewFromPool();
            particleView.data = particleData;
            particleView.view.SetActive(true);
            particleView.renderer.sortingLayerID = particleData.layerID;
            particleView.renderer.sortingOrder = particleData.layerOrder;
            particleView.view.transform.SetParent(view.transform, false);
            // Start values are applied at once, so the particle looks right before the next
            // AdvanceTime.
            particleView.view.transform.localPosition = particleView.data.startPosition;
            particleView.view.transform.localScale = particleView.data.startScale;
            particleView.renderer.color = particleView.data.startColor;
            active.Add(particleView);

        }

        public void RemoveAllParticles() {
            // Iterates from the end because each removal shrinks active.
            for (int i = active.Count - 1; i >= 0; i--) {
                ParticleRemovedHandler(active[i].data);
            }
        }

        public ParticleView GetParticleView(ParticleData data) {
            for (int i = active.Count - 1; i >= 0; i--) {
                if (active[i].data == data) return active[i];
            }
            return null;
        }

        public void ReturnParticleViewToPool(ParticleView particleView) {
            particleView.view.SetActive(false);
            pool.Add(particleView);
        }

        public ParticleView GetParticleViewFromPool() {
            ParticleView particleView;
            
            int n = pool.Count;

            if (n > 0) {
                // Takes the most recently pooled view; removing from the end avoids shifting the
                // list.
                particleView = pool[--n];
                pool.RemoveAt(n);
            } else {
                particleView = new ParticleView();
                particleView.view = GameObject.Instantiate(References.instance.particlePrefab);
                // New objects start inactive and unparented; ParticleAddedHandler activates and
                // parents them.
                particleView.view.SetActive(false);
                particleView.renderer = particleView.view.GetComponent<SpriteRenderer>();
                
            }

            return particleView;
        }
    }

}
